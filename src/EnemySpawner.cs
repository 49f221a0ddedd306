/*
 * Spawns copies of an enemy prefab at random child transforms of this object on a repeating timer,
 * capped by a maximum live count, and tracks each spawned enemy until its death events remove it.
 * Awake builds a runtime copy of the config, collects spawn points, finds or creates a named
 * container and subscribes to the global EventBus. Those events then start, stop, clear or rescale
 * spawning across game phases. The runtime config is shared by the enemies this spawner configures
 * and is rescaled from the original config after each boss. With spawnOriginal set, each point
 * holds at most one live enemy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class EnemySpawner : MonoBehaviour
{
    [Header("Spawner Settings")]
    [SerializeField] private EnemyDataConfig originalConfig = null;
    /// <summary>
    /// When true, a spawn point stays unavailable while the enemy placed there is alive;
    /// occupiedPoints tracks this.
    /// </summary>
    [SerializeField] private bool spawnOriginal = false;
    
    [SerializeField] private string parentObjectName = "Enemies";

    /// <summary>
    /// Runtime copy handed to each spawned enemy through ApplyConfig; UpdateConfig and AddScore
    /// change it in place.
    /// </summary>
    public RuntimeEnemyData config;
    private Transform spawnPointsParent;
    [SerializeField] private Transform targetPosition;

    private Coroutine spawningCoroutine;
    private Transform parentObject;
    /// <summary>
    /// Set by the regeneration event; only enemies spawned after that get StartRegeneration called
    /// on them.
    /// </summary>
    private bool regenFlag = false;

    // приватные списки скрыты в инспекторе
    private List<Transform> spawnPoints = new();
    /// <summary>
    /// Maps each live enemy to the point it took; filled only when spawnOriginal is set.
    /// </summary>
    private Dictionary<GameObject, Transform> occupiedPoints = new();
    /// <summary>
    /// Every spawned object, counted against maxActiveEnemies.
    /// </summary>
    private List<GameObject> activeObjects = new();

    #region Initialization
    private void Awake()
    {
        if (originalConfig != null)
        {
            config = originalConfig.CreateRuntimeCopy();
        }
        else
        {
            Debug.LogError("Original config not assigned!");
        }
        // Spawn points are the direct children of this object.
        spawnPointsParent = gameObject.transform;

        InitializeSpawnPoints();
        InitializeParentObject();
        SubscribeEvents();
    
        if (!config.spawnOnGameStart) 
        {
            StopSpawning();
        }
        regenFlag = false;
    }

    private void InitializeSpawnPoints()
    {
        spawnPoints.Clear();
        if (spawnPointsParent != null)
        {
            // Iterating a Transform yields only its direct children, not deeper descendants.
            foreach (Transform t in spawnPointsParent)
            {
                spawnPoints.Add(t);
            }
        }
    }

    private void InitializeParentObject()
    {
        // Spawners that use the same name share one container; GameObject.Find only returns active
        // objects.
        GameObject parent = GameObject.Find(parentObjectName);
        if (parent == null)
        {
            parent = new GameObject(parentObjectName);
        }
        parentObject = parent.transform;
    }

    #endregion

    #region Event Handling
    private void SubscribeEvents()
    {
        EventBus.OnGameStart += HandleGameStart;
        EventBus.OnGameOver += HandleGameEnd;
        EventBus.OnEnemyRegenStart += HandleRegenerationStart;

        // Each phase flag wires its own start and stop events; UnsubscribeEvents repeats these
        // checks, so it removes exactly what is added here as long as the flags stay the same.
        if (config.spawnOnTimerPhase)
        {
            EventBus.OnProgressSelected += StartSpawning;
            EventBus.OnTimerEnd += StopSpawning;
        }

        if (config.spawnOnBossPhase)
        {
            EventBus.OnBossStart += StartSpawning;
            EventBus.OnBossDied += StopSpawning;
        }

        // Iteration-gated spawners retry on every boss end until StartSpawning passes its
        // iteration check and unsubscribes itself.
        if (config.spawnOnIterationNum)
        {
            EventBus.OnBossEnd += StartSpawning;
        }
        // Every spawner rescales on boss end, whatever its phase flags.
        EventBus.OnBossEnd += UpdateConfig;
    }

    private void UnsubscribeEvents()
    {
        EventBus.OnGameStart -= HandleGameStart;
        EventBus.OnGameOver -= HandleGameEnd;
        EventBus.OnEnemyRegenStart -= HandleRegenerationStart;

        if (config.spawnOnTimerPhase)
        {
            EventBus.OnProgressSelected -= StartSpawning;
            EventBus.OnTimerEnd -= StopSpawning;
        }

        if (config.spawnOnBossPhase)
        {
            EventBus.OnBossStart -= StartSpawning;
            EventBus.OnBossDied -= StopSpawning;
        }

        if (config.spawnOnIterationNum)
        {
            EventBus.OnBossEnd -= StartSpawning;
        }
        EventBus.OnBossEnd -= UpdateConfig;
    }

    private void HandleGameStart()
    {
        // Clearing first discards leftovers from a previous round before any new spawn.
        ClearAll();
        if (config.spawnOnGameStart)
        {
            StartSpawning();
        }
    }

    private void HandleGameEnd()
    {
        StopSpawning();
        ClearAll();
    }
    #endregion

    #region Spawn Control
    public void StartSpawning()
    {
        // A running coroutine turns repeat calls into no-ops, so overlapping start events never
        // add a second spawn loop.
        if (spawningCoroutine != null || !gameObject.activeInHierarchy || config == null) return;

        // Example: with onIterationStartSpawn 3, boss ends during iterations 1 and 2 return here;
        // at iteration 3 spawning starts and the handler below removes itself, so the start
        // happens once.
        if (config.onIterationStartSpawn > GameManager.Instance.GetIteration() && config.spawnOnIterationNum)
        {
            return;
        }
        
        if (config.spawnOnIterationNum)
        {
            EventBus.OnBossEnd -= StartSpawning;
        }

        spawningCoroutine = StartCoroutine(SpawnRoutine());
    }

    public void StopSpawning()
    {
        if (spawningCoroutine != null)
        {
            StopCoroutine(spawningCoroutine);
            spawningCoroutine = null;
        }
    }

    private IEnumerator SpawnRoutine()
    {
        while (true)
        {
            // The cap and interval are read on every pass, so UpdateConfig changes apply from the
            // next wait; at the cap a tick is skipped, not queued.
            if (activeObjects.Count < config.maxActiveEnemies && spawnPoints.Count > 0)
            {
                SpawnObject();
            }

            yield return new WaitForSeconds(config.spawnInterval);
        }
    }
    #endregion

    #region Spawn Logic
    private void SpawnObject()
    {
        if (config.enemyPrefab == null || spawnPoints.Count == 0)
            return;

        // 1. Выбор точки
        Transform spawnPoint = null;
        if (spawnOriginal)
        {
            // Except yields the points held by no live enemy; when all are held, this tick spawns
            // nothing.
            var available = spawnPoints.Except(occupiedPoints.Values).ToList();
            if (available.Count == 0) return;
            spawnPoint = available[Random.Range(0, available.Count)];
        }
        else
        {
            // Integer Random.Range excludes the upper bound, so any index from 0 to Count - 1 can
            // be picked, and points may repeat.
            spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Count)];
        }

        // 2. Создание с явным указанием Transform
        GameObject obj = Instantiate(
            config.enemyPrefab,
            spawnPoint.position,
            Quaternion.identity,
            parentObject
        );

        // 3. Инициализация
        EnemyBase enemy = obj.GetComponent<EnemyBase>();
        if (enemy != null)
        {
            enemy.ApplyConfig(config);
            if (targetPosition != null)
            {
                enemy.Initialize(targetPosition.position);
            }
            else
            {
                enemy.Initialize();
            }
            // The death handlers remove these subscriptions and drop the enemy from the live list,
            // which frees capacity for a later tick.
            enemy.OnEnemyDied += HandleDeath;
            enemy.OnEnemyForcedDied += HandleForcedDeath;
            enemy.OnEnemyDamaged += HandleDamaged;

            // Enemies spawned after the regeneration event regenerate from birth; those already
            // alive are not touched here.
            if (regenFlag)
            {
                enemy.StartRegeneration();
            }
        }

        activeObjects.Add(obj);
        if (spawnOriginal)
        {
            occupiedPoints.Add(obj, spawnPoint);
        }
    }
    #endregion

    #region Object Handling
    /// <summary>
    /// Natural death: frees the point, detaches the handlers, drops the enemy from the live list,
    /// scores its points and plays a sound.
    /// </summary>
    private void HandleDeath(EnemyBase enemy, int points)
    {
        if (enemy != null)
        {
            if (spawnOriginal)
            {
                // The point is kept under the enemy that took it, so it is freed wherever the enemy
                // dies.
                occupiedPoints.Remove(enemy.gameObject);
            }
            enemy.OnEnemyDied -= HandleDeath;
            enemy.OnEnemyForcedDied -= HandleForcedDeath;
            enemy.OnEnemyDamaged -= HandleDamaged;
        }
        // List.Remove returns false without throwing when the item is absent, including a null
        // item.
        activeObjects.Remove(enemy?.gameObject);

        EventBus.TriggerEnemyScored(points);
        AudioManager.Instance?.PlaySound(AudioManager.SoundType.EnemyDeath);
    }

    /// <summary>
    /// Forced removal does the same cleanup but awards no score and plays no sound.
    /// </summary>
    private void HandleForcedDeath(EnemyBase enemy)
    {
        if (enemy != null)
        {
            if (spawnOriginal)
            {
                occupiedPoints.Remove(enemy.gameObject);
            }
            enemy.OnEnemyDied -= HandleDeath;
            enemy.OnEnemyForcedDied -= HandleForcedDeath;
            enemy.OnEnemyDamaged -= HandleDamaged;
        }
        activeObjects.Remove(enemy?.gameObject);
    }

    private void HandleDamaged()
    {
        AudioManager.Instance?.PlaySound(AudioManager.SoundType.PlayerHit);
    }
    #endregion

    #region Config
    public void AddScore(int score)
    {
        // Changes only the runtime copy, which each enemy of this spawner was given.
        config.scoreValue += score;
    }

    public void UpdateConfig()
    {
        float iterCoef = GameManager.Instance.GetIterCoef();
        // Squared for rate, cap and health, linear for speed. Example: iterCoef 1.5 gives 2.25, so
        // an interval of 2 s becomes about 0.89 s, a cap of 4 becomes 9, health 10 becomes 22.5
        // and speed 3 becomes 4.5.
        float increaseKoef = iterCoef * iterCoef;
        
        // Every value is derived from originalConfig, so repeated calls never compound.
        config.spawnInterval = originalConfig.spawnInterval / increaseKoef;
        // The cast truncates: a cap of 3 × 2.25 = 6.75 becomes 6.
        config.maxActiveEnemies = (int)(originalConfig.maxActiveEnemies * increaseKoef);
        config.maxHealth = originalConfig.maxHealth * increaseKoef;

        config.moveSpeed = originalConfig.moveSpeed * iterCoef;
    }

    private void HandleRegenerationStart()
    {
        // One-shot: the handler removes itself, and regenFlag then stays set for the rest of this
        // spawner's life.
        EventBus.OnEnemyRegenStart -= HandleRegenerationStart;
        regenFlag = true;
    }

    #endregion

    #region Cleanup
    public void ClearAll()
    {
        // Stopping also clears spawningCoroutine, which lets a following StartSpawning run, as
        // HandleGameStart needs.
        StopSpawning();

        if (spawnOriginal)
        {
            occupiedPoints.Clear();
        }
        foreach (GameObject obj in activeObjects)
        {
            // Unity's overloaded null check skips objects already destroyed elsewhere; Destroy
            // takes effect at the end of the frame.
            if (obj != null)
                Destroy(obj);
        }
        activeObjects.Clear();
    }

    private void OnDestroy()
    {
        // Unsubscribing first keeps the static events from calling into a destroyed spawner.
        UnsubscribeEvents();
        ClearAll();
    }
    #endregion
}
