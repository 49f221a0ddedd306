/*
 * Boss that slides on screen when enabled, bobs and tilts until killed, then slides back out,
 * disables itself and resets for its next appearance. Enabling starts the appear move and sound;
 * the move's end allows damage and raises the boss-start event, which also starts this object's
 * vertical motion through its own subscription. Death raises the score and boss-died events, runs
 * the exit move and finally raises boss-end, so the global order is start, died, end.
 * canTakeDamage gates both damage and the bobbing loop, and is true only between the end of the
 * appear move and the start of the exit.
 */
using System.Collections;
using UnityEngine;

public class Submarine : EnemyDamagedBase
{
    [Header("Submarine Settings")]
    [SerializeField] private Vector2 offScreenStartPosition;
    [SerializeField] private Vector2 onScreenTargetPosition;
    [SerializeField] private float appearDuration = 2f;
    [SerializeField] private float deathMoveDuration = 1.5f;
    [SerializeField] private AudioClip appearSound;
    [SerializeField] private AudioClip deathSound;

    [Header("Vertical Movement")]
    [SerializeField] private float rotationAmplitude = 5f;
    [SerializeField] private float movementAmplitude = 2.5f;

    private Coroutine movementCoroutine;
    private AudioSource audioSource;
    private bool canTakeDamage;
    
    private Coroutine appearCoroutine;
    
    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        SubscribeDependencies();
        // Starts hidden; it appears only when something activates it, which runs OnEnable.
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        transform.position = offScreenStartPosition;
        StartAppearAnimation();
        audioSource.clip = appearSound;
        audioSource.Play();
    }
    #region Event Handling

    private void SubscribeDependencies()
    {
        EventBus.OnBossStart += StartVerticalMovement;
        EventBus.OnBossDied += StopVerticalMovement;
        
        // On game over the OnDestroy override runs as a handler, removing these subscriptions and
        // calling the base OnDestroy without destroying the object.
        EventBus.OnGameOver += OnDestroy;
    }

    private void UnsubscribeDependencies()
    {
        EventBus.OnBossStart -= StartVerticalMovement;
        EventBus.OnBossDied -= StopVerticalMovement;
        
        EventBus.OnGameOver -= OnDestroy;
    }

    #endregion

    #region Animation
    private void StartAppearAnimation()
    {
        // Restarting cancels an unfinished appear, so two moves never fight over the position.
        if (appearCoroutine != null)
        {
            StopCoroutine(appearCoroutine);
        }
        appearCoroutine = StartCoroutine(AppearAnimationCoroutine());
    }

    private IEnumerator AppearAnimationCoroutine()
    {
        canTakeDamage = false;
        Vector3 startPos = offScreenStartPosition;
        Vector3 endPos = onScreenTargetPosition;
        float elapsedTime = 0f;

        while (elapsedTime < appearDuration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / appearDuration;
            // SmoothStep clamps t to 0..1 and eases both ends; the assignment after the loop snaps
            // exactly to endPos.
            t = Mathf.SmoothStep(0f, 1f, t);
            transform.position = Vector3.Lerp(startPos, endPos, t);
            yield return null;
        }

        transform.position = endPos;
        canTakeDamage = true;

        EventBus.TriggerBossStart();
    }
    #endregion
    #region Override Methods
    protected override void TakeDamage(float damage)
{
    // Hits during the appear and exit moves are ignored.
    if (!canTakeDamage || !isAlive) return;
    base.TakeDamage(damage);
}

    protected override void PlayDeathEffect()
    {
        StopDamageCoroutine();
        audioSource.clip = deathSound;
        audioSource.Play();

        // With the collider off, no further hits land during the exit move.
        if (enemyCollider != null)
            enemyCollider.enabled = false;

        EventBus.TriggerEnemyScored(scoreValue);
        EventBus.TriggerBossDied();
        StartCoroutine(DeathMoveCoroutine());
    }

    private IEnumerator DeathMoveCoroutine()
    {
        canTakeDamage = false;
        Vector3 startPos = transform.position;
        Vector3 endPos = offScreenStartPosition;
        float elapsedTime = 0f;

        while (elapsedTime < deathMoveDuration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / deathMoveDuration;
            t = Mathf.SmoothStep(0f, 1f, t);
            transform.position = Vector3.Lerp(startPos, endPos, t);
            yield return null;
        }

        transform.position = endPos;
        yield return new WaitForSeconds(0.1f);
        AfterDeathAnimation();
    }

    protected override void AfterDeathAnimation()
    {
        EventBus.TriggerBossEnd();
        // Boss end is raised before deactivation; deactivating stops this object's coroutines, and
        // the reset then prepares the next OnEnable.
        gameObject.SetActive(false);
        ResetState();
    }

    private void ResetState()
    {
        isAlive = true;
        canTakeDamage = false;
        currentHealth = maxHealth;
        StopDamageCoroutine();

        if (enemyCollider != null)
            enemyCollider.enabled = true;

        transform.position = offScreenStartPosition;
        transform.rotation = Quaternion.Euler(0, 0, 0);
        UpdateColor();
    }
    #endregion

    #region Movement
    private void StartVerticalMovement()
    {
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
        }
        movementCoroutine = StartCoroutine(VerticalMovementCoroutine());
    }

    private void StopVerticalMovement()
    {
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }
    }

    private IEnumerator VerticalMovementCoroutine()
    {
        float timer = 0f;
        float startY = transform.position.y;

        // The loop ends once death or the exit move clears either flag, leaving the last pose in
        // place.
        while (isAlive && canTakeDamage)
        {
            timer += Time.deltaTime;

            // Example: with moveSpeed 5 the sine advances 1 radian per second, about 6.3 s per
            // full bob, moving y up to ±movementAmplitude around the start height and tilting up
            // to ±rotationAmplitude degrees.
            float offset = Mathf.Sin(timer * moveSpeed * 0.2f); // 0.2f — частота колебаний

            Vector3 newPosition = transform.position;
            newPosition.y = startY + offset * movementAmplitude;
            transform.position = newPosition;

            transform.rotation = Quaternion.Euler(0, 0, offset * rotationAmplitude);

            yield return null;
        }
    }
    #endregion
    #region Cleanup
    protected override void OnDestroy()
    {
        UnsubscribeDependencies();
        base.OnDestroy();
    }
    #endregion
}
