/*
 * Fills a stats panel with each attribute and the bonus derived from it, one
 * DetailedStatController per row, and passes the player on to an optional buff display.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailedStatController : MonoBehaviour
{
    public Text amountText;
    public Text derivedAmountText;

    public void UpdateText(string amount, string derivedAmount, bool showPlus = true)
    {
        amountText.text = amount;
        if (derivedAmountText != null)
        {
            if (showPlus)
            {
                derivedAmountText.text = "+" + derivedAmount;
            }
            else
            {
                derivedAmountText.text = derivedAmount;
            }
        }
    }
}

public class DetailedStatsPanel : BasePanel
{
    public DetailedStatController[] dscs;

    public BuffInfoDisplay buffDisplay;

    /// <summary>
    /// Left empty without calling base, so BasePanel's Awake does not run for this panel.
    /// </summary>
    protected override void Awake()
    {

    }

    public override void ShowWindow(PlayerData pData)
    {
        gameObject.SetActive(true);

        // Derived values are shown relative to fixed bases: a MaxHealth of 100 appears as +30. The
        // spirit row's recover rate is rounded to one decimal, so 1.26 shows as +1.3.
        dscs[0].UpdateText(pData.stats.endurance.ToString(), (pData.stats.MaxHealth - 70).ToString());
        dscs[1].UpdateText(pData.stats.spirit.ToString(), (Mathf.Round(pData.stats.baseEnergyRecoverRate * 10) / 10).ToString());
        dscs[2].UpdateText(pData.stats.strength.ToString(), pData.stats.basePhysAttack.ToString());
        dscs[3].UpdateText(pData.stats.intellect.ToString(), pData.stats.baseMagAttack.ToString());
        dscs[4].UpdateText(pData.stats.faith.ToString(), (pData.stats.maxEnergy - 90).ToString());
        dscs[5].UpdateText(pData.stats.charisma.ToString(), string.Empty);

        if (dscs[6] != null)
        {
            // Slot 6 may be left empty; when it is set, it shows the opal count in both labels
            // without a plus sign.
            dscs[6].UpdateText(pData.stats.opals.ToString() + " <b>Ф</b>", pData.stats.opals.ToString() + " <b>Ф</b>", false);
        }

        if (buffDisplay != null)
        {
            buffDisplay.ShowWindow(pData);
        }
    }
}
