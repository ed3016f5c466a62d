/*
 * Runs a menu panel of AnimatedButtons for up to four player slots. Each slot's current button
 * lives in playerButtonIndex, and its confirmed choice lives in playerSelectedActions, where -1
 * means none. UpdateInput handles one player's input: confirm presses the current button, cancel
 * undoes that player's confirmation or closes the window, and directions move along the button
 * links and the cursor follows. UpdateSystemInput handles shared system input with its own index,
 * systemPlayerIndex. Input that changed something is sent on to the network for the local slot and
 * flagged in GameManager.mustFlushInput.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class BasePanel : MonoBehaviour {

    public List<AnimatedButton> animatedButtons = new List<AnimatedButton>();
    public List<Image> playerCursors = new List<Image>();
    public GameObject panelObject; //The object where we can enable or disable the entire panel
    public bool enableMultiSelect = false;

    public int dominantPlayer = 0;

    /// <summary>
    /// Current button index for each of the four slots, indexed by player number minus 1; a
    /// negative value makes UpdateInput ignore that slot.
    /// </summary>
    public int[] playerButtonIndex = new int[4];

    public const float ScrollSpeed = 40;
    public bool scrollVertically = true;
    protected bool blockAllInput = false;
    protected bool suppressInputPropagation = false;
    protected float cursorXOffsetVScroll = 0;
    protected float cursorXOffsetHScroll;
    /// <summary>
    /// Chosen button index per slot, or -1 when the slot has confirmed nothing.
    /// </summary>
    protected List<int> playerSelectedActions = new List<int>() {-1,-1,-1,-1};

    /// <summary>
    /// Index in animatedButtons of the button the system input is on.
    /// </summary>
    protected int systemPlayerIndex = 0;

	public bool allowManualWindowClose = true;

    public float xOffset = 30;

    public static float SmoothScroll(float value, float targetValue, ref float velocity)
    {
        // The caller must keep velocity between frames for SmoothDamp to ease; 0.05 is the
        // smoothing time in seconds.
        return Mathf.SmoothDamp(value, targetValue, ref velocity, 0.05f);
    }

    protected virtual void Awake()
    {
        // The local position is read before reparenting and written back after it, so the panel
        // keeps its authored offset under the UIManager object.
        var pos = transform.localPosition;
        if (UIManager.Instance)
        {
            transform.SetParent(UIManager.Instance.gameObject.transform, false);
        }
        var rt = GetComponent<RectTransform>();
        rt.anchoredPosition = rt.localPosition = pos;
        transform.localScale = Vector3.one;

        cursorXOffsetVScroll = 0;
        // The horizontal cursor gap scales with screen width; at 1920 pixels it is about 125.
        cursorXOffsetHScroll = 0.0651f * Screen.width;

    }

    protected virtual void Update()
    {

    }

    public virtual void ShowWindow()
    {
    }

    public virtual void ShowWindow(PlayerData pData)
    {
        Debug.Log("Attempting to show " + name);
        playerSelectedActions = new List<int>() {-1, -1, -1, -1};
        foreach (AnimatedButton ab in animatedButtons)
        {
            ab.OnReset();
        }
        // Needs at least one button. Only the given player starts highlighted, yet every slot's
        // index is reset to 0.
        animatedButtons[0].OnHighlight(pData.playerNumber);
        for (int i = 0; i < playerButtonIndex.Length; ++i)
        {
            playerButtonIndex[i] = 0;
        }
    }

    public virtual void CloseWindow()
    {
        gameObject.SetActive(false);
    }

    protected virtual void InitializeCursors()
    {
        Debug.LogWarning("InitializeCursors found " + PlayerManager.PlayerCount + " players");
        for (int i = 0; i < playerCursors.Count; ++i)
        {
            PlayerData pData = PlayerManager.GetPlayerInSlot(i);
            Debug.LogWarning("InitializeCursors " + i + ": " + (pData == null ? "null" : "" + pData));
            if (pData != null)
            {
                playerCursors[i].gameObject.SetActive(true);
                playerCursors[i].color = pData.color;
            }
            else
            {
                playerCursors[i].gameObject.SetActive(false);
            }
        }
    }

    protected void UpdateCursors(int playerNumber, Player unused, AnimatedButton ab)
    {
        // Player numbers beyond the length of the cursor list are ignored.
        bool hasCursor = playerCursors.Count >= playerNumber;

        if (!hasCursor)
            return;

        if (scrollVertically)
        {
            // In a vertical list the cursor keeps its x and moves to the button's height.
            playerCursors[playerNumber-1].rectTransform.position = new Vector2(playerCursors[playerNumber - 1].rectTransform.position.x, ab.transform.position.y);
        }
        else
        {
            // In a horizontal list the cursor sits left of the button and shifts a further xOffset
            // for each player ahead of it on that button. With a gap of 125 and xOffset 30, the
            // second player sits 155 units left.
            playerCursors[playerNumber - 1].rectTransform.position =
				new Vector2(ab.transform.position.x - cursorXOffsetHScroll - ab.GetPlayerIndex(playerNumber) * xOffset, playerCursors[playerNumber - 1].rectTransform.position.y);
        }
    }

    public virtual void UpdateSystemInput()
    {
        MenuInput input = GameManager.GetSystemMenuInput();

        if (animatedButtons.Count == 0)
            return;
        AnimatedButton currButton = animatedButtons[systemPlayerIndex];

        if (input.Confirm)
        {
            // Confirm records a selection for player 1 without calling OnPress, so the button's
            // animator and images are left unchanged.
            OnSelectionMade(1, systemPlayerIndex);
        }
        else if (input.Cancel)
        {
            UIManager.PlayCancelSound();
        }
        else
        {
            
            var next = currButton;
            // Only interactable buttons can be reached by system navigation.
            var filter = new Func<AnimatedButton, bool>((button) => { return button.IsInteractable(); });
            // Several directions in one frame chain on from the button already reached.
            if (input.Down)
            {
                next = next.FindNextButton(new Vector2(0f, -1f), filter);
            }

            if (input.Up)
            {
                next = next.FindNextButton(new Vector2(0f, 1f), filter);
            }

            if (input.Left)
            {
                next = next.FindNextButton(new Vector2(-1f, 0f), filter);
            }

            if (input.Right)
            {
                next = next.FindNextButton(new Vector2(1f, 0f), filter);
            }

            if (input.Up || input.Down)
            {
                print($"{currButton} {next}");
            }
               
            if (next != currButton)
            {
                // Player number 0 marks highlighting by the system input, while the cursor and the
                // selection use player 1.
                currButton.OnExit(0);
                UIManager.PlayScrollSound();
                // A single-select button that someone has already confirmed is not highlighted
                // again.
                if (next.allowMultipleSelection || next.playerConfirmation.Count == 0)
                    next.OnHighlight(0, true);
                systemPlayerIndex = animatedButtons.IndexOf(next);
                UpdateCursors(1, null, next);
            }
        }
    }

    public virtual void UpdateInput(int playerNumber, Player unused)
    {
        if (blockAllInput)
            return;
        
        int slot = playerNumber - 1;

        // When network sync is present, suppression limits handling to the local player's slot.
        if (suppressInputPropagation && GameSync.instance != null && GameSync.instance.localPlayerSlot != playerNumber - 1)
            return;

        MenuInput playerInput = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);

        int buttonIndex = playerButtonIndex[slot];

        if (buttonIndex < 0)
            return;
        
        AnimatedButton currButton = animatedButtons[buttonIndex];
        // Vertical input is marked for propagation even when it moves nothing.
        bool shouldPropagate = playerInput.Up || playerInput.Down;

        var flag = playerCursors.Count >= playerNumber;
        UpdateCursors(playerNumber, unused, currButton);
        if (playerInput.Confirm)
        {
            Debug.Log("Confirm pressed for player number " + playerNumber);

            if (!suppressInputPropagation)
            {
                shouldPropagate = true;
            }
            
            // Multi-select buttons skip the press animation, so other players' highlights stay
            // visible.
            if (currButton.OnPress(playerNumber, !currButton.allowMultipleSelection))
            {
                OnSelectionMade(playerNumber, buttonIndex);
            }
		} else if (playerInput.Cancel) {
            UIManager.PlayCancelSound();
            if (!suppressInputPropagation)
            {
                shouldPropagate = true;
            }
            Debug.Log("Player " + playerNumber + ": attempting to cancel!");
            // Cancel first undoes this player's own confirmation; when there is none to undo, it
            // closes the window if manual closing is allowed.
            if (currButton.playerConfirmation.Contains(playerNumber))
            {
                Debug.Log("Player " + playerNumber + ": validated as having previously selected this button");
                if (currButton.OnCancel(playerNumber))
                {
                    OnSelectionCleared(playerNumber);
                }
            }
            else if (allowManualWindowClose)
            {
                CloseWindow();
            }
        }
        else if (!currButton.playerConfirmation.Contains(playerNumber))
        {
            var next = currButton;
            if (playerInput.Down)
            {
                next = next.FindNextButton(new Vector2(0f, -1f));
            }

            if (playerInput.Up)
            {
                next = next.FindNextButton(new Vector2(0f, 1f));
            }

            if (playerInput.Left)
            {
                next = next.FindNextButton(new Vector2(-1f, 0f));
            }

            if (playerInput.Right)
            {
                next = next.FindNextButton(new Vector2(1f, 0f));
            }

            if (next != currButton)
            {
                shouldPropagate = true;
                currButton.OnExit(playerNumber);
                UIManager.PlayScrollSound();
                if (next.allowMultipleSelection || next.playerConfirmation.Count == 0)
                    next.OnHighlight(playerNumber, true);
                playerButtonIndex[playerNumber - 1] = animatedButtons.IndexOf(next);
                if (flag)
                {
                    UpdateCursors(playerNumber, unused, next);
                }
            }
        }

        if (shouldPropagate)
        {
            // Only the local slot's input is sent on, and only while a network client is active.
            if (NetworkClient.active && slot == GameSync.instance.localPlayerSlot)
            {
                Debug.Log("Base panel: propagating input");
                GameSync.instance.localPlayerSync.PropagateLocalInput();
            }
        }
        if (shouldPropagate)
        {
            // The flag is set for any slot, local or remote, whenever the input had an effect.
            GameManager.mustFlushInput[slot] = true;
        }
    }

    /// <summary>
    /// Takes the button id explicitly and records the selection under that button id.
    /// </summary>
    protected virtual void OnButtonConfirm(int playerNumber, int buttonID)
    {
        AnimatedButton currButton = animatedButtons[buttonID];

        if (currButton.OnPress(playerNumber, !currButton.allowMultipleSelection))
        {
            OnSelectionMade(playerNumber, buttonID);
        }
    }

    protected virtual void OnButtonCancel(int playerNumber, int buttonID)
    {
        AnimatedButton currButton = animatedButtons[buttonID];
        if (currButton.playerConfirmation.Contains(playerNumber))
        {
            if (currButton.OnCancel(playerNumber))
            {
                OnSelectionCleared(playerNumber);
            }
        }
        else
        {
            CloseWindow();
        }
    }

    /// <summary>
    /// The base behaviour only plays the sound and stores buttonNumber; playerNumber must be at
    /// least 1.
    /// </summary>
    public virtual void OnSelectionMade(int playerNumber, int buttonNumber)
    {
        UIManager.PlayConfirmSound();
        playerSelectedActions[playerNumber - 1] = buttonNumber;
    }

    public virtual void OnSelectionCleared(int playerNumber)
    {
        UIManager.PlayCancelSound();
        playerSelectedActions[playerNumber-1] = -1;
    }
}
