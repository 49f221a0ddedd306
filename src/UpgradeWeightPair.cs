/// <summary>
/// Pairs an upgrade config with a stage number, marked serializable so Unity can store it.
/// </summary>
[System.Serializable]
public class UpgradeWeightPair
{
    public UpgradeConfig upgrade;
    public int stage;
}
