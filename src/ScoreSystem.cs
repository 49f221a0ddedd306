/*
 * Keeps a running score for the current game from event bus messages and mirrors it on a label.
 * Enemy-scored events add points, game-start events reset the total, and game-over events write it
 * to PlayerPrefs only if it beats the stored high score.
 */
using UnityEngine;
using TMPro;

public class ScoreSystem : MonoBehaviour, IScoreSystem
{
    private int currentScore = 0;
    [SerializeField] string score_name = "";

    [SerializeField] TextMeshProUGUI scoreText;


    public int CurrentScore => currentScore;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        UpdateScoreText(0);
        // Subscribing in Start means points scored before this object's first frame are not
        // counted.
        SubscribeDependencies();
    }
    private void SubscribeDependencies()
    {
        EventBus.OnEnemyScored += AddScore;
        EventBus.OnGameStart += ResetScore;
        EventBus.OnGameOver += SaveHighScore;
    }

    private void UnsubscribeDependencies()
    {
        EventBus.OnEnemyScored -= AddScore;
        EventBus.OnGameStart -= ResetScore;
        EventBus.OnGameOver -= SaveHighScore;
    }

    private void UpdateScoreText(int score)
    {
        // With score_name "Kills" and a score of 15 this shows "Kills: 15".
        scoreText.text = score_name + ": " + $"{score}";
    }
    public void AddScore(int points)
    {
        currentScore += points;
        UpdateScoreText(currentScore);
    }

    public void ResetScore()
    {
        currentScore = 0;
        UpdateScoreText(currentScore);
    }

    public void SaveHighScore()
    {
        int highScore = PlayerPrefs.GetInt("HighScore", 0);
        // A new high score is written only when strictly greater, so with 120 stored, both 90 and
        // 120 leave it unchanged.
        if (CurrentScore > highScore)
        {
            PlayerPrefs.SetInt("HighScore", CurrentScore);
        }
    }

    private void OnDestroy()
    {
        UnsubscribeDependencies();
    }
}
