using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// After each boss, offers up to three different upgrades whose stage the game's iteration has reached;
/// a click hides the panel and applies the chosen one through UpgradeApplier, which resumes play.
/// </summary>
public class UpgradeOfferUI : MonoBehaviour
{
    [SerializeField] private GameObject upgradePanel;
    [SerializeField] private Button[] upgradeButtons;
    [SerializeField] private UpgradeApplier upgradeApplier;
    [SerializeField] private List<UpgradeWeightPair> upgrades = new List<UpgradeWeightPair>();

    private UpgradeConfig[] offered;

    private void Start()
    {
        offered = new UpgradeConfig[upgradeButtons.Length];
        for (int i = 0; i < upgradeButtons.Length; i++)
        {
            int index = i;
            upgradeButtons[i].onClick.AddListener(() => ChooseUpgrade(index));
        }
        upgradePanel.SetActive(false);
        SubscribeDependencies();
    }

    private void SubscribeDependencies()
    {
        // Subscribed after GameManager, so the iteration has already risen when the offer is drawn.
        EventBus.OnBossEnd += ShowOffer;
        EventBus.OnDeleteConfig += DeleteUpgrade;
    }

    private void UnsubscribeDependencies()
    {
        EventBus.OnBossEnd -= ShowOffer;
        EventBus.OnDeleteConfig -= DeleteUpgrade;
    }

    private void ShowOffer()
    {
        float iteration = GameManager.Instance.GetIteration();
        List<UpgradeConfig> pool = new List<UpgradeConfig>();
        foreach (UpgradeWeightPair pair in upgrades)
        {
            if (pair.stage <= iteration && !pool.Contains(pair.upgrade))
                pool.Add(pair.upgrade);
        }

        upgradePanel.SetActive(true);
        for (int i = 0; i < upgradeButtons.Length; i++)
        {
            offered[i] = null;
            if (pool.Count > 0)
            {
                offered[i] = pool[Random.Range(0, pool.Count)];
                pool.Remove(offered[i]);
                upgradeButtons[i].GetComponentInChildren<TMP_Text>().text =
                    $"{offered[i].upgradeName}\n{offered[i].description}\n+{upgradeApplier.GetUpgradeValuePercentage(offered[i])}%";
            }
            upgradeButtons[i].gameObject.SetActive(offered[i] != null);
        }
    }

    private void ChooseUpgrade(int index)
    {
        upgradePanel.SetActive(false);
        upgradeApplier.ApplyUpgrade(offered[index]);
    }

    private void DeleteUpgrade(string upgradeName)
    {
        upgrades.RemoveAll(pair => pair.upgrade.upgradeName == upgradeName);
    }

    private void OnDestroy()
    {
        UnsubscribeDependencies();
    }
}
