/*
 * Shows the credits with role titles localized, and closes them on a confirm press.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CreditsPanel : BasePanel
{
    [SerializeField]
    private Text[] textToLocalize;
    private bool blockInput = true;
    private float blockInputTimer = .5f;

    void OnEnable()
    {
        // Input is blocked for blockInputTimer (half a second) after each enable, so a press that
        // opened the credits does not close them at once.
        blockAllInput = true;
        for (int i = 0; i < textToLocalize.Length; i++)
        {
            // Longer titles are replaced before the shorter words they contain, such as Assistant
            // Combat Designer before Designer and A.I. Programmer before Programmer, so each whole
            // title is translated as one key.
            string replacevar = textToLocalize[i].text;
            replacevar = replacevar.Replace("Creative Director", I2.Loc.ScriptLocalization.Get("Credits/CreativeDirector"));
            replacevar = replacevar.Replace("Art Director", I2.Loc.ScriptLocalization.Get("Credits/ArtDirector"));
            replacevar = replacevar.Replace("Audio Designer", I2.Loc.ScriptLocalization.Get("Credits/AudioDesigner"));
            replacevar = replacevar.Replace("Artist", I2.Loc.ScriptLocalization.Get("Credits/Artist"));
            replacevar = replacevar.Replace("Systems Programmer", I2.Loc.ScriptLocalization.Get("Credits/SystemsProgrammer"));
            replacevar = replacevar.Replace("A.I. Programmer", I2.Loc.ScriptLocalization.Get("Credits/AIProgrammer"));
            replacevar = replacevar.Replace("Programmer", I2.Loc.ScriptLocalization.Get("Credits/Programmer"));
            replacevar = replacevar.Replace("Additional Writing", I2.Loc.ScriptLocalization.Get("Credits/AddWriting"));
            replacevar = replacevar.Replace("Promotional Video Editing", I2.Loc.ScriptLocalization.Get("Credits/PromoVid"));
            replacevar = replacevar.Replace("Assistant Promotional Videos", I2.Loc.ScriptLocalization.Get("Credits/AddPromoVid"));
            replacevar = replacevar.Replace("Assistant Combat Designer", I2.Loc.ScriptLocalization.Get("Credits/AddComDesigner"));
            replacevar = replacevar.Replace("Assistant Narrative Designer", I2.Loc.ScriptLocalization.Get("Credits/AddNarDesigner"));
            replacevar = replacevar.Replace("Designer", I2.Loc.ScriptLocalization.Get("Credits/Designer"));
            textToLocalize[i].text = replacevar;
        }
        Invoke("AllowInput", blockInputTimer);

    }

    void AllowInput()
    {
        blockAllInput = false;
    }

    /// <summary>
    /// playerNumber is treated as one-based: player 1 reads slot 0.
    /// </summary>
    public override void UpdateInput(int playerNumber, Rewired.Player player)
    {
        if (blockAllInput)
            return;
        if (player == null)
            return;

        MenuInput input = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);

        // Mouse auto confirm
        if (player.controllers.hasMouse && player.GetButtonDown("Mouse Left Click"))
            GameManager.ForceMenuConfirmForPlayerSlot(playerNumber - 1);

        input = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);

        if (input.Confirm) {
            // Restarting keeps a single pending close even if confirm arrives again.
            StopCoroutine("DelayedClose");
            StartCoroutine("DelayedClose");
        }
    }

    /// <summary>
    /// Closing waits two frame ends before the credits close and the credits event is reported
    /// finished.
    /// </summary>
    private IEnumerator DelayedClose() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        UIManager.CloseGameCredits();
        EventManager.OnNormalEventFinished(EventDataType.Credits);
    }

    /// <summary>
    /// The system player's confirm closes the credits at once, without the delay used in
    /// UpdateInput; Update polls this every frame.
    /// </summary>
    public override void UpdateSystemInput()
    {
        if (blockAllInput)
            return;
        Rewired.Player player = Rewired.ReInput.players.SystemPlayer;

        if (player.GetButtonDown("Confirm"))
        {
            Debug.Log("Confirm pressed");
            UIManager.CloseGameCredits();
            EventManager.OnNormalEventFinished(EventDataType.Credits);
        }
    }

    void Update()
    {
        UpdateSystemInput();
    }
}
