/*
 * Enemy that floats straight up at a pulsing speed and is force-killed when it touches a Destroyer
 * trigger.
 */
using UnityEngine;

public class Meduse : EnemyBase
{
    private float currentTime = 0;
    private float baseSpeed = 0;
    protected override void Start()
    {
        baseSpeed *= Random.Range(0.5f, 2f);
        
    }
    protected override void Update()
    {
        base.Update();

        if (!isAlive)
        return;

        if (enemyRigidbody != null)
        {
            float speed = GetSpeed();
            enemyRigidbody.linearVelocity = Vector2.up * speed;
        }
    }

    private void LateUpdate()
    {
        currentTime += Time.deltaTime;
    }

    protected override void StartMovement()
    {
        // A baseSpeed of zero falls back to moveSpeed.
        if (baseSpeed == 0) baseSpeed = moveSpeed;
        if (enemyRigidbody != null)
        {
            enemyRigidbody.linearVelocity = Vector2.up * baseSpeed;
        }
    }

    private float GetSpeed()
    {
        // 1 + sin(2t) ranges from 0 to 2, so the speed pulses between a stop and double baseSpeed
        // about every 3.14 s; at t ≈ 0.785 s it peaks at twice baseSpeed.
        float koef = 1.0f + Mathf.Sin(currentTime * 2f);
        return baseSpeed * koef;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Destroyer"))
        {
            ForceKill();
        }
    }
}
