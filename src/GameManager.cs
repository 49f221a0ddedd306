/*
 * Drives one play session: it copies the authored config into a runtime copy, starts play through
 * the event bus, tracks pause and an iteration count, and reports results when the game ends.
 * Awake subscribes to lens destruction, game start, boss end and progress selection. Start fires
 * GameOpen and, a frame later, GameStart, which sets the active flag through StartGame. Pausing
 * sets Time.timeScale, and OnDestroy puts it back to 1. Restart paths reset the runtime config and
 * reload through the scene wrapper.
 */
using System.Collections;
using UnityEngine;

public class GameManager : MonoBehaviour, IGameState
{
    // Game state
    public GameDataConfig originalConfig;
    public RuntimeGameData config;
    public static GameManager Instance { get; private set; }
    [Header("Dependencies")]
    [SerializeField] private ScoreSystem scoreSystem;
    [SerializeField] private GameTimer gameTimer;
    private bool gameActive;
    private bool gamePaused;
    private int iteration;
    public bool IsActive => gameActive;
    public int CurrentScore => scoreSystem.CurrentScore;
    public float GetIteration() => iteration;
    /// <summary>
    /// Grows by 0.1 per iteration: iteration 0 gives 1.0, iteration 3 gives 1.3.
    /// </summary>
    public float GetIterCoef() => (1 + iteration * 0.1f);

    private void Awake()
    {
        // singleton template
        InitializeSingleton();
        // A duplicate that is being destroyed still subscribes here; its OnDestroy removes those
        // handlers again.
        SubscribeDependencies();
        
        // Create runtime copy from original config
        if (originalConfig != null)
        {
            config = originalConfig.CreateRuntimeCopy();
        }
        else
        {
            Debug.LogError("OriginalConfig not assigned in GameManager!");
        }
    }

    private IEnumerator Start()
    {
        // Trigger initial game setup
        EventBus.TriggerGameOpen();
        // Play starts a frame later, once every component's Start has subscribed.
        yield return null;
        EventBus.TriggerGameStart();
    }

    private void Update() => HandlePauseInput();

    private void InitializeSingleton()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    private void SubscribeDependencies()
    {
        EventBus.OnLensDestroyed += GameOver;
        EventBus.OnGameStart += StartGame;
        // Both handlers run on each BossEnd in this order: the iteration goes up first, then pause
        // flips.
        EventBus.OnBossEnd += UpdateCoef;
        EventBus.OnBossEnd += TogglePause;
        EventBus.OnProgressSelected += TogglePause;
    }

    private void UnsubscribeDependencies()
    {
        EventBus.OnLensDestroyed -= GameOver;
        EventBus.OnGameStart -= StartGame;
        EventBus.OnBossEnd -= UpdateCoef;
        EventBus.OnBossEnd -= TogglePause;
        EventBus.OnProgressSelected -= TogglePause;
    }

    public void StartGame()
    {
        // Further GameStart events are ignored while a game is running, so the pause state is not
        // reset mid-game.
        if (gameActive)
            return;

        gameActive = true;
        gamePaused = false;
    }

    public void UpdateCoef()
    {
        iteration++;
        EventBus.TriggerIterationUpdated(iteration);
    }

    public void OnProgressSelect()
    {
        EventBus.TriggerProgressSelected();
        SetPause(false);
    }

    public void GameOver()
    {
        // Pause must come before EndGame clears the active flag, because SetPause refuses to pause
        // once the game is inactive.
        SetPause(true);
        EventBus.TriggerGameOver();
        EndGame(1);
    }

    public void EndGame(int stars)
    {
        // Stops results from being submitted twice, for example when the lens is destroyed after
        // the game has already ended.
        if (!gameActive)
            return;

        gameActive = false;

        // Report final results to the leaderboard service
        EventBus.TriggerSubmitResult(scoreSystem.CurrentScore, (int)gameTimer.CurrentTime, stars);
        
        // Reset the runtime config to its original values
        config.ResetToOriginal(originalConfig);
    }

    public void RestartGame()
    {
        // Reset the runtime config to its original values
        config.ResetToOriginal(originalConfig);

        SetPause(false);

        // Trigger initial game setup
        EventBus.TriggerGameOpen();

        GameSceneManagerWrapper.Instance.StartGame();
    }

    public void RestartTutorial()
    {
        // Reset the runtime config to its original values
        config.ResetToOriginal(originalConfig);

        SetPause(false);

        // Trigger initial game setup
        EventBus.TriggerGameOpen();
        
        GameSceneManagerWrapper.Instance.StartTutorial();
    }

    public void TogglePause() => SetPause(!gamePaused);
    
    public void SetPause(bool paused)
    {
        // Pausing is refused while no game is active, but unpausing always goes through. After
        // GameOver, RestartGame's SetPause(false) can still set timeScale back to 1.
        if (!gameActive && paused) 
            return;
            
        gamePaused = paused;
        Time.timeScale = gamePaused ? 0 : 1;
    }

    private void HandlePauseInput()
    {
        // Escape only toggles during an active game, so menus after game over are not frozen by
        // it.
        if (Input.GetKeyUp(KeyCode.Escape) && gameActive)
            TogglePause();
    }

    public void ExitMenu() => GameSceneManagerWrapper.Instance.OpenMenu();

    private void OnDestroy()
    {
        Time.timeScale = 1;
        UnsubscribeDependencies();
    }
}
