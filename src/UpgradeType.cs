/// <summary>
/// Lists ten upgrade kinds: light upgrades, lens upgrades, and four named score upgrades.
/// </summary>
public enum UpgradeType
{
    LightDamage,
    LightSpreadAngle,
    LensHealth,
    LensRefraction,
    PuffuerScore,
    LeechScore,
    TorpedaScore,
    SubmarineScore,
    LensRegeneration,
    LensSize
}
