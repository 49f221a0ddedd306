using UnityEngine.SceneManagement;

/// <summary>
/// Loads the game's scenes by name; GameSceneManagerWrapper records the scene left before each call.
/// </summary>
public static class GameSceneManager
{
    public const string MENU = "Menu";
    public const string GAME = "Game";
    public const string TUTORIAL = "Tutorial";
    public const string LEADERBOARD = "Leaderboard";

    public static void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }

    public static void StartGame() => LoadScene(GAME);
    public static void StartTutorial() => LoadScene(TUTORIAL);
    public static void OpenMenu() => LoadScene(MENU);
    public static void OpenLeaderboard() => LoadScene(LEADERBOARD);
    public static void ReloadCurrentScene() => LoadScene(GetCurrentSceneName());
    public static string GetCurrentSceneName() => SceneManager.GetActiveScene().name;
}
