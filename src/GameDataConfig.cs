/*
 * Holds game tuning as an editor asset: starting time, lens health, damage, refraction,
 * regeneration and size, plus light ray count, spread and intensity. RuntimeGameData copies these
 * into plain fields that upgrades change during play, and ResetToOriginal puts them back from the
 * asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameDataConfig", menuName = "Game/GameDataConfig")]
public class GameDataConfig : ScriptableObject
{
    [Header("Gameplay")]
    public float start_time = 10f;

    [Header("Lens")]
    public float maxLensHealth = 1000f;
    public float lensDamageInterval = 0.5f;
    public float lensRefractionIndex = 1.4f;
    public float lensRegeneration;
    public float lensSize = 1f;

    /// <summary>
    /// An int, so percentage upgrades to it truncate toward zero.
    /// </summary>
    public int rayCount = 100;
    public float raySpreadAngle = 20f;
    public float rayIntensity = 1f;
    /// <summary>
    /// damageInterval and passiveRegenCoef have no runtime copy, so code reads them straight from
    /// the asset, as EnemyDamagedBase and UpgradeApplier do with damageInterval.
    /// </summary>
    public float damageInterval = 0.1f;
    public float passiveRegenCoef = 0.2f;

    public RuntimeGameData CreateRuntimeCopy()
    {
        return new RuntimeGameData(this);
    }
}

public class RuntimeGameData
{
    public float start_time;

    public float maxLensHealth;
    public float lensDamageInterval;
    public float lensRefractionIndex;
    public float lensRegeneration;
    public float lensSize;

    public int rayCount;
    public float raySpreadAngle;
    public float rayIntensity;

    public RuntimeGameData(GameDataConfig config)
    {
        start_time = config.start_time;

        maxLensHealth = config.maxLensHealth;
        lensDamageInterval = config.lensDamageInterval;
        lensRefractionIndex = config.lensRefractionIndex;
        lensRegeneration = config.lensRegeneration;
        lensSize = config.lensSize;

        rayCount = config.rayCount;
        raySpreadAngle = config.raySpreadAngle;
        rayIntensity = config.rayIntensity;
    }

    /// <summary>
    /// Restores the same nine fields that the constructor copies.
    /// </summary>
    public void ResetToOriginal(GameDataConfig originalConfig)
    {
        start_time = originalConfig.start_time;

        maxLensHealth = originalConfig.maxLensHealth;
        lensDamageInterval = originalConfig.lensDamageInterval;
        lensRefractionIndex = originalConfig.lensRefractionIndex;
        lensRegeneration= originalConfig.lensRegeneration;
        lensSize = originalConfig.lensSize;

        rayCount= originalConfig.rayCount;
        raySpreadAngle= originalConfig.raySpreadAngle;
        rayIntensity= originalConfig.rayIntensity;
    }
}
