/*
 * Persists a tutorial toggle's on or off state in PlayerPrefs, restoring it on Awake and saving on
 * each change.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ToggleSaver : MonoBehaviour
{
    [SerializeField] private Toggle myToggle;
    private const string TOGGLE_KEY = "TutorialToggleState";

    private void Awake()
    {
        // Load saved state immediately
        LoadToggleState();
    }

    private void OnEnable()
    {
        // Adding the listener in OnEnable, after Awake has set the loaded value, keeps that
        // initial set from triggering a save.
        myToggle.onValueChanged.AddListener(OnToggleValueChanged);
    }

    private void OnDisable()
    {
        myToggle.onValueChanged.RemoveListener(OnToggleValueChanged);
    }

    private void OnToggleValueChanged(bool value)
    {
        SaveToggleState(value);
    }

    private void SaveToggleState(bool value)
    {
        PlayerPrefs.SetInt(TOGGLE_KEY, value ? 1 : 0);
        PlayerPrefs.Save();
    }

    private void LoadToggleState()
    {
        if (PlayerPrefs.HasKey(TOGGLE_KEY))
        {
            // The value is stored as 1 or 0, and any other stored number reads as off.
            bool savedState = PlayerPrefs.GetInt(TOGGLE_KEY) == 1;
            myToggle.isOn = savedState;
        }
        else
        {
            // Default state
            myToggle.isOn = true;
        }
    }
}
