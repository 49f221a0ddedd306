/*
 * Owns the boss object: keeps it inactive until the timer-end event switches it on, rescales its
 * runtime config whenever a progress choice is made, and throttles its hit sound. Start has to run
 * before any of these events, because it makes the runtime copy, records the base health and speed
 * that every rescale starts from, and subscribes.
 */
using UnityEngine;

public class SubmarineManager : MonoBehaviour
{
    [SerializeField] private GameObject submarine;
    
    [SerializeField] private EnemyDataConfig submarineConfig;
    private RuntimeEnemyData runtimeSubmarineConfig;
    private float startMaxHealth;
    private float startMoveSpeed;

    private float lastHitSoundTime = -1f;
    private const float HIT_SOUND_COOLDOWN = 0.63f;

    private void Start()
    {
        runtimeSubmarineConfig = submarineConfig.CreateRuntimeCopy();

        if (submarine == null)
        {
            // Falls back to a scene lookup by name when no reference is assigned.
            submarine = GameObject.Find("Submarine");
        }

        if (submarine != null)
        {
            submarine.gameObject.SetActive(false);
        }

        submarine.GetComponent<Submarine>().ApplyConfig(runtimeSubmarineConfig);
        startMaxHealth = runtimeSubmarineConfig.maxHealth;
        startMoveSpeed = runtimeSubmarineConfig.moveSpeed;
        
        SubscribeDependencies();
    }

    #region Event Handling
    private void SubscribeDependencies()
    {
        EventBus.OnTimerEnd += ActivateSubmarine;
        EventBus.OnProgressSelected += UpdateConfig;
        submarine.GetComponent<EnemyBase>().OnEnemyDamaged += HandleDamaged;
    }

    private void UnsubscribeDependencies()
    {
        EventBus.OnTimerEnd -= ActivateSubmarine;
        EventBus.OnProgressSelected -= UpdateConfig;
        submarine.GetComponent<EnemyBase>().OnEnemyDamaged -= HandleDamaged;
    }

    #endregion
    private void ActivateSubmarine()
    {
        if (submarine != null)
        {
            // Activation runs the submarine's OnEnable, which starts its appear move.
            submarine.SetActive(true);
        }
    }

    public void AddScore(int value)
    {
        runtimeSubmarineConfig.scoreValue += value;
    }

    private void UpdateConfig()
    {
        float iterCoef = GameManager.Instance.GetIterCoef();
        float iter = GameManager.Instance.GetIteration();
        
        // Health grows linearly with the iteration number and speed with the coefficient, both
        // from the recorded start values; e.g. base health 100 at iteration 3 gives 300.
        runtimeSubmarineConfig.maxHealth = startMaxHealth * iter;

        runtimeSubmarineConfig.moveSpeed = startMoveSpeed * iterCoef;
        // The rescaled copy is pushed to the submarine at once, so its next appearance uses it.
        submarine.GetComponent<Submarine>().ApplyConfig(runtimeSubmarineConfig);
    }

    private void HandleDamaged()
    {
        // Unscaled time keeps the cooldown running while the game is slowed or paused; e.g. with a
        // sound at 10.0 s, a hit at 10.5 s stays silent and one at 10.7 s plays. The initial -1
        // lets the first hit play.
        if (Time.unscaledTime - lastHitSoundTime < HIT_SOUND_COOLDOWN)
            return;

        lastHitSoundTime = Time.unscaledTime;
        AudioManager.Instance?.PlaySound(AudioManager.SoundType.SubmarineHit);
    }

    private void OnDestroy()
    {
        UnsubscribeDependencies();
    }
}
