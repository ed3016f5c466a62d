/*
 * Shows a player's six base stats on the camp screen and can show a single stat's change as its
 * old value followed by the signed amount. It can also refresh an optional detailed stats panel.
 * The stats list is read by fixed index in the order Endurance, Spirit, Strength, Intellect,
 * Faith, Charisma, so it needs at least six entries in that order. statChangeAnims uses the same
 * indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class CampStat
{
    public Stat stat;
    public Text text;
}

public class CampStatPanel : BasePanel
{
    public List<CampStat> stats;
    public Image playerNumber;
    public Text playerName;
    public List<GameObject> statChangeAnims;
    public DetailedStatsPanel dsp;

    /// <summary>
    /// Overridden with an empty body, so the base class Awake does not run for this panel.
    /// </summary>
    protected override void Awake()
    {
    }

    public override void ShowWindow(PlayerData pData)
    {
        playerNumber.color = pData.color;
        playerName.text = pData.playerName;
        ResetStatText(pData);
        gameObject.SetActive(true);

        //sortingOrder needs to be changed to refresh text
        GetComponent<Canvas>().sortingOrder = 3;
        GetComponent<Canvas>().sortingOrder = 2;

        
        if (dsp)
        {
            dsp.ShowWindow(pData);
        }
    }

    /// <summary>
    /// The change has already been applied to pData, so the old value is rebuilt as the current
    /// value minus the amount. For example, strength 7 after +2 shows "5+2", and intellect 4 after
    /// -3 shows "7- 3". A zero amount takes the minus branch and shows "- 0".
    /// </summary>
    public virtual void ShowStatChange(PlayerData pData, StatNames stat, int amount)
    {
        gameObject.SetActive(true);

        string plusOrMinus = Mathf.Abs(amount).ToString();
        if (amount > 0)
        {
            plusOrMinus = "+" + plusOrMinus;
        }
        else
        {
            plusOrMinus = "- " + plusOrMinus;
        }

        int statIndex = 0;
        int statValue = 0;
        switch (stat)
        {
            case StatNames.Endurance:
                statIndex = 0;
                statValue = pData.stats.endurance - amount;
                break;
            case StatNames.Spirit:
                statIndex = 1;
                statValue = pData.stats.spirit - amount;
                break;
            case StatNames.Strength:
                statIndex = 2;
                statValue = pData.stats.strength - amount;
                break;
            case StatNames.Intellect:
                statIndex = 3;
                statValue = pData.stats.intellect - amount;
                break;
            case StatNames.Faith:
                statIndex = 4;
                statValue = pData.stats.faith - amount;
                break;
            case StatNames.Charisma:
                statIndex = 5;
                statValue = pData.stats.charisma - amount;
                break;
            default:
                // Stats not handled above leave the panel unchanged.
                return;
        }
        stats[statIndex].text.text = statValue.ToString() + plusOrMinus;

        // A change animation is played only if one exists at this stat's index.
        if (statIndex < statChangeAnims.Count)
        {
            statChangeAnims[statIndex].SetActive(true);
        }

        if(dsp)
        {
            dsp.ShowWindow(pData);
        }
    }

    public void CloseWindow(PlayerData pData)
    {
        Debug.Log("window closed");
        gameObject.SetActive(false);
        ResetStatText(pData);
    }

    /// <summary>
    /// Writes the current value of all six stats and turns off every change animation. The stat
    /// texts are written inside the loop, so with no animations in the list they are not refreshed.
    /// </summary>
    public void ResetStatText(PlayerData pData)
    {
        for (int i = 0; i < statChangeAnims.Count; i++)
        {
            stats[0].text.text = pData.stats.endurance.ToString();
            stats[1].text.text = pData.stats.spirit.ToString();
            stats[2].text.text = pData.stats.strength.ToString();
            stats[3].text.text = pData.stats.intellect.ToString();
            stats[4].text.text = pData.stats.faith.ToString();
            stats[5].text.text = pData.stats.charisma.ToString();

            statChangeAnims[i].SetActive(false);
        }
    }
}
