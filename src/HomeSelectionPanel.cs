/*
 * Runs the home-town vote at game start: each player moves a cursor over the town buttons and
 * confirms one. When every player has confirmed, the town with the most votes wins; ties go to the
 * leader's choice, or otherwise to a random pick. Input is polled for every slot each frame,
 * either from controller menu input or from a 1-based buttonID that mouse hover and click write
 * into the shared player input. Online, only the server announces the winner through an RPC.
 * Offline, StartGame runs directly, animates the buttons, fades the screen and hands off to the
 * title manager.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Network;

public class HomeSelectionPanel : BasePanel
{
    public TitleManager tm;
    public ClassSelectPanel classSelectPanel;
    public ClassSelectPanel networkClassSelectPanel;
    private bool alreadySelected;
    public List<HomeTownButton> hometownButtons = new List<HomeTownButton>();
    public float selectionCooldown = 0.2f;
    /// <summary>
    /// The last time each of the four slots moved its cursor, used to space up and down moves by
    /// selectionCooldown.
    /// </summary>
    private List<float> selectionCooldowns = new List<float>();

    protected override void Awake()
    {
        base.Awake();
        this.allowManualWindowClose = true;
        this.cursorXOffsetVScroll = 0.35f * (float)Screen.width;
        // Seeded with the load time, so a slot's first move needs selectionCooldown seconds to
        // pass.
        for (int i = 0; i < 4; i++)
        {
            this.selectionCooldowns.Add(Time.timeSinceLevelLoad);
        }
    }

    public void ShowWindow()
    {
        base.gameObject.SetActive(true);
        UIManager.Instance.gameObject.SetActive(true);
        UIManager.Instance.HideStatPanels();
        this.alreadySelected = false;
        UIManager.Instance.CurrentPanel = this;
        PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);

        UIManager.Instance.AssignInteractPanel();

        this.InitializeCursors();
        // Every player's cursor starts on the first button.
        foreach (PlayerData pd in PlayerManager.Players)
        {
            this.animatedButtons[0].OnHighlight(pd.playerNumber, false);
            this.UpdateCursors(pd.playerNumber, null, this.animatedButtons[0]);
        }

        if (LobbyManager.s_Singleton != null)
        {
            LobbyManager.s_Singleton.offlineScene = "Disconnected";
        }

        // Online, the scene-loading object found here is told to fade and destroy itself.
        if (GameSync.gameState != GameSync.GameState.OFFLINE)
        {
            LoadNextScene lns = FindObjectOfType<LoadNextScene>();
            if (lns != null)
            {
                lns.StartCoroutine(lns.FadeAndDestroy());
            }
        }
    }

    public override void UpdateInput(int playerNumber, Player player)
    {
        if (this.alreadySelected)
        {
            return;
        }
        MenuInput playerSlotMenuInput = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);
        // buttonID is one higher than the button index, so 0 means no pointer target; a value of 3
        // moves the cursor to button 2.
        if (GameManager.playerInput[playerNumber - 1].buttonID > 0)
        {
            this.UpdateCursor(playerNumber, GameManager.playerInput[playerNumber - 1].buttonID);
        }
        if (playerSlotMenuInput.Cancel || playerSlotMenuInput.Confirm)
        {
            base.UpdateInput(playerNumber, player);
        }
        if (playerSlotMenuInput.Up || playerSlotMenuInput.Down)
        {
            // Up and down are rate-limited per slot: with a 0.2 second cooldown, a held direction
            // moves the cursor at most about five times a second.
            if (Time.timeSinceLevelLoad - this.selectionCooldowns[playerNumber - 1] > this.selectionCooldown)
            {
                base.UpdateInput(playerNumber, player);
                this.selectionCooldowns[playerNumber - 1] = Time.timeSinceLevelLoad;
            }
        }
    }

    public override void OnSelectionMade(int playerNumber, int buttonNumber)
    {
        base.OnSelectionMade(playerNumber, buttonNumber);
        int selectedCount = 0;
        // A slot counts as decided when its selected action is zero or more; a negative value
        // means no choice yet.
        for (int i = 0; i < this.playerSelectedActions.Count; i++)
        {
            if (this.playerSelectedActions[i] >= 0)
            {
                selectedCount++;
            }
        }
        if (selectedCount == PlayerManager.PlayerCount)
        {
            int winningButton = this.chooseWinningOption();
            // Input is blocked and alreadySelected is set before the start, so later input cannot
            // change the result.
            PlayerManager.SetGlobalInputAccess(InputAccess.BlockAll);
            this.alreadySelected = true;
            if (GameSync.instance)
            {
                if (GameSync.IsServer())
                {
                    GameSync.instance.CallRpcStartGame(winningButton);
                }
            }
            else
            {
                this.StartGame(winningButton);
            }
        }
    }

    public override void CloseWindow()
    {
    }

    private int chooseWinningOption()
    {
        // One counter per button, filled from each decided slot's choice.
        List<int> votes = new List<int>();
        for (int i = 0; i < this.animatedButtons.Count; i++)
        {
            votes.Add(0);
        }
        foreach (int a in this.playerSelectedActions)
        {
            if (a >= 0)
            {
                votes[a]++;
            }
        }
        int mostVotes = votes[0];
        for (int i = 1; i < votes.Count; i++)
        {
            mostVotes = Mathf.Max(mostVotes, votes[i]);
        }
        List<int> tiedButtons = new List<int>();
        for (int j = 0; j < votes.Count; j++)
        {
            if (votes[j] == mostVotes)
            {
                tiedButtons.Add(j);
            }
        }
        // Example: choices 0, 2, 2, 0 give votes 2, 0, 2, so buttons 0 and 2 tie. If the leader
        // picked 0, button 0 wins; if the leader's choice is not among the tied buttons, the
        // random pick stands.
        int pick = UnityEngine.Random.Range(0, tiedButtons.Count);
        for (int k = 0; k < tiedButtons.Count; k++)
        {
            int playerNumber = PlayerManager.GetLeader().playerNumber;
            if (this.playerSelectedActions[playerNumber - 1] == tiedButtons[k])
            {
                pick = k;
                break;
            }
        }
        return tiedButtons[pick];
    }

    public void StartGame(int winningButton)
    {
        HomeTown homeTown = this.animatedButtons[winningButton].gameObject.GetComponent<HomeTownButton>().homeTown;

        // The winning town is stored in the party data, and its event flag is set to 1.
        PlayerManager.Instance.partyData.homeTown = homeTown;
        EventFlagManager.Instance.eventFlagDict[homeTown.ToString()] = 1;
        for (int i = 0; i < this.animatedButtons.Count; i++)
        {
            this.animatedButtons[i].GetComponent<Animator>().SetTrigger((i != winningButton) ? "notSelected" : "selected");
        }
        base.StopCoroutine("DelayedStart");
        base.StartCoroutine(this.DelayedStart());
    }

    private IEnumerator DelayedStart()
    {
        // The button animations get 0.2 seconds, then a 0.6 second fade runs before the title
        // manager starts the game and the panel is destroyed.
        yield return new WaitForSeconds(0.2f);
        UIManager.FadeOut();
        yield return new WaitForSeconds(0.6f);
        this.tm.StartGame();
        UIManager.FadeIn();
        Destroy(base.gameObject, 0.1f);
        GameManager.Instance.hasGameStarted = true;
        GameManager.Instance.AddStartGameEventFlags();
    }

    private void Update()
    {
        for (int i = 0; i < GameManager.playerInput.Length; i++)
        {
            // Slot numbers are 1-based here, and no Player object is passed.
            this.UpdateInput(i + 1, null);
        }
    }

    public void OnHomeButtonClick(int buttonNumber)
    {
        // Locked towns ignore clicks; otherwise the click acts for the mouse player's slot.
        if (!hometownButtons[buttonNumber].unlocked)
            return;
        int mouseSlot = PlayerManager.MousePlayerSlot;
        if (mouseSlot >= 0)
        {
            // Online, the click is written as a 1-based buttonID plus a forced confirm, then sent
            // to the other peers before the local selection is made.
            if (GameSync.instance)
            {
                GameManager.playerInput[mouseSlot].buttonID = buttonNumber + 1;
                GameManager.ForceMenuConfirmForPlayerSlot(mouseSlot);
                GameSync.instance.localPlayerSync.PropagateLocalInput();
                GameManager.mustFlushInput[mouseSlot] = true;
            }
            this.UpdateSelection(mouseSlot + 1, buttonNumber);
        }
    }

    private void UpdateSelection(int playerNumber, int buttonNumber)
    {
        // A slot that has already chosen cannot change; otherwise the current highlight is
        // cancelled before the new button is pressed.
        if (this.playerSelectedActions[playerNumber - 1] >= 0)
        {
            return;
        }
        AnimatedButton animatedButton = this.animatedButtons[this.playerButtonIndex[playerNumber - 1]];
        if (animatedButton.OnCancel(playerNumber))
        {
            this.OnSelectionCleared(playerNumber);
        }
        AnimatedButton animatedButton2 = this.animatedButtons[buttonNumber];
        if (animatedButton2.OnPress(playerNumber, animatedButton2.allowMultipleSelection))
        {
            this.OnSelectionMade(playerNumber, buttonNumber);
        }
    }

    public void OnHomeButtonHover(int buttonNumber)
    {
        if (!hometownButtons[buttonNumber].unlocked)
            return;
        int mouseSlot = PlayerManager.MousePlayerSlot;
        if (mouseSlot >= 0)
        {
            // Online, hover is shared the same way so peers see the cursor move; offline, only the
            // local cursor updates.
            if (GameSync.instance && GameSync.instance.localPlayerSync)
            {
                GameManager.playerInput[mouseSlot].buttonID = buttonNumber + 1;
                GameSync.instance.localPlayerSync.PropagateLocalInput();
                GameManager.mustFlushInput[mouseSlot] = true;
            }
            this.UpdateCursor(mouseSlot + 1, buttonNumber + 1);
        }
    }

    private void UpdateCursor(int playerNumber, int buttonNumber)
    {
        if (this.playerSelectedActions[playerNumber - 1] >= 0)
        {
            return;
        }
        // buttonNumber is 1-based, so one is subtracted for both the button list and the stored
        // index.
        this.animatedButtons[buttonNumber - 1].OnHighlight(playerNumber, false);
        this.playerButtonIndex[playerNumber - 1] = buttonNumber - 1;
        this.UpdateCursors(playerNumber, null, this.animatedButtons[buttonNumber - 1]);
    }
}
