/*
 * Holds an enemy's health, colour and death handling, and reports damage, scored deaths and forced
 * removals through events. TakeDamage lowers health, recolours the sprite and calls Die at zero or
 * below. Die stops the body and plays the death effect, which either waits out the animator clip
 * or finishes at once, then raises OnEnemyDied with the score and destroys the object. Subclasses
 * hook in through StartMovement and the effect methods.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class EnemyBase : MonoBehaviour
{
    [Header("Base Components")]
    [SerializeField] protected Collider2D enemyCollider;
    [SerializeField] protected Rigidbody2D enemyRigidbody;
    protected Animator enemyAnimator;
    [SerializeField] protected SpriteRenderer spriteRenderer;
    [SerializeField] private SpriteRenderer backRenderer;

    [Header("Base Enemy Settings")]
    public float maxHealth = 100f;
    [SerializeField] protected int scoreValue = 2;
    [SerializeField] protected float moveSpeed = 2f;

    public event Action<EnemyBase, int> OnEnemyDied;
    public event Action<EnemyBase> OnEnemyForcedDied;
    public event Action OnEnemyDamaged;

    protected float currentHealth;
    protected Color enemyStartColor = Color.green;
    protected Color enemyEndColor = Color.red;

    protected bool isAlive = true;

    protected virtual void Start()
    {
        currentHealth = maxHealth;

        enemyAnimator = GetComponent<Animator>();
        if (ColorPaletteManager.Instance != null)
        {
            enemyStartColor = ColorPaletteManager.Instance.CurrentPalette.enemyStartColor;
            enemyEndColor = ColorPaletteManager.Instance.CurrentPalette.enemyEndColor;

            backRenderer.color = ColorPaletteManager.Instance.CurrentPalette.backgroundColor;
        }
        UpdateColor();
    }

    protected virtual void Update()
    { }

    /// <summary>
    /// Makes the enemy alive again at full health, then hands off to StartMovement, which
    /// subclasses override to set their velocity.
    /// </summary>
    public virtual void Initialize()
    {
        isAlive = true;
        currentHealth = maxHealth;

        StartMovement();
    }

    public virtual void Initialize(Vector3 targetPosition)
    {
        Initialize();
    }

    public virtual void ApplyConfig(RuntimeEnemyData config)
    {
        maxHealth = config.maxHealth;
        scoreValue = config.scoreValue;
        moveSpeed = config.moveSpeed;

        currentHealth = maxHealth;
        UpdateColor();
    }

    protected virtual void StartMovement()
    { }

    public virtual void StartRegeneration()
    { }

    /// <summary>
    /// The damage event and the recolour run before the death check, so a killing blow still raises
    /// OnEnemyDamaged first.
    /// </summary>
    protected virtual void TakeDamage(float damage)
    {
        currentHealth -= damage;
        OnEnemyDamaged?.Invoke();

        PlayDamageEffect();

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    protected virtual void PlayDamageEffect()
    {
        UpdateColor();
    }

    protected virtual void PlayDeathEffect()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundType.EnemyDeath);

        if (enemyAnimator != null)
        {
            enemyAnimator.SetTrigger("Die");

            // The coroutine delays AfterDeathAnimation, and with it the score report and
            // destruction, until the clip length has passed.
            StartCoroutine(OnDeathAnimationComplete());
        }
        else
        {
            AfterDeathAnimation();
        }

        if (enemyCollider != null)
        {
            enemyCollider.enabled = false;
        }
    }

    /// <summary>
    /// Raises only the forced-died event and destroys at once, so no score is reported and no death
    /// effect plays.
    /// </summary>
    public virtual void ForceKill()
    {
        InvokeOnEnemyForcedDied();
        Destroy(this.gameObject);
    }

    protected virtual void UpdateColor()
    {
        if (spriteRenderer == null) return;

        float healthPercent = GetHealthPercentage();
        // Runs from the end colour to the start colour by health fraction: 100 of 100 health shows
        // the start colour, and 25 of 100 sits a quarter of the way from the end colour.
        spriteRenderer.color = Color.Lerp(enemyEndColor, enemyStartColor, healthPercent);
    }

    public virtual float GetHealthPercentage()
    {
        // The clamp keeps overkill from pushing the colour lerp out of range: health -5 of 100
        // reads as 0.
        return Mathf.Clamp01(currentHealth / maxHealth);
    }

    protected virtual void Die()
    {
        // Stops a second run: further hits during the death animation neither replay the effect
        // nor raise the died event again.
        if (!isAlive) return;

        isAlive = false;

        if (enemyRigidbody != null)
        {
            enemyRigidbody.linearVelocity = Vector2.zero;
        }

        PlayDeathEffect();
    }

    private IEnumerator OnDeathAnimationComplete()
    {
        AnimatorStateInfo stateInfo = enemyAnimator.GetCurrentAnimatorStateInfo(0);
        yield return new WaitForSeconds(stateInfo.length);
        AfterDeathAnimation();
    }

    protected virtual void InvokeOnEnemyDied(int score)
    {
        OnEnemyDied?.Invoke(this, score);
    }

    protected virtual void InvokeOnEnemyForcedDied()
    {
        OnEnemyForcedDied?.Invoke(this);
    }

    protected virtual void AfterDeathAnimation()
    {
        InvokeOnEnemyDied(scoreValue);
        Destroy(gameObject);
    }

    public float GetCurrentHealth() => currentHealth;
    public bool IsAlive() => isAlive;
    protected virtual void OnDestroy()
    {
        OnEnemyDied = null;
        OnEnemyDamaged = null;
    }
}
