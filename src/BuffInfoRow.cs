/*
 * Renders one buff line: an icon, the duration text, a signed amount and a stat name. There are
 * separate overloads for base stats and derived stats, and the derived overload can also show a
 * per-second health line.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class BuffInfoRow : MonoBehaviour
{
    public Image buffIcon;
    public Text durationText;
    public Text statAmount;
    public Text statName;

    private void Start()
    {
    }

    /// <summary>
    /// Positive values get a "+", zero gets no sign, and negatives show their own minus sign from
    /// number formatting. Percentage mode adds "%", so 5 in Percentage mode shows "+5%".
    /// </summary>
    public void SetBuff(Sprite icon, StatValuePair buffData, string duration)
    {
        buffIcon.sprite = icon;
        durationText.text = duration;
        statAmount.text = string.Empty +
            (buffData.value > 0 ? "+" : string.Empty) +
            buffData.value +
            (buffData.mode == StatMode.Percentage ? "%" : string.Empty);
        statName.text = BaseStatData.GetStatName(buffData.stat);
    }

    /// <summary>
    /// When isHealth is true, the amount never gets a "%" and the name is the localized health
    /// label with "/sec" added.
    /// </summary>
    public void SetBuff(Sprite icon, DerivedStatValuePair buffData, string duration, bool isHealth = false)
    {
        buffIcon.sprite = icon;
        durationText.text = duration;

        if(isHealth)
        {
            statAmount.text = string.Empty +
                (buffData.value > 0f ? "+" : string.Empty) +
                buffData.value;
            statName.text = ScriptLocalization.Get("PlayerInfo/Health") + "/sec";
        }
        else
        {
            statAmount.text = string.Empty +
                (buffData.value > 0f ? "+" : string.Empty) +
                buffData.value +
                (buffData.mode == StatMode.Percentage ? "%" : string.Empty);
            statName.text = BaseStatData.GetDerivedStatName(buffData.stat);
        }
    }
}
