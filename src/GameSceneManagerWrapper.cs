using UnityEngine;

/// <summary>
/// Обертка над GameSceneManager, которая сохраняет имя сцены при переходе.
/// </summary>
public class GameSceneManagerWrapper : MonoBehaviour
{
    /// <summary>
    /// Single instance kept across scene loads. A copy created by a later scene destroys itself in
    /// Awake, so the recorded scene name lives only on the first instance.
    /// </summary>
    public static GameSceneManagerWrapper Instance { get; private set; }

    private string previousSceneName = "";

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
            return;
        }

        GetSceneName();
    }
    
    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        GetSceneName();
    }

    public void LoadPreviousScene()
    {
        // Empty until a scene has been recorded. In that case this logs a warning and stays in the
        // current scene.
        if (!string.IsNullOrEmpty(previousSceneName))
        {
            GameSceneManager.LoadScene(previousSceneName);
        }
        else
        {
            Debug.LogWarning("No previous scene recorded.");
        }
    }
    
    // На каком экране вызвали игровой процесс для запоминания
    public void StartGame()
    {   
        GetSceneName();
        GameSceneManager.StartGame();
    }

    // На каком экране вызвали туториал для запоминания
    public void StartTutorial()
    {
        GetSceneName();
        GameSceneManager.StartTutorial();
    }
    
    // На каком экране вызвали меню для запоминания
    public void OpenMenu()
    {
        GetSceneName();
        GameSceneManager.OpenMenu();
    }
    
    // На каком экране вызвали лидерборд для запоминания
    public void OpenLeaderboard()
    {
        GetSceneName();
        GameSceneManager.OpenLeaderboard();
    }

    public void ReloadCurrentScene()
    {
        GetSceneName();
        GameSceneManager.ReloadCurrentScene();
    }
    
    public string GetPreviousSceneName()
    {
        return previousSceneName;
    }
    
    /// <summary>
    /// Each public method calls this before GameSceneManager leaves the scene, so the stored name
    /// is the screen being left.
    /// </summary>
    private void GetSceneName()
    {
        previousSceneName = GameSceneManager.GetCurrentSceneName();
    }
}
