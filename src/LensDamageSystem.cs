/*
 * Tracks the health of a lens that enemies wear down while they stand at it, and restores that
 * health once no enemies remain. Enemies register through EnemyReachedLens, and one damage
 * coroutine sums their damageToLens on each tick, turning fractional damage into whole points
 * through ApplyDamageToLens. When the list empties with health left, a full-rate and a passive
 * regeneration coroutine are started side by side. Each coroutine clears its own handle field when
 * it ends, which is how the Start and Stop helpers tell whether it is running. Health changes go
 * out on EventBus as a fraction of the maximum, and game over unhooks and removes the component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LensDamageSystem : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject.
    /// </summary>
    public static LensDamageSystem Instance { get; private set; }

    [Header("Lens Settings")]
    private float maxLensHealth = 1000f;
    /// <summary>
    /// Health per second for full regeneration, because each tick of _damageInterval seconds adds
    /// value times interval. At zero or below, StartRegeneration starts neither regeneration
    /// coroutine.
    /// </summary>
    private float regenerationValue;

    private float currentLensHealth;
    /// <summary>
    /// Each enemy is held once and stays hooked to OnEnemyDied until it dies, the game ends or the
    /// list is cleared.
    /// </summary>
    private List<EnemyDamagedBase> enemiesAtLens = new List<EnemyDamagedBase>();
    private Coroutine damageCoroutine;
    private Coroutine regenerationCoroutine;
    private Coroutine passiveRegenerationCoroutine;
    /// <summary>
    /// Seconds per tick for all three coroutines, and also the factor that turns per-second rates
    /// into per-tick amounts.
    /// </summary>
    private float _damageInterval = 0.1f;
    /// <summary>
    /// Fraction of regenerationValue used by the passive coroutine.
    /// </summary>
    private float _regenCoef = 0.1f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        SubscribeDependencies();
    }

    private void Start()
    {
        // Config must be read first so that ResetLensHealth fills health to the configured maximum
        // rather than the default.
        UpdateConfig();
        ResetLensHealth();
        // Interval and coefficient come from originalConfig and are set only here, so later
        // progress choices do not change them.
        _damageInterval = GameManager.Instance.originalConfig.lensDamageInterval;
        _regenCoef = GameManager.Instance.originalConfig.passiveRegenCoef;
    }

    private void SubscribeDependencies()
    {
        EventBus.OnGameOver += HandleGameEnd;
        EventBus.OnBossEnd += ResetLensHealth;
        EventBus.OnProgressSelected += UpdateConfig;
    }

    private void UnsubscribeDependencies()
    {
        EventBus.OnGameOver -= HandleGameEnd;
        EventBus.OnBossEnd -= ResetLensHealth;
        EventBus.OnProgressSelected -= UpdateConfig;
    }

    /// <summary>
    /// Current health is not rescaled, so raising the maximum leaves the lens at a lower share
    /// until it regenerates.
    /// </summary>
    private void UpdateConfig()
    {
        RuntimeGameData config = GameManager.Instance.config;
        maxLensHealth = config.maxLensHealth;
        regenerationValue = config.lensRegeneration;
    }

    /// <summary>
    /// Calling again for an enemy already listed adds nothing and does not hook its death twice.
    /// Any arrival halts both regeneration coroutines, and only one damage coroutine runs at a
    /// time.
    /// </summary>
    public void EnemyReachedLens(EnemyDamagedBase enemy, float damagePerInterval)
    {
        if (!enemiesAtLens.Contains(enemy))
        {
            enemiesAtLens.Add(enemy);
            enemy.OnEnemyDied += OnEnemyAtLensDied;
        }

        StopRegeneration();

        if (damageCoroutine == null)
        {
            damageCoroutine = StartCoroutine(DamageLensRoutine());
        }
    }

    /// <summary>
    /// The enemy list is summed anew on each tick, so a death changes the rate from the next tick.
    /// With damageToLens 3 and 4.5 and an interval of 0.1, each tick adds 0.75: the first tick
    /// deals nothing, the second reaches 1.5, deals 1 point and carries 0.5.
    /// </summary>
    private IEnumerator DamageLensRoutine()
    {
        float damageAccumulator = 0f;

        while (currentLensHealth > 0f && enemiesAtLens.Count > 0)
        {
            float totalDamage = 0f;
            foreach (EnemyDamagedBase enemy in enemiesAtLens)
            {
                totalDamage += enemy.damageToLens;
            }

            damageAccumulator += totalDamage * _damageInterval;

            while (damageAccumulator >= 1f)
            {
                ApplyDamageToLens(1f);
                damageAccumulator--;

                // ApplyDamageToLens has already clamped health and raised the destroyed event, so
                // the loop ends without waiting.
                if (currentLensHealth <= 0f)
                {
                    damageAccumulator = 0f;
                    damageCoroutine = null;
                    yield break;
                }
            }

            yield return new WaitForSeconds(_damageInterval);
        }

        damageCoroutine = null;

        // Only when the loop ended because the list emptied; if a death already started
        // regeneration, the null checks in StartRegeneration keep it from starting twice.
        if (currentLensHealth > 0f && enemiesAtLens.Count == 0)
        {
            StartRegeneration();
        }
    }

    /// <summary>
    /// With regenerationValue 5 and an interval of 0.1, each tick adds 0.5, so one point lands
    /// every second tick, which gives 5 per second. It stops as soon as an enemy is listed or
    /// health reaches the maximum.
    /// </summary>
    private IEnumerator RegenerateLensRoutine()
    {
        float regenerationAccumulator = 0f;

        while (currentLensHealth < maxLensHealth && enemiesAtLens.Count == 0)
        {
            regenerationAccumulator += regenerationValue * _damageInterval;

            while (regenerationAccumulator >= 1f)
            {
                currentLensHealth = Mathf.Min(currentLensHealth + 1f, maxLensHealth);
                EventBus.TriggerLensHealthChanged(GetHealthPercentage());
                regenerationAccumulator--;

                if (currentLensHealth >= maxLensHealth)
                {
                    currentLensHealth = maxLensHealth;
                    regenerationAccumulator = 0f;
                    regenerationCoroutine = null;
                    yield break;
                }
            }

            yield return new WaitForSeconds(_damageInterval);
        }

        regenerationCoroutine = null;
    }

    /// <summary>
    /// The rate is fixed when the routine starts, so config changes apply only after a restart.
    /// Unlike the other routines, it waits before its first gain. With _regenCoef 0.1 and
    /// regenerationValue 5, it gains 0.05 per tick, or one point every 20 ticks. While it runs
    /// alongside full regeneration, the combined rate is regenerationValue times (1 + _regenCoef).
    /// </summary>
    private IEnumerator PassiveRegenerateRoutine()
    {
        float regenerationAccumulator = 0f;
        float passiveRegenAmount = _regenCoef * regenerationValue;
        WaitForSeconds waitInterval = new WaitForSeconds(_damageInterval);

        while (currentLensHealth > 0f && currentLensHealth < maxLensHealth)
        {
            yield return waitInterval;

            regenerationAccumulator += passiveRegenAmount * _damageInterval;

            while (regenerationAccumulator >= 1f)
            {
                currentLensHealth = Mathf.Min(currentLensHealth + 1f, maxLensHealth);
                EventBus.TriggerLensHealthChanged(GetHealthPercentage());
                regenerationAccumulator--;

                if (currentLensHealth >= maxLensHealth)
                {
                    currentLensHealth = maxLensHealth;
                    regenerationAccumulator = 0f;
                    passiveRegenerationCoroutine = null;
                    yield break;
                }
            }
        }

        passiveRegenerationCoroutine = null;
    }

    /// <summary>
    /// Public, so any amount can be passed. The damaged event fires on each call, and the destroyed
    /// event fires on each call that leaves health at or below zero, including calls made after it
    /// has already reached zero.
    /// </summary>
    public void ApplyDamageToLens(float damage)
    {
        currentLensHealth -= damage;
        EventBus.TriggerLensHealthChanged(GetHealthPercentage());
        EventBus.TriggerLensDamaged();

        if (currentLensHealth <= 0f)
        {
            currentLensHealth = 0f;
            StopRegeneration();
            EventBus.TriggerLensDestroyed();
        }
    }

    /// <summary>
    /// Only instances of EnemyDamagedBase are removed. Regeneration restarts on any death that
    /// leaves the list empty while the lens still has health.
    /// </summary>
    private void OnEnemyAtLensDied(EnemyBase enemy, int score)
    {
        EnemyDamagedBase damagedEnemy = enemy as EnemyDamagedBase;
        if (damagedEnemy != null && enemiesAtLens.Contains(damagedEnemy))
        {
            enemiesAtLens.Remove(damagedEnemy);
            damagedEnemy.OnEnemyDied -= OnEnemyAtLensDied;
        }

        if (enemiesAtLens.Count == 0 && currentLensHealth > 0f)
        {
            StartRegeneration();
        }
    }

    /// <summary>
    /// The full routine needs health below the maximum; the passive one, checked separately, needs
    /// health above zero.
    /// </summary>
    private void StartRegeneration()
    {
        if (regenerationCoroutine == null && regenerationValue > 0f && currentLensHealth < maxLensHealth)
        {
            regenerationCoroutine = StartCoroutine(RegenerateLensRoutine());
        }
        StartPassiveRegeneration();
    }

    private void StartPassiveRegeneration()
    {
        if (passiveRegenerationCoroutine == null && regenerationValue > 0f && currentLensHealth > 0f && currentLensHealth <= maxLensHealth)
        {
            passiveRegenerationCoroutine = StartCoroutine(PassiveRegenerateRoutine());
        }
    }

    private void StopRegeneration()
    {
        if (regenerationCoroutine != null)
        {
            StopCoroutine(regenerationCoroutine);
            regenerationCoroutine = null;
        }
        StopPassiveRegeneration();
    }

    private void StopPassiveRegeneration()
    {
        if (passiveRegenerationCoroutine != null)
        {
            StopCoroutine(passiveRegenerationCoroutine);
            passiveRegenerationCoroutine = null;
        }
    }

    /// <summary>
    /// Restores full health, drops every enemy from the list and halts damage and both regeneration
    /// coroutines, then reports a full lens as 1.
    /// </summary>
    public void ResetLensHealth()
    {
        currentLensHealth = maxLensHealth;
        enemiesAtLens.Clear();

        if (damageCoroutine != null)
        {
            StopCoroutine(damageCoroutine);
            damageCoroutine = null;
        }

        StopRegeneration();
        EventBus.TriggerLensHealthChanged(1f);
    }

    public void UpdateLensHealth(float newHealth)
    {
        // Only the maximum changes here; current health is kept, and the event reports its new
        // share of the maximum.
        maxLensHealth = newHealth;
        EventBus.TriggerLensHealthChanged(GetHealthPercentage());
    }

    /// <summary>
    /// Stays within 0 to 1 while current health lies between zero and the maximum.
    /// </summary>
    private float GetHealthPercentage()
    {
        return currentLensHealth / maxLensHealth;
    }

    private void HandleGameEnd()
    {
        StopRegeneration();
        // Enemies still at the lens are unhooked, so their later deaths do not reach this
        // destroyed component.
        foreach (EnemyDamagedBase enemy in enemiesAtLens)
        {
            enemy.OnEnemyDied -= OnEnemyAtLensDied;
        }
        // Removes only this component; its OnDestroy then unsubscribes from EventBus.
        Destroy(this);
    }

    private void OnDestroy()
    {
        UnsubscribeDependencies();
    }
}
