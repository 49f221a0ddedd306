/*
 * Enemy that rises at a randomized speed and is destroyed by clicking it. Each left click on its
 * collider deals fixed damage, plays a hit sound, advances an animator parameter and widens its
 * circle collider. Start sets health so that maxClicks hits of damagePerTap add up to it, then
 * hands over to the base start. Touching a Destroyer trigger force-kills it.
 */
using UnityEngine;

public class ObstacleFish : EnemyBase
{
    [Header("ObstacleFish Settings")]
    [Header("Click Settings")]
    [SerializeField] private int maxClicks = 10;
    [SerializeField] private float damagePerTap = 1f;

    private const float RADIUS_STEP = 0.5f;
    private const int NUM_ANIM_STEPS = 5;
    private float startColliderRadius = 1.2f;

    private CircleCollider2D circle;
    private bool isInitialized;
    private int currentClicks;


    protected override void Start()
    {
        moveSpeed *= Random.Range(0.8f, 1.5f);

        // With the defaults, 10 clicks × 1 damage gives 10 health.
        maxHealth = maxClicks * damagePerTap;

        circle = enemyCollider as CircleCollider2D;
        circle.radius = startColliderRadius;

        StartAnimator();
        base.Start();

        isInitialized = true;
    }

    private void StartAnimator()
    {
        currentClicks = 0;
    }

    protected override void StartMovement()
    {
        if (enemyRigidbody != null)
        {
            enemyRigidbody.linearVelocity = Vector2.up * moveSpeed;
        }
    }

    protected override void Update()
    {
        base.Update();
        PCInput();
    }

    private void MobileInput()
    {
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Began)
                {
                    if (IsTouchingObject(touch.position))
                    {
                        HandleTap();
                        HandleAnimation();
                    }
                }
            }
        }
    }

    private void PCInput()
    {
        if (Input.GetMouseButtonDown(0)) 
        {
            if (IsTouchingObject(Input.mousePosition))
            {
                HandleTap();
                HandleAnimation();
            }
        }
    }

    private bool IsTouchingObject(Vector2 screenPosition)
    {
        Vector2 worldPoint = Camera.main.ScreenToWorldPoint(screenPosition);

        // A zero-direction ray works as a point query, and only the first collider hit counts, so
        // another collider on top takes the click.
        RaycastHit2D hit = Physics2D.Raycast(worldPoint, Vector2.zero);

        return hit.collider != null && hit.collider.gameObject == gameObject;
    }

    private void HandleTap()
    {
        if (!isAlive || !isInitialized) return;
        
        TakeDamage(damagePerTap);
        AudioManager.Instance.PlaySound(AudioManager.SoundType.FishHit);
    }

    private void HandleAnimation()
    {


        if (enemyAnimator == null) return;

        // Progress stops at maxClicks, which also caps the radius.
        if (currentClicks >= maxClicks) return;
        currentClicks++;

        float clickProgress = (float)currentClicks / maxClicks;
        enemyAnimator.SetFloat("ClickProgress", clickProgress);

        // Example with defaults: after 4 clicks progress is 0.4 and the radius is 1.2 + 0.4 × 5 ×
        // 0.5 = 2.2; at 10 clicks it reaches 3.7.
        circle.radius = startColliderRadius + clickProgress * NUM_ANIM_STEPS * RADIUS_STEP;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Destroyer"))
        {
            ForceKill();
        }
    }
}
