/*
 * Homing enemy that starts on a random heading with no rightward component and steers toward its
 * target, speeding up to moveSpeed and turning to face its travel; reaching the lens kills it.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class Torpeda : EnemyDamagedBase
{
    [Header("Enemy Specific Settings")]

    [SerializeField] private float homingStrength = 1f;
    [SerializeField] private float acceleration = 5f;

    private Vector2 currentDirection;
    private float currentSpeed;

    protected override void UpdateMovement()
    {
        Vector2 directionToTarget = (targetPosition - transform.position).normalized;
        // Lerp by homingStrength × deltaTime turns only part of the way each frame; with strength
        // 1 at 60 fps it closes about 1/60 of the gap, so turns take seconds.
        currentDirection = Vector2.Lerp(currentDirection, directionToTarget, homingStrength * Time.deltaTime);
        currentDirection.Normalize();

        // Speed grows by acceleration per second and is capped at moveSpeed.
        currentSpeed = Mathf.Min(currentSpeed + acceleration * Time.deltaTime, moveSpeed);

        enemyRigidbody.linearVelocity = currentDirection * currentSpeed;

        float angle = Mathf.Atan2(currentDirection.y, currentDirection.x) * Mathf.Rad2Deg;
        // Subtracting 90 degrees aligns the sprite's up axis with travel: direction (1, 0) gives
        // an angle of 0 and a rotation of -90.
        transform.rotation = Quaternion.Euler(0, 0, angle - 90f);
    }


    public override void Initialize(Vector3 targetPosition)
    {
        this.targetPosition = targetPosition;
        hasReachedTarget = false;
        // Angles from 90 to 270 degrees have a cosine of zero or below, so the first heading
        // points left, up or down, never right.
        float randomAngle = Random.Range(90f, 270f);
        currentDirection = new Vector2(Mathf.Cos(randomAngle * Mathf.Deg2Rad), Mathf.Sin(randomAngle * Mathf.Deg2Rad));
        currentDirection.Normalize();
        // Starting speed is 80 to 100 percent of moveSpeed.
        currentSpeed = Random.Range(moveSpeed * 0.8f, moveSpeed);
        base.Initialize();
    }

    protected override void StartMovement()
    {
        if (enemyRigidbody != null)
        {
            enemyRigidbody.linearVelocity = currentDirection * currentSpeed;
        }
    }

    protected override void OnEnemyAtLens()
    {
        Die();
    }

    protected override void PlayDeathEffect()
    {
        base.PlayDeathEffect();
        AudioManager.Instance.PlaySound(AudioManager.SoundType.TorpedaDeath);
    }
}
