/*
 * Links game systems through static events, each paired with a Trigger method that runs its
 * subscribers and does nothing when none are attached. Publishers such as the game manager call
 * Trigger methods while listeners add handlers, usually in Awake or Start, so a listener misses
 * any trigger fired before it subscribed. Because the events are static they outlive scenes, and
 * ClearAllSubscriptions drops every handler at once.
 */
using System;
using System.Collections.Generic;

public static class EventBus
{
    public static event Action OnGameStart;
    /// <summary>
    /// The null-conditional invoke turns each trigger into a no-op with no subscribers; handlers
    /// run synchronously, in the order they subscribed.
    /// </summary>
    public static void TriggerGameStart() => OnGameStart?.Invoke();
    
    public static event Action OnGameOpen;
    public static void TriggerGameOpen() => OnGameOpen?.Invoke();

    public static event Action OnGameOver;
    public static void TriggerGameOver() => OnGameOver?.Invoke();

    public static event Action OnGameWin;
    public static void TriggerGameWin() => OnGameWin?.Invoke();

    public static event Action<bool> OnMenuOpen;
    public static void TriggerMenuOpen(bool isMenuOpen) => OnMenuOpen?.Invoke(isMenuOpen);

    public static event Action OnTimerEnd;
    public static void TriggerTimerEnd() => OnTimerEnd?.Invoke();

    public static event Action<int, int, int> OnSubmitResult;
    /// <summary>
    /// Arguments are positional as score, time, stars; GameManager passes the timer value truncated
    /// to an int.
    /// </summary>
    public static void TriggerSubmitResult(int score, int time, int stars) => OnSubmitResult?.Invoke(score, time, stars);

    public static event Action<List<LeaderboardEntry>> OnLeaderboardLoaded;
    public static void TriggerLeaderBoardLoaded(List<LeaderboardEntry> entryList) => OnLeaderboardLoaded?.Invoke(entryList);

    public static event Action<bool> OnScoreAdded;
    public static void TriggerScoreAdded(bool isScoreAdded) => OnScoreAdded?.Invoke(isScoreAdded);

    public static event Action<int> OnEnemyScored;
    public static void TriggerEnemyScored(int points) => OnEnemyScored?.Invoke(points);

    public static event Action OnBossStart;
    /// <summary>
    /// GameManager handles BossEnd by raising the iteration and flipping pause, so these triggers
    /// change game flow, not just visuals.
    /// </summary>
    public static void TriggerBossStart() => OnBossStart?.Invoke();
    public static event Action OnBossEnd;
    public static void TriggerBossEnd() => OnBossEnd?.Invoke();
    public static event Action OnBossDied;
    public static void TriggerBossDied() => OnBossDied?.Invoke();

    public static event Action<float> OnLensHealthChanged;
    public static void TriggerLensHealthChanged(float healthPercentage) => OnLensHealthChanged?.Invoke(healthPercentage);
    public static event Action OnLensDamaged;
    public static void TriggerLensDamaged() => OnLensDamaged?.Invoke();
    public static event Action OnLensDestroyed;
    public static void TriggerLensDestroyed() => OnLensDestroyed?.Invoke();

    public static event Action<int> OnIterationUpdated;
    public static void TriggerIterationUpdated(int iteration) => OnIterationUpdated?.Invoke(iteration);

    public static event Action OnProgressSelected;
    public static void TriggerProgressSelected() => OnProgressSelected?.Invoke();
    public static event Action OnEnemyRegenStart;
    public static void TriggerEnemyRegenStart() => OnEnemyRegenStart?.Invoke();
    public static event Action<string> OnDeleteConfig;
    public static void TriggerDeleteConfig(string configName) => OnDeleteConfig?.Invoke(configName);

    /// <summary>
    /// Nulls all twenty event fields, so handlers left by destroyed objects can no longer run. An
    /// event added above must also be listed here to be cleared. Any object that still needs events
    /// must subscribe again afterwards.
    /// </summary>
    public static void ClearAllSubscriptions()
    {
        OnGameStart = null;
        OnGameOpen = null;
        OnGameOver = null;
        OnGameWin = null;
        OnMenuOpen = null;
        OnTimerEnd = null;
        OnSubmitResult = null;
        OnLeaderboardLoaded = null;
        OnScoreAdded = null;
        OnEnemyScored = null;
        OnBossStart = null;
        OnBossEnd = null;
        OnBossDied = null;
        OnLensHealthChanged = null;
        OnLensDamaged = null;
        OnLensDestroyed = null;
        OnIterationUpdated = null;
        OnProgressSelected = null;
        OnEnemyRegenStart = null;
        OnDeleteConfig = null;
    }
}
