/// <summary>
/// Declares a score tally that points can be added to and that can be reset.
/// </summary>
public interface IScoreSystem
{
    int CurrentScore { get; }
    void AddScore(int points);
    void ResetScore();
}
