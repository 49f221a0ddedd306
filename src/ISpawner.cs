/// <summary>
/// Declares a spawner that starts, stops, reports whether it is spawning, and clears everything.
/// </summary>
public interface ISpawner
{
    bool IsSpawning { get; }
    void StartSpawning();
    void StopSpawning();
    void ClearAll();
}
