/*
 * Overlay shown when a new day begins. It titles the screen by how many days remain and plays its
 * show animation. It then waits until every player has confirmed before fading out and clearing
 * itself as the UI manager's overlay panel. playerButtonIndex, from the base panel, holds one
 * confirm flag per player slot and is reset each time the window opens.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

public class DayChangePanel : BasePanel
{
    [SerializeField]
    private Text titleText;

    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public override void ShowWindow()
    {
        gameObject.SetActive(true);
        // Clears each slot's confirm flag so earlier presses do not count for this day.
        for (int i = 0; i < playerButtonIndex.Length; i++)
        {
            playerButtonIndex[i] = 0;
        }

        if(CalendarLogic.GetCurrentDateIndex() <= 1)
        {
            titleText.text = ScriptLocalization.Get("WorldMap/FirstMoon");
        }
        else if(CalendarLogic.GetCurrentDateIndex() == 5)
        {
            titleText.text = ScriptLocalization.Get("WorldMap/FinalDay");
        }
        else
        {
            // Days left counts toward date index 5. For example, index 3 gives 2 and the plural
            // text "2" replaces "%days", while index 4 gives 1 and uses the singular text.
            int doomSadDay = 5 - CalendarLogic.GetCurrentDateIndex();

            if (doomSadDay > 1)
            {
                titleText.text = ScriptLocalization.Get("WorldMap/DaysRemaining");
            }
            else
            {
                titleText.text = ScriptLocalization.Get("WorldMap/DayRemaining");
            }

            titleText.text = titleText.text.Replace("%days", doomSadDay.ToString());
        }

        animator.SetTrigger("Show");
        // The animator also receives the date index, so it can pick the visual for the current
        // day.
        animator.SetInteger("Day", CalendarLogic.GetCurrentDateIndex());
    }

    /// <summary>
    /// Records a confirm for this player's slot, then fades out only once every player in
    /// PlayerManager.Players has a flag of at least 1. Until then it returns early.
    /// </summary>
    public override void UpdateInput(int playerNumber, Rewired.Player player)
    {
        MenuInput menuInput = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);

        if(menuInput.Confirm)
        {
            playerButtonIndex[playerNumber - 1] = 1;
            // Online, the other games count this confirm too.
            if (UnityEngine.Networking.NetworkClient.active && playerNumber - 1 == GameSync.instance.localPlayerSlot)
            {
                // Only the local player's own confirm is sent out, so each slot is set once across
                // the networked games.
                GameSync.instance.localPlayerSync.PropagateLocalInput();
            }
        }

        foreach(PlayerData pd in PlayerManager.Players)
        {
            if (playerButtonIndex[pd.playerNumber - 1] < 1)
                return;
        }

        FadeOut();
    }

    public void FadeOut()
    {
        animator.SetTrigger("FadeOut");
    }

    /// <summary>
    /// Clears the overlay that UICalendarManager sets when it shows this panel. That panel's
    /// coroutine waits for this object to go inactive before it shows the calendar.
    /// </summary>
    public void OnFadeOutComplete()
    {
        gameObject.SetActive(false);
        UIManager.Instance.OverlayPanel = null;
    }
}
