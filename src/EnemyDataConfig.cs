/*
 * Defines an enemy type as an editor asset: prefab, combat stats, spawn rate and cap, and flags
 * for which game events start spawning. Gameplay code works on a RuntimeEnemyData built from it,
 * whose fields are separate copies that can change during play and can later be restored from the
 * asset with ResetToOriginal.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EnemyDataConfig", menuName = "Game/EnemyDataConfig")]
public class EnemyDataConfig : ScriptableObject
{
    [Header("Prefab")]
    public GameObject enemyPrefab;
    [Header("Stats")]
    public float maxHealth = 100f;
    public int scoreValue = 10;
    public float moveSpeed = 2f;
    [Header("Spawner Settings")]
    public float spawnInterval = 1f;
    public int maxActiveEnemies = 10;

    [Header("Combat")]
    public float damageToLens;

    [Header("Event Settings")]
    public bool spawnOnGameStart = true;
    public bool spawnOnTimerPhase = true;
    public bool spawnOnBossPhase = false;
    public bool spawnOnIterationNum = false;
    public int onIterationStartSpawn = 0;

    /// <summary>
    /// Each call returns a new object, so changes to one copy do not show in another; only the
    /// prefab reference is shared.
    /// </summary>
    public RuntimeEnemyData CreateRuntimeCopy()
    {
        return new RuntimeEnemyData(this);
    }

    private void OnValidate()
    {
        // Editor-time clamps keep values usable: a moveSpeed of 0 becomes 0.1, a maxActiveEnemies
        // of 0 becomes 1, and a negative score or lens damage becomes 0.
        maxHealth = Mathf.Max(1f, maxHealth);
        scoreValue = Mathf.Max(0, scoreValue);
        moveSpeed = Mathf.Max(0.1f, moveSpeed);
        spawnInterval = Mathf.Max(0.1f, spawnInterval);
        damageToLens = Mathf.Max(0, damageToLens);
        maxActiveEnemies = Mathf.Max(1, maxActiveEnemies);
        onIterationStartSpawn = Mathf.Max(0, onIterationStartSpawn);
    }
}

/// <summary>
/// Marked serializable so Unity can show and save it when it is held in a serialized field.
/// </summary>
[System.Serializable]
public class RuntimeEnemyData
{
    public GameObject enemyPrefab;
    public float maxHealth;
    public int scoreValue;
    public float moveSpeed;
    public float damageToLens;

    public float spawnInterval;
    public int maxActiveEnemies;

    public bool spawnOnGameStart;
    public bool spawnOnTimerPhase;
    public bool spawnOnBossPhase;
    public bool spawnOnIterationNum;
    public int onIterationStartSpawn;

    public RuntimeEnemyData(EnemyDataConfig config)
    {
        enemyPrefab = config.enemyPrefab;
        maxHealth = config.maxHealth;
        scoreValue = config.scoreValue;
        moveSpeed = config.moveSpeed;
        damageToLens = config.damageToLens;

        spawnInterval = config.spawnInterval;
        maxActiveEnemies = config.maxActiveEnemies;
        spawnOnGameStart = config.spawnOnGameStart;
        spawnOnTimerPhase = config.spawnOnTimerPhase;
        spawnOnBossPhase = config.spawnOnBossPhase;
        spawnOnIterationNum = config.spawnOnIterationNum;
        onIterationStartSpawn = config.onIterationStartSpawn;
    }

    /// <summary>
    /// Restores every field except enemyPrefab, which only the constructor sets.
    /// </summary>
    public void ResetToOriginal(EnemyDataConfig originalConfig)
    {
        maxHealth = originalConfig.maxHealth;
        scoreValue = originalConfig.scoreValue;
        moveSpeed = originalConfig.moveSpeed;
        damageToLens = originalConfig.damageToLens;

        spawnInterval = originalConfig.spawnInterval;
        maxActiveEnemies = originalConfig.maxActiveEnemies;
        spawnOnGameStart = originalConfig.spawnOnGameStart;
        spawnOnTimerPhase = originalConfig.spawnOnTimerPhase;
        spawnOnBossPhase = originalConfig.spawnOnBossPhase;
        spawnOnIterationNum = originalConfig.spawnOnIterationNum;
        onIterationStartSpawn = originalConfig.onIterationStartSpawn;
    }
}
