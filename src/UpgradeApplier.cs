/*
 * Applies a chosen upgrade either to the shared RuntimeGameData or to the score of a spawner or of
 * the submarine manager. It also works out how large an upgrade would be, as a percentage for
 * display. Percentage upgrades scale from the asset's original values, so repeated picks add the
 * same amount each time rather than compounding. Both methods need GameManager to be set up first.
 */
using System;
using UnityEngine;

public class UpgradeApplier : MonoBehaviour
{
    private RuntimeGameData gameConfig;
    private GameDataConfig originalConfig;

    [SerializeField] EnemySpawner LeechSpawner;
    [SerializeField] EnemySpawner PuffishSpawner;
    [SerializeField] EnemySpawner TorpedaSpawner;
    [SerializeField] SubmarineManager submarineManager;

    void Start()
    {
        originalConfig = GameManager.Instance.originalConfig;
        gameConfig = GameManager.Instance.config;
    }

    public void ApplyUpgrade(UpgradeConfig upgrade)
    {
        if (gameConfig == null) return;
        // upgrade.value is a percent: with value 10 and an original rayCount of 100, LightDamage
        // adds 20 rays (the int cast drops any fraction) and adds 0.1 to an intensity of 1.
        float multiply = (0.01f * upgrade.value);

        switch (upgrade.type)
        {
            case UpgradeType.LightDamage:
                gameConfig.rayCount += (int)(originalConfig.rayCount * multiply * 2);
                gameConfig.rayIntensity += originalConfig.rayIntensity * multiply;
                break;

            case UpgradeType.LightSpreadAngle:
                gameConfig.raySpreadAngle += originalConfig.raySpreadAngle * multiply;
                // Past these caps a DeleteConfig event names the upgrade: here at 90 degrees of
                // spread, and below at lens size 16.
                if (gameConfig.raySpreadAngle >= 90)
                    EventBus.TriggerDeleteConfig("Spread");
                break;

            case UpgradeType.LensHealth:
                gameConfig.maxLensHealth += originalConfig.maxLensHealth * multiply;
                break;

            case UpgradeType.LensRegeneration:
                gameConfig.lensRegeneration += upgrade.value;
                break;

            case UpgradeType.LensSize:
                gameConfig.lensSize += upgrade.value;
                if (gameConfig.lensSize >= 16)
                    EventBus.TriggerDeleteConfig("Lens size");
                break;

            case UpgradeType.LensRefraction:
                gameConfig.lensRefractionIndex += upgrade.value;
                break;

            case UpgradeType.LeechScore:
                LeechSpawner.AddScore((int)upgrade.value);
                break;

            case UpgradeType.PuffuerScore:
                PuffishSpawner.AddScore((int)upgrade.value);
                break;

            case UpgradeType.SubmarineScore:
                submarineManager.AddScore((int)upgrade.value);
                break;

            case UpgradeType.TorpedaScore:
                TorpedaSpawner.AddScore((int)upgrade.value);
                break;
        }

        // Fires on every call that gets past the null check, including for types the switch does
        // not handle.
        EventBus.TriggerProgressSelected();
    }

    public float GetUpgradeValuePercentage(UpgradeConfig upgrade)
    {
        if (gameConfig == null)
        {
            // Reads GameManager's configs on demand when this is called before Start has run.
            Start();
        }
        float coef = 0f;
        float multiply = (0.01f * upgrade.value);

        switch (upgrade.type)
        {
            case UpgradeType.LightDamage:
                coef = originalConfig.rayCount * multiply * 2 / gameConfig.rayCount +
                       originalConfig.rayIntensity * multiply / gameConfig.rayIntensity;
                break;

            case UpgradeType.LightSpreadAngle:
                coef = originalConfig.raySpreadAngle * multiply / gameConfig.raySpreadAngle;
                break;

            case UpgradeType.LensHealth:
                coef = originalConfig.maxLensHealth * multiply / gameConfig.maxLensHealth;
                break;

            case UpgradeType.LensRegeneration:
                coef = (upgrade.value / (gameConfig.maxLensHealth * originalConfig.damageInterval));
                break;

            case UpgradeType.LensSize:
                coef = upgrade.value / gameConfig.lensSize;
                break;

            default:
                break;
        }
        // coef is the gain relative to the current value. A coef of 0.3 shows as 30 (stepped in
        // fives), 0.087 shows as 8, and 0.0137 shows as 1.3 (one decimal, floored). Types not
        // listed leave coef at 0, which shows as 0.
        if (coef > 0.15f)
            return (int)(Math.Floor(coef * 20)) * 5;
        if (coef <= 0.02f)
        {
            float value = coef * 1000;
            return (float)Math.Floor(value) / 10;
        }
        return (int)(coef * 100);
    }
}
