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
    private List<float> selectionCooldowns = new List<float>();

    protected override void Awake()
    {
        base.Awake();
        this.allowManualWindowClose = true;
        this.cursorXOffsetVScroll = 0.35f * (float)Screen.width;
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
        foreach (PlayerData pd in PlayerManager.Players)
        {
            this.animatedButtons[0].OnHighlight(pd.playerNumber, false);
            this.UpdateCursors(pd.playerNumber, null, this.animatedButtons[0]);
        }

        if (LobbyManager.s_Singleton != null)
        {
            LobbyManager.s_Singleton.offlineScene = "Disconnected";
        }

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
        int num = 0;
        for (int i = 0; i < this.playerSelectedActions.Count; i++)
        {
            if (this.playerSelectedActions[i] >= 0)
            {
                num++;
            }
        }
        if (num == PlayerManager.PlayerCount)
        {
            int buttonNumber2 = this.chooseWinningOption();
            PlayerManager.SetGlobalInputAccess(InputAccess.BlockAll);
            this.alreadySelected = true;
            if (GameSync.instance)
            {
                if (GameSync.IsServer())
                {
                    GameSync.instance.CallRpcStartGame(buttonNumber2);
                }
            }
            else
            {
                this.StartGame(buttonNumber2);
            }
        }
    }

    public override void CloseWindow()
    {
    }

    private int chooseWinningOption()
    {
        List<int> list = new List<int>();
        for (int i = 0; i < this.animatedButtons.Count; i++)
        {
            list.Add(0);
        }
        foreach (int a in this.playerSelectedActions)
        {
            if (a >= 0)
            {
                list[a]++;
            }
        }
        int num = list[0];
        for (int i2 = 1; i2 < list.Count; i2++)
        {
            num = Mathf.Max(num, list[i2]);
        }
        List<int> list2 = new List<int>();
        for (int j = 0; j < list.Count; j++)
        {
            if (list[j] == num)
            {
                list2.Add(j);
            }
        }
        int num2 = UnityEngine.Random.Range(0, list2.Count);
        for (int k = 0; k < list2.Count; k++)
        {
            int playerNumber = PlayerManager.GetLeader().playerNumber;
            if (this.playerSelectedActions[playerNumber - 1] == list2[k])
            {
                num2 = k;
                break;
            }
        }
        return list2[num2];
    }

    public void StartGame(int winningButton)
    {
        HomeTown homeTown = this.animatedButtons[winningButton].gameObject.GetComponent<HomeTownButton>().homeTown;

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
            this.UpdateInput(i + 1, null);
        }
    }

    public void OnHomeButtonClick(int buttonNumber)
    {
        if (!hometownButtons[buttonNumber].unlocked)
            return;
        int num = PlayerManager.MousePlayerSlot;
        if (num >= 0)
        {
            if (GameSync.instance)
            {
                GameManager.playerInput[num].buttonID = buttonNumber + 1;
                GameManager.ForceMenuConfirmForPlayerSlot(num);
                GameSync.instance.localPlayerSync.PropagateLocalInput();
                GameManager.mustFlushInput[num] = true;
            }
            this.UpdateSelection(num + 1, buttonNumber);
        }
    }

    private void UpdateSelection(int playerNumber, int buttonNumber)
    {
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
        int num = PlayerManager.MousePlayerSlot;
        if (num >= 0)
        {
            if (GameSync.instance && GameSync.instance.localPlayerSync)
            {
                GameManager.playerInput[num].buttonID = buttonNumber + 1;
                GameSync.instance.localPlayerSync.PropagateLocalInput();
                GameManager.mustFlushInput[num] = true;
            }
            this.UpdateCursor(num + 1, buttonNumber + 1);
        }
    }

    private void UpdateCursor(int playerNumber, int buttonNumber)
    {
        if (this.playerSelectedActions[playerNumber - 1] >= 0)
        {
            return;
        }
        this.animatedButtons[buttonNumber - 1].OnHighlight(playerNumber, false);
        this.playerButtonIndex[playerNumber - 1] = buttonNumber - 1;
        this.UpdateCursors(playerNumber, null, this.animatedButtons[buttonNumber - 1]);
    }
}
