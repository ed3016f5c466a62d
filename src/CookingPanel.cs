/*
 * Runs the ingredient picker for the player who is cooking, whose number comes from
 * CookingManager. Gamepad input arrives through UpdateInput and mouse input through the
 * OnIngredientButton handlers. Offline these act at once; networked they send a remote call
 * carrying the button index and player index, and the remote side comes back through
 * ConfirmOnButton and OnRemoteIngredientButtonSelect. playerButtonIndex holds each player's
 * highlighted button as an index into animatedButtons, and selectedButtons is a stack of confirmed
 * ingredients that cancel pops. Reset also clears CookingManager's recipe, so it must run before
 * each new turn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 
/// CookingPanel (MonoBehaviour):
/// CustomPanel.cs for cooking sequence - handles sliding, cooking, item selection, space bar confirm action 
/// 
/// </summary>
public class CookingPanel : BasePanel
{
    public int playerCooking;

    public CookingIngredientButton firstIngredientButton;

    public GameObject recipeStatsPanel;
    public GameObject ingredientSelectionPanel;
    public GameObject selectionDisplayPanel;
    public GameObject cookingAnimationPanel;

    public Color selectedColor;
    public Color highlightedColor;

    [HideInInspector]
	public bool initialized = false;    // init completed

    [HideInInspector]
    public Animator animationController;

    public List<UI_CookingIngredientDisplay> ingredientDisplayList = new List<UI_CookingIngredientDisplay>();

    /// <summary>
    /// Confirmed ingredient buttons in the order they were chosen; cancel removes the last one
    /// first.
    /// </summary>
    private List<AnimatedButton> selectedButtons = new List<AnimatedButton>();

    void Start()
    {
        // Only CookingIngredientButton children go in, in hierarchy order. These positions are the
        // button numbers used by every handler and sent over the network.
        animatedButtons = new List<AnimatedButton>();
        foreach(var button in GetComponentsInChildren<CookingIngredientButton>())
        {
            animatedButtons.Add(button);
        }

        // Searched across the whole scene, not only under this panel.
        foreach (var r in FindObjectsOfType<UI_CookingIngredientDisplay>())
        {
            ingredientDisplayList.Add(r);
        }

        // Must be set before Reset, which writes animator bools.
        animationController = this.cookingAnimationPanel.GetComponent<Animator>();
        Reset();
        initialized = true;
    }

    public void Reset()
    {
        foreach(AnimatedButton button in animatedButtons)
        {
            button.OnReset();
        }

        // Every player's cursor starts on firstIngredientButton, but the highlight below is shown
        // only for player 1.
        for(int i = 0; i < playerButtonIndex.Length; i++)
        {
            playerButtonIndex[i] = animatedButtons.IndexOf(firstIngredientButton);
        }

        selectedButtons.Clear();
        firstIngredientButton.OnHighlight(1, true);

        recipeStatsPanel.SetActive(true);
        ingredientSelectionPanel.SetActive(true);
		selectionDisplayPanel.SetActive(true);

		cookingAnimationPanel.SetActive(false);

        animationController.SetBool("quality_BAD", false );
        animationController.SetBool("quality_OK", false );
        animationController.SetBool("quality_GOOD", false );
        animationController.SetBool("quality_GREAT", false );

        // Also clears the shared CookingManager recipe while keeping its cook.
        CookingManager.Instance.Reset();

		// reset cooking recipe stats text
        recipeStatsPanel.GetComponent<UI_CookingRecipeStats>().updateOldText();
        updateRecipeDisplay();
    }

	public void updateRecipeDisplay()
	{
		foreach(UI_CookingIngredientDisplay r in ingredientDisplayList)
		{
			r.UpdateStatus();
		}
	}

    public override void ShowWindow(PlayerData pData)
    {
        base.ShowWindow(pData);
        Debug.Log("ShowWindow: player " + pData.playerNumber);
        PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);
    }

    public override void UpdateInput(int playerNumber, Rewired.Player player) {
        // some instant returns to cut down on if nesting

		if(CookingManager.Instance.getCookingPlayer() != playerNumber) return;
        
        // Input reaches this point only from the cooking player. It also stops while
        // askConfirmation has hidden this panel for its dialogue.
        if(!ingredientSelectionPanel.activeSelf) return;
        
        // playerNumber is 1-based, while the cursor array is 0-based.
        int playerIndex = playerNumber - 1;
        int buttonIndex = playerButtonIndex[playerIndex];
		// A negative cursor means no button is tracked for this player.
		if(buttonIndex < 0) return;

		MenuInput mInput = GameManager.GetPlayerSlotMenuInput(playerIndex);
        AnimatedButton button = animatedButtons[buttonIndex];
        
        if(mInput.Confirm && button.IsInteractable())
        {
            // The choice is confirmed, locally or through the remote call, only when OnPress
            // accepts the press.
            if (button.OnPress(playerNumber, !button.allowMultipleSelection))
            {
                // connected by the network
                if (GameSync.instance)
                {
                    // cook something
                    GameSync.instance.localPlayerObj.CallCmdRemoteCall2Integers(RPCType.CookingIngredientChosen, buttonIndex, playerIndex);
                }
                else 
                {
                    // combine thing
                    ConfirmOnButton(buttonIndex);
                }
            }
        }
        else if (mInput.Cancel)
        {
            CancelCurrentSelection();
        }
        else
        {
            AnimatedButton nextButton = button;

            // Every button is a valid navigation target.
            Func<AnimatedButton, bool> itemFilter = delegate (AnimatedButton candidate) {
                return true;
            };

            // o--->x
            // |
            // v
            // y
            
            if (mInput.Down)
            {
                // Each pressed direction moves on from the previous result, so Down and Right
                // together move two steps.
                nextButton = nextButton.FindNextButton(Vector2.down, itemFilter);
            }

            if (mInput.Up)
            {
                nextButton = nextButton.FindNextButton(Vector2.up, itemFilter);
            }

            if (mInput.Left)
            {
                nextButton = nextButton.FindNextButton(Vector2.left, itemFilter);
            }

            if (mInput.Right)
            {
                nextButton = nextButton.FindNextButton(Vector2.right, itemFilter);
            }

            // select the next button
            if (nextButton != button)
            {
                int nextButtonIndex = animatedButtons.IndexOf(nextButton);
                // Offline the highlight moves at once; networked it is sent as a
                // CookingSelectButton call instead of being applied here.
                if (GameSync.instance)
                {
                    GameSync.instance.localPlayerObj.CallCmdRemoteCall2Integers(RPCType.CookingSelectButton, nextButtonIndex, playerIndex);
                }
                else
                {
                    SelectButton(nextButtonIndex);
                }
            }
        }
    }

    public void CancelCurrentSelection()
    {
        // Acts on the cooking player's cursor, whoever pressed cancel.
        int playerNumber = CookingManager.Instance.getCookingPlayer();
        int playerIndex = playerNumber - 1;
        int buttonIndex = playerButtonIndex[playerIndex];
		if(buttonIndex < 0) return;

        // The cancel sound below plays even when nothing has been selected yet.
        AnimatedButton button = animatedButtons[buttonIndex];

        // Play sound
        UIManager.PlayCancelSound();

        Debug.Log("player pressed Cancel");

        // Pops the last confirmed ingredient, clears its confirmation, and moves the cursor back
        // onto it, highlighted. With nothing selected, nothing else changes.
        if (selectedButtons.Count > 0)
        {
            button.OnCancel(playerNumber);
            var toCancel = selectedButtons[selectedButtons.Count - 1];
            selectedButtons.RemoveAt(selectedButtons.Count - 1);
            toCancel.playerConfirmation.Clear();
            toCancel.OnReset();
            toCancel.OnHighlight(playerNumber, true);
            playerButtonIndex[playerNumber - 1] = animatedButtons.IndexOf(toCancel);

            // localPlayerSlot is 0-based, so adding one compares it with the 1-based cooking
            // player; only the cook's machine propagates the cancel.
            if( GameSync.instance && GameSync.instance.localPlayerSlot + 1 == CookingManager.Instance.getCookingPlayer() )
            {
                Debug.Log("Cooking panel: propagating cancel");
                GameSync.instance.localPlayerObj.PropagateLocalInput(playerNumber - 1);
            }
        }
    }

    protected override void OnButtonCancel(int playerNumber, int buttonID)
    {
        Debug.Log("Received Cancel message");
    }

    public void OnIngredientButtonClick(int buttonNumber)
    {
        // Mouse clicks act only for the cook, as IsMouseInputValid decides.
        if (!IsMouseInputValid(buttonNumber)) return;

        if(!animatedButtons[buttonNumber].IsInteractable()) return;

       
        Debug.Log("Selection made: " + buttonNumber);
        AnimatedButton button = animatedButtons[buttonNumber];
        // The cook's number is used because a click that passed the check above comes from the
        // cook.
        if (button.OnPress(CookingManager.Instance.getCookingPlayer(), !button.allowMultipleSelection))
        {
            // connected by the network
            if (GameSync.instance)
            {
                // cook something
                GameSync.instance.localPlayerObj.CallCmdRemoteCall2Integers(RPCType.CookingIngredientChosen, buttonNumber, CookingManager.Instance.getCookingPlayer() - 1);
            }
            else
            {
                // combine thing
                ConfirmOnButton(buttonNumber);
            }
        }
    }

    // This is also triggered remotely
    public void ConfirmOnButton(int buttonNumber)
    {   
        ((CookingIngredientButton)animatedButtons[buttonNumber]).ConfirmPressed();
        // Pushed onto the stack so cancel can undo picks in reverse order. The cast above holds
        // because Start fills animatedButtons only with CookingIngredientButtons.
        selectedButtons.Add(animatedButtons[buttonNumber]);
        FindNextButton(animatedButtons[buttonNumber]);
    }

    public void OnRemoteIngredientButtonSelect(int buttonNumber)
    {
        SelectButton(buttonNumber);
    }

	public void OnIngredientButtonHover(int buttonNumber)
	{
		if(!IsMouseInputValid(buttonNumber)) return;
		   
        Debug.Log("Hovering over " + buttonNumber);
        // Hovering moves the cook's highlight the same way gamepad navigation does.
        if (GameSync.instance)
        {
            GameSync.instance.localPlayerObj.CallCmdRemoteCall2Integers(RPCType.CookingSelectButton, buttonNumber, CookingManager.Instance.getCookingPlayer() - 1);
        }
        else
        {
            SelectButton(buttonNumber);
        }
	}

    public void SelectButton(int buttonNumber)
    {
        int playerNumber = CookingManager.Instance.getCookingPlayer();
        int playerIndex = playerNumber - 1;
        int buttonIndex = playerButtonIndex[playerIndex];
        // An out-of-range old cursor stops the move with nothing changed.
        if (buttonIndex < 0 || buttonIndex >= animatedButtons.Count)
        {
            return;
        }
        AnimatedButton exitingButton = animatedButtons[buttonIndex];

        // A confirmed button keeps its look when the cursor leaves it.
        if (exitingButton != null && !selectedButtons.Contains(exitingButton))
        {
            // UnHighlight The Button You Exited
            exitingButton.OnExit(playerNumber);
        }
        
        // Play sound
        UIManager.PlayScrollSound();
        
        AnimatedButton newButton = animatedButtons[buttonNumber];
        // Highlight the new button
        newButton.OnHighlight(playerNumber, true);
        // Stored under the cook's index, whichever player triggered the move.
        playerButtonIndex[playerNumber - 1] = buttonNumber;
    }

	void FindNextButton(AnimatedButton ab)
	{
	}

    public void OnIngredientButtonExit(int buttonNumber)
	{
	}

	/// <summary>
	/// Networked, mouse input counts only on the machine whose local slot is the cook; offline,
	/// only when the cook is the mouse player.
	/// </summary>
	bool IsMouseInputValid(int buttonNumber)
	{
		if(GameSync.instance && CookingManager.Instance.getCookingPlayer() != GameSync.instance.localPlayerSlot + 1)
		{
			return false;
		}

		if(GameSync.instance == null && CookingManager.Instance.getCookingPlayer() != PlayerManager.MousePlayerNumber)
		{
			return false;
		}

		return true;
	}
}
