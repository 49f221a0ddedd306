/*
 * Controls a menu panel that pauses the game by setting timeScale to zero while it is open. Menu
 * buttons are forwarded to scene changes through GameSceneManagerWrapper. Play and tutorial reset
 * timeScale to 1 first, because timeScale carries over between scenes.
 */
using UnityEngine;

using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField] private bool activeOnStart;
    [SerializeField] private GameObject mainMenuPanel;

    public static MenuManager Instance { get; private set; }
    
    private void Start()
    {
        if (activeOnStart)
        {
            OpenMenu();
        }
        else
        {
            Close();
        }
    }

    public void PlayGame()
    {
        Time.timeScale = 1f;
        GameSceneManagerWrapper.Instance.StartGame();
    }

    public void PlayTutorial()
    {
        Time.timeScale = 1f;
        GameSceneManagerWrapper.Instance.StartTutorial();
    }
    
    public void ShowLeaderboard()
    {
        GameSceneManagerWrapper.Instance.OpenLeaderboard();
    }

    public void MainMenu()
    {
        GameSceneManagerWrapper.Instance.OpenMenu();
    }

    public void OpenMenu()
    {
        mainMenuPanel.SetActive(true);
        Time.timeScale = 0f;
        EventBus.TriggerMenuOpen(true);
    }

    public void Close()
    {
        mainMenuPanel.SetActive(false);
        Time.timeScale = 1f;
    }

    public void Restart()
    {
        // This calls GameSceneManager directly rather than the wrapper, so the wrapper's stored
        // previous scene name is not updated here.
        GameSceneManager.ReloadCurrentScene();
    }

    public bool IsActive()
    {
        // The null check makes IsActive return false when no panel is assigned.
        if (mainMenuPanel != null && mainMenuPanel.activeSelf)
        {
            return true;
        }
        return false;
    }

    public void Exit()
    {
        Application.Quit();
    }
}
