/*
 * Moves an enemy straight at its target at a pulsing speed: 2 is added during alternating
 * half-second windows of a timer that LateUpdate advances and StartMovement resets.
 * EnemyDamagedBase's Update calls UpdateMovement each frame while the enemy is alive and short of
 * the target.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class Enemy : EnemyDamagedBase
{
    [Header("Enemy Specific Settings")]
    private float baseSpeed;
    protected float currentTime;

    protected override void Start()
    {
        base.Start();
        currentTime = 0f;
    }

    protected override void UpdateMovement()
    {
        Vector2 direction = (targetPosition - transform.position).normalized;
        float speed = GetSpeed();
        enemyRigidbody.linearVelocity = direction * speed;
    }

    private void LateUpdate()
    {
        currentTime += Time.deltaTime;
    }

    protected void StartTimer()
    {
        currentTime = 0;
    }

    public override void Initialize(Vector3 targetPosition)
    {
        this.targetPosition = targetPosition;
        hasReachedTarget = false;
        base.Initialize();
    }

    protected override void StartMovement()
    {
        if (enemyRigidbody != null)
        {
            // Captured from moveSpeed only while still 0, so later changes to moveSpeed do not
            // reach it.
            if (baseSpeed == 0)
            {
                baseSpeed = moveSpeed;
            }
            Vector2 dir = (targetPosition - transform.position).normalized;
            float speed = GetSpeed();
            enemyRigidbody.linearVelocity = dir * speed;

            transform.rotation = Quaternion.FromToRotation(Vector3.up, dir);
        }
        StartTimer();
    }

    private float GetSpeed()
    {
        float finalSpeed = 0.0f;
        // Doubling the time and testing parity flips every half second: currentTime 0.3 gives 0
        // (even, +2), 0.7 gives 1 (odd, +0), 1.2 gives 2 (+2), so a baseSpeed of 2 alternates
        // between 4 and 2.
        if ((int)(currentTime * 2) % 2 == 0)
        {
            finalSpeed = 2.0f;
        }
        return baseSpeed + finalSpeed;
    }
}
