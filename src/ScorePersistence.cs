using System;
using UnityEngine;

/// <summary>
/// Сохранение результата игрока в PlayerPrefs только если он лучше текущего.
/// Лучший результат = больше очков.
/// Отправляет лучший score на лидерборд, если есть интернет.
/// </summary>
public static class ScorePersistence
{
    /// <summary>
    /// Score and name are stored as a pair. A missing score key reads as -1, meaning no record.
    /// </summary>
    private const string BEST_SCORE_KEY = "BestScore";
    private const string BEST_SCORE_PLAYER_NAME_KEY = "BestScorePlayerName";

    /// <summary>
    /// Сохраняет результат, если он лучше текущего.
    /// Лучше = больше очков.
    /// </summary>
    public static void SaveScore(string playerName, int score, int stars)
    {
        // The -1 default makes any first score, including 0, a new record. Example: with 120
        // saved, a score of 120 is skipped and 121 replaces it.
        int savedScore = PlayerPrefs.GetInt(BEST_SCORE_KEY, -1);
        string savedName = PlayerPrefs.GetString(BEST_SCORE_PLAYER_NAME_KEY, "");

        // Сохраняем только ОЧКИ (не звёзды!), если это новый рекорд
        // Звёзды не сохраняются в PlayerPrefs - они только отображаются на экране
        if (savedScore < 0 || score > savedScore)
        {
            // Сохраняем имя и очки
            PlayerPrefs.SetInt(BEST_SCORE_KEY, score);
            PlayerPrefs.SetString(BEST_SCORE_PLAYER_NAME_KEY, playerName);
            // Writes to disk now instead of waiting for the application to quit.
            PlayerPrefs.Save();
            Debug.Log($"[ScorePersistence] New best score saved: {playerName} - {score} (Stars: {stars})");
            
            // Отправляем score на лидерборд, если есть интернет
            if (InternetManager.IsOnline)
            {
                // A record set while offline is only stored locally. It reaches the leaderboard
                // only when SubmitBestScore is called again while online.
                SubmitBestScore();
            }
        }
        else
        {
            Debug.Log($"[ScorePersistence] Score {score} not higher than current best {savedScore}, skipped");
        }
    }

    /// <summary>
    /// Отправляет лучший score на лидерборд через UGSLeaderboardService
    /// </summary>
    public static void SubmitBestScore()
    {
        if (!InternetManager.IsOnline)
        {
            Debug.Log("[ScorePersistence] No internet, skipping submission");
            return;
        }

        // Sends the stored best, not the latest score, so repeated calls resubmit the same value.
        int bestScore = PlayerPrefs.GetInt(BEST_SCORE_KEY, -1);
        string bestPlayerName = PlayerPrefs.GetString(BEST_SCORE_PLAYER_NAME_KEY, "");

        // An empty name also blocks submission, even though HasBestScore counts a record by its
        // score alone.
        if (bestScore < 0 || string.IsNullOrEmpty(bestPlayerName))
        {
            Debug.Log("[ScorePersistence] No best score to submit");
            return;
        }

        try
        {
            if (UGSLeaderboardService.Instance != null)
            {
                UGSLeaderboardService.Instance.AddScore(bestPlayerName, bestScore, 0);
                Debug.Log($"[ScorePersistence] Best score submitted: {bestPlayerName} - {bestScore}");
            }
            else
            {
                Debug.LogError("[ScorePersistence] UGSLeaderboardService.Instance is null!");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[ScorePersistence] Error submitting best score: {e.Message}");
        }
    }

    /// <summary>Возвращает сохранённый лучший результат (null, если не было).</summary>
    public static ScoreData GetBestScore()
    {
        int score = PlayerPrefs.GetInt(BEST_SCORE_KEY, -1);
        string playerName = PlayerPrefs.GetString(BEST_SCORE_PLAYER_NAME_KEY, "");

        // Stars and timestamp are never stored, so a returned record always has 0 stars and an
        // empty timestamp.
        if (score < 0 || string.IsNullOrEmpty(playerName))
            return null;

        return new ScoreData
        {
            playerName = playerName,
            score = score,
            stars = 0,
            timestamp = ""
        };
    }

    /// <summary>Есть ли сохранённый результат.</summary>
    public static bool HasBestScore()
    {
        // Checks only the score key, so it can return true while GetBestScore returns null for a
        // record with no name.
        return PlayerPrefs.GetInt(BEST_SCORE_KEY, -1) >= 0;
    }

    /// <summary>Очистить сохранённый лучший результат.</summary>
    public static void ClearBestScore()
    {
        PlayerPrefs.DeleteKey(BEST_SCORE_KEY);
        PlayerPrefs.DeleteKey(BEST_SCORE_PLAYER_NAME_KEY);
        PlayerPrefs.Save();
        Debug.Log("[ScorePersistence] Best score cleared");
    }

    /// <summary>Возвращает количество результатов, ожидающих отправки.</summary>
    public static int GetPendingCount()
    {
        // Хранится только лучший результат, поэтому pending = 1 если есть результат и нет интернета
        return HasBestScore() && !InternetManager.IsOnline ? 1 : 0;
    }

    [Serializable]
    public class ScoreData
    {
        public string playerName;
        public int score;
        public int stars;
        public string timestamp;
    }
}
