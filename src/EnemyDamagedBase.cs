/*
 * Adds lens approach and light damage to an enemy. Each frame Update checks the distance to
 * targetPosition, and once the enemy is within the stop distance it halts the body, registers with
 * LensDamageSystem and raises OnEnemyReachedLens; until then it calls UpdateMovement. Exposure
 * reported through AddLightExposure builds up between the ticks of one coroutine, which turns it
 * into whole points of damage every damage interval.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnemyDamagedBase : EnemyBase
{
    [SerializeField] protected float distanceToTargetStop;
    public float damageToLens = 1f;

    // Атака линзы
    private float accumulatedLightIntensity = 0f;
    private float damageAccumulator = 0f;

    private Coroutine damageCoroutine;
    private float _damageInterval = 0.1f;

    public event Action<EnemyDamagedBase> OnEnemyReachedLens;

    protected Vector3 targetPosition;
    protected bool hasReachedTarget = false;

    protected override void Start()
    {
        base.Start();
        // Enemies stop at 1.3 times the lens rotation handle radius, which needs a LensShape in
        // the scene and a GameManager instance.
        distanceToTargetStop = FindAnyObjectByType<LensShape>().rotationHandleRadius * 1.3f;
        _damageInterval = GameManager.Instance.originalConfig.damageInterval;
    }

    protected override void Update()
    {
        base.Update();
 
        if (!isAlive || hasReachedTarget) return;

        // Достижение линзы
        if (Vector3.Distance(transform.position, targetPosition) <= distanceToTargetStop)
        {
            OnReachedTarget();
        }

        // The repeated flag check skips UpdateMovement on the frame the target is reached, so
        // movement cannot overwrite the zeroed velocity.
        if (enemyRigidbody != null && !hasReachedTarget)
        {
            UpdateMovement();
        }       
    }

    public virtual void AddLightExposure(float intensity)
    {
        // Squaring weights strong rays: intensity 0.5 adds 0.25, while intensity 2 adds 4.
        accumulatedLightIntensity += intensity * intensity; // Вместо LERP

        if (damageCoroutine == null && currentHealth > 0)
        {
            damageCoroutine = StartCoroutine(TakeDamageOverTime());
        }
    }

    private IEnumerator TakeDamageOverTime()
    {
        while (currentHealth > 0)
        {
            // Exposure summed since the last tick, times the interval, feeds a carry-over
            // accumulator: with interval 0.1 and 8 exposure it holds 0.8 and deals nothing, and
            // after another 8 it holds 1.6, deals one point and keeps 0.6.
            damageAccumulator += accumulatedLightIntensity * _damageInterval;
            accumulatedLightIntensity = 0f;

            while (damageAccumulator >= 1f)
            {
                TakeDamage(1f);
                OnDamageAction();

                damageAccumulator -= 1f;

                if (currentHealth <= 0)
                {
                    damageAccumulator = 0f;
                    damageCoroutine = null;
                    yield break;
                }
            }
            yield return new WaitForSeconds(_damageInterval);
        }

        damageCoroutine = null;
    }

    protected void OnReachedTarget()
    {
        hasReachedTarget = true;

        if (enemyRigidbody != null)
        {
            enemyRigidbody.linearVelocity = Vector2.zero;
        }

        StartDamagingLens();
        OnEnemyAtLens();
    }

    protected void StartDamagingLens()
    {
        if (LensDamageSystem.Instance != null)
        {
            LensDamageSystem.Instance.EnemyReachedLens(this, damageToLens);
        }
    }

    protected void StopDamageCoroutine()
    {
        accumulatedLightIntensity = 0f;
        damageAccumulator = 0f;

        if (damageCoroutine != null)
        {
            StopCoroutine(damageCoroutine);
            damageCoroutine = null;
        }
    }

    public override void ApplyConfig(RuntimeEnemyData config)
    {
        base.ApplyConfig(config);
        damageToLens = config.damageToLens;
    }

    protected virtual void OnDamageAction() { }
    protected virtual void OnEnemyAtLens()
    {
        OnEnemyReachedLens?.Invoke(this);
    }
    protected virtual void UpdateMovement() { }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        OnEnemyReachedLens = null;
    }
}
