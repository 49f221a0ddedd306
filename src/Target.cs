/*
 * Damageable enemy whose fill bar shows its health fraction and whose health can regenerate every
 * frame once regeneration starts. Its Update override is empty, so the base per-frame update never
 * runs for it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Collider2D))]
public class Target : EnemyDamagedBase
{
    [SerializeField] private Image progressBar;
    private float regenRate = 60f;
    private bool isRegenerating;
    private Coroutine regenCoroutine;

    protected override void Update()
    {}

    public override void StartRegeneration()
    {
        if (regenCoroutine != null)
        {
            StopCoroutine(regenCoroutine);
        }
        
        isRegenerating = true;
        // Refreshing first shows the current health before the first regenerated frame.
        OnDamageAction();
        regenCoroutine = StartCoroutine(RegenerateOverTime());
    }

    protected override void OnDamageAction()
    {
        // Example: 30 of 120 health fills a quarter of the bar.
        progressBar.fillAmount = currentHealth / maxHealth;
    }

    private IEnumerator RegenerateOverTime()
    {
        while (isRegenerating)
        {
            // Example: at 60 per second and 60 fps each frame adds 1; the clamp holds health at
            // maxHealth while the loop keeps running until StopRegeneration.
            float increment = regenRate * Time.deltaTime;
            currentHealth = Mathf.Clamp(currentHealth + increment, 0, maxHealth);
            
            OnDamageAction();
            yield return null;
        }
        
        OnDamageAction();
        regenCoroutine = null;
    }

    public void StopRegeneration()
    {
        isRegenerating = false;
        if (regenCoroutine != null)
        {
            StopCoroutine(regenCoroutine);
            regenCoroutine = null;
        }
    }
}
