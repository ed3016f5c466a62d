/*
 * Fills a fixed pool of buff rows from a player's long-term buffs first and then from the active
 * effects on their movement manager, and hides any rows left over. ShowWindow and
 * setStatChangesForBuff share slotCounter as the index of the next free row, so rows fill in order
 * and filling stops once the pool is full. A buff with a non-zero healthAmount takes one health
 * row. Any other buff takes one row for each non-zero stat change and each non-zero derived stat
 * change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuffInfoDisplay : MonoBehaviour
{
    private GridLayoutGroup grid;
    /// <summary>
    /// Pool of display rows. Its length caps how many buff lines can be shown.
    /// </summary>
    public BuffInfoRow[] buffInfos;

    /// <summary>
    /// Index of the next unused row. It is reset on each ShowWindow and advanced by both fill
    /// paths.
    /// </summary>
    private int slotCounter = 0;

    private void Start()
    {
        grid = GetComponent<GridLayoutGroup>();
    }

    public void ShowWindow(PlayerData pData)
    {
        slotCounter = 0;

        // One reusable value object for health rows, set to Number mode so SetBuff adds no percent
        // sign. SetBuff reads it straight away, so changing its value for the next buff does not
        // alter rows already drawn.
        DerivedStatValuePair data = new DerivedStatValuePair();
        data.mode = StatMode.Number;
        data.value = 0f;


        foreach(LongTermBuffEffect buff in pData.longTermBuffs)
        {
            // Durations are stored in half days. For example, 3 half days becomes "[1.5 days]".
            string durationText = "[" + ((float)buff.RemainingHalfDays * 0.5f).ToString() + " days]";

            if (slotCounter >= buffInfos.Length)
                break;

            // A health buff shows only its health line, and any stat changes it carries are not
            // listed.
            if (buff.healthAmount != 0)
            {
                data.value = buff.healthAmount;
                buffInfos[slotCounter].SetBuff(buff.icon, data, durationText, true);
                slotCounter++;
            }
            else
            {
                setStatChangesForBuff(buff, durationText);
            }
        }

        // Active effects have no duration text, so their rows get an empty string.
        List<ActiveEffect> effects = pData.controls.GetComponent<BaseMovementManager>().activeEffects;

        if(effects != null)
        {
            foreach(ActiveEffect ae in effects)
            {
                if (slotCounter >= buffInfos.Length)
                    break;

                BuffEffect buff = ae as BuffEffect;

                if(buff.healthAmount != 0)
                {
                    data.value = buff.healthAmount;
                    buffInfos[slotCounter].SetBuff(buff.icon, data, string.Empty, true);
                    slotCounter++;
                }
                else
                {
                    setStatChangesForBuff(buff, string.Empty);
                }
            }
        }

        // Rows filled in this pass are switched on, and the while loop below hides the rest. This
        // also leaves slotCounter equal to the pool length.
        for (int i = 0; i < slotCounter; i++)
        {
            buffInfos[i].gameObject.SetActive(true);
        }

        while(slotCounter < buffInfos.Length)
        {
            buffInfos[slotCounter].gameObject.SetActive(false);
            slotCounter++;
        }
    }

    /// <summary>
    /// Adds rows for a buff's plain stat changes and then its derived stat changes, skipping zero
    /// values. Each stops when the pool runs out, so later changes are dropped.
    /// </summary>
    private void setStatChangesForBuff(BuffEffect buff, string durationText)
    {
        for (int i = 0; i < buff.statChanges.Count; i++)
        {
            if (slotCounter >= buffInfos.Length)
                break;

            if (buff.statChanges[i].value == 0)
                continue;

            buffInfos[slotCounter].SetBuff(buff.icon, buff.statChanges[i], durationText);
            slotCounter++;
        }

        for (int i = 0; i < buff.derivedStatChanges.Count; i++)
        {
            if (slotCounter >= buffInfos.Length)
                break;

            if (buff.derivedStatChanges[i].value == 0f)
                continue;

            buffInfos[slotCounter].SetBuff(buff.icon, buff.derivedStatChanges[i], durationText, false);
            slotCounter++;
        }
    }
}
