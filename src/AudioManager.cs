using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Single sound player kept across scene loads, like ColorPaletteManager; plays the clip set for each
/// sound type through its AudioSource.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public enum SoundType
    {
        EnemyDeath,
        PlayerHit,
        FishHit,
        SubmarineHit,
        TorpedaDeath,
        ButtonClick,
        ButtonHover
    }

    [System.Serializable]
    public class Sound
    {
        public SoundType type;
        public AudioClip clip;
    }

    [SerializeField] private AudioSource audioSource;
    [SerializeField] private List<Sound> sounds = new List<Sound>();

    public static AudioManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void PlaySound(SoundType type)
    {
        foreach (Sound sound in sounds)
        {
            if (sound.type == type && sound.clip != null)
            {
                audioSource.PlayOneShot(sound.clip);
                return;
            }
        }
    }
}
