/// <summary>
/// Declares game session control: start, end with a star count, restart, and report whether active
/// and the score.
/// </summary>
public interface IGameState
{
    bool IsActive { get; }
    int CurrentScore { get; }
    
    void StartGame();
    void EndGame(int stars);

    void RestartGame();
}
