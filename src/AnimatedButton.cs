/*
 * Implements a selectable menu button whose look is driven by the Animator bools Normal,
 * Highlighted and Pressed. It tracks which players point at it (playerSelection) and which have
 * confirmed it (playerConfirmation). A single-select button shows one selectedImage for whoever
 * confirmed it. A multi-select button shows one image per player, indexed by player number minus
 * 1. Neighbour links let FindNextButton walk to the next usable button. Confirmations received
 * over the network wait in playerNetConfirmation until RefreshButtonSelection merges them. Player
 * numbers start at 1, and system input uses 0.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;


public class AnimatedButton : Selectable
{
    public UIButtonState currentState = null;       //the state holds the menu actions

    /// <summary>
    /// FindNextButton follows only the four straight links; a null link ends the walk in that
    /// direction.
    /// </summary>
    public AnimatedButton upTarget, downTarget, leftTarget, rightTarget, upLeftTarget, upRightTarget, downLeftTarget, downRightTarget;

    public BasePanel panel;

    protected Animator animator;

    public List<Image> multiselectImages = new List<Image>();
    public Image selectedImage;

    public List<Sprite> playerSprites = new List<Sprite>();

    /// <summary>
    /// Players currently pointing at this button, in arrival order; a player's position here sets
    /// the cursor offset in BasePanel.UpdateCursors.
    /// </summary>
    protected List<int> playerSelection = new List<int>();
    /// <summary>
    /// Players who have pressed this button; in single-select mode one entry blocks every further
    /// press until it is cancelled or reset.
    /// </summary>
    public List<int> playerConfirmation = new List<int>();

    public int selectedPlayerNumber = 0;
    public bool allowMultipleSelection = false;
    /// <summary>
    /// Confirmations received over the network, held until RefreshButtonSelection merges them into
    /// playerConfirmation.
    /// </summary>
    public List<int> playerNetConfirmation = new List<int>();

    /// <summary>
    /// Returns the player's position in playerSelection, or 0 when the player is absent, which is
    /// the same value as the first position.
    /// </summary>
    public int GetPlayerIndex(int playerNumber)
    {
        for(int i=0; i<playerSelection.Count; i++)
        {
            if (playerSelection[i] == playerNumber)
                return i;
        }
        return 0;

    }

    public AnimatedButton FindNextButton(Vector2 direction, Func<AnimatedButton, bool> filter = null)
    {
        Func<AnimatedButton, AnimatedButton> move;
        // Horizontal input wins over vertical, so a diagonal only follows the left or right link.
        if (direction.x < 0)
        {
            move = (ab) => { return ab.leftTarget; };
        }
        else if (direction.x > 0)
        {
            move = (ab) => { return ab.rightTarget; };
        }
        else if (direction.y < 0)
        {
            move = (ab) => { return ab.downTarget; };
        }
        else if (direction.y > 0)
        {
            move = (ab) => { return ab.upTarget; };
        }
        else
        {
            return this;
        }

        var next = move(this);
        if (next)
        {
            // Walks on past inactive or filtered-out buttons along the same link, for at most 100
            // steps so that a looped chain cannot spin forever; for example A→B (inactive)→C
            // returns C. If the chain ends on an unusable button, the current button is returned.
            for (int i = 100; i > 0 && !(next.IsActive() && (filter == null || filter(next))) && move(next) != null; i--)
            {
                next = move(next);
            }
            if (next.IsActive())
            {
                if (filter == null || filter(next))
                {
                    return next;
                }
            }
        }

        return this;
    }

    protected override void Awake()
    {
        base.Awake();
        Initialize();
    }

    public void Initialize()
    {
        // Cached once; a button without an Animator leaves this null, and OnPress and OnCancel
        // then always return false.
        if (animator == null)
            animator = GetComponent<Animator>();

        selectedPlayerNumber = 0;
	}

    public virtual void OnReset()
    {
        if (animator != null && animator.gameObject.activeSelf)
        {
            animator.SetBool("Normal", true);
            animator.SetBool("Highlighted", false);
            animator.SetBool("Pressed", false);
        }

        playerSelection.Clear();
        playerConfirmation.Clear();
        playerNetConfirmation.Clear();

        selectedPlayerNumber = 0;

        if (allowMultipleSelection)
        {
            // Each multi-select image gets the sprite with the same index, so playerSprites must
            // be at least as long as multiselectImages.
            for (int i = 0; i < multiselectImages.Count; i++)
            {
                multiselectImages[i].sprite = playerSprites[i];
                multiselectImages[i].enabled = false;
            }
        }
        else if (selectedImage)
        {
            selectedImage.enabled = false;
        }
    }

    /// <summary>
    /// Called when the corresponding button is pressed
    /// </summary>
    /// <param name="playerNumber">Index of the player that pressed this button</param>
    public virtual bool OnPress(int playerNumber, bool playPressAnim = true)
    {
        if (animator)
        {
            // Presses are ignored while the animator is already in Pressed or mid-transition, so
            // one held input cannot confirm twice.
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Pressed") && !animator.IsInTransition(0))
            {
                if (!allowMultipleSelection && playerConfirmation.Count > 0)
                    return false;

                if (playPressAnim)
                {
                    animator.SetBool("Normal", false);
                    animator.SetBool("Highlighted", false);
                    animator.SetBool("Pressed", true);
                }

                if (!allowMultipleSelection && selectedImage)
                {
                    // Player number 1 uses sprite index 0 and player slot 0; a playerNumber of 0
                    // would index out of range here.
                    selectedImage.sprite = playerSprites[playerNumber - 1];
                    selectedImage.color = PlayerManager.GetPlayerInSlot(playerNumber - 1).color;
                    selectedImage.SetNativeSize();
                    selectedImage.enabled = true;
                }
                else if (allowMultipleSelection && playerNumber > 0 && multiselectImages.Count >= playerNumber)
                {
                    multiselectImages[playerNumber - 1].color = PlayerManager.GetPlayerInSlot(playerNumber - 1).color;
                    multiselectImages[playerNumber - 1].enabled = true;
                }
                    

                if (!playerConfirmation.Contains(playerNumber))
                    playerConfirmation.Add(playerNumber);

                selectedPlayerNumber = playerNumber;
                return true;
            }
        }

        return false;
    }

    public void RefreshButtonSelection()
    {
        // Network confirmations are merged without duplicates, and the queue is emptied so each
        // one is applied only once.
        if (playerNetConfirmation.Count > 0)
        {
            for (int i = 0; i < playerNetConfirmation.Count; ++i)
            {
                int playerNumber = playerNetConfirmation[i];

                    if (!playerConfirmation.Contains(playerNumber))
                        playerConfirmation.Add(playerNumber);
            }
            playerNetConfirmation.Clear();
        }

        if (GameManager.lastLoadedLevel != "TitleScreen" && allowMultipleSelection)
        {
            // Slot i belongs to player number i + 1; an image is shown only when that slot holds a
            // player who has confirmed, so a player who leaves loses their marker.
            for (int i = 0; i < PlayerManager.PlayerSlotCount; ++i)
            {
                if (allowMultipleSelection && multiselectImages.Count >= (i + 1))
                {
                    if (PlayerManager.GetPlayerInSlot(i) != null && playerConfirmation.Contains(i + 1))
                    {
                        multiselectImages[i].color = PlayerManager.GetPlayerInSlot(i).color;
                        multiselectImages[i].enabled = true;
                    }
                    else
                    {
                        multiselectImages[i].enabled = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called when the corresponding Cancel button is pressed
    /// </summary>
    /// <param name="playerNumber">Index of the player that pressed this button</param>
    public virtual bool OnCancel(int playerNumber)
    {
        if (animator == null)
        {
            return false;
        }
        // A single-select button can be cancelled only from the Pressed state; a multi-select
        // button can be cancelled in any state except a transition.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Pressed") || allowMultipleSelection)
        {
            if (animator.IsInTransition(0))
                return false;
            
            if (playerConfirmation.Contains(playerNumber))
                playerConfirmation.Remove(playerNumber);

            // The call is not forced, so it changes nothing if the animator is already in
            // Highlighted.
            OnHighlight(playerNumber);

            if (selectedImage && !allowMultipleSelection)
                selectedImage.enabled = false;
            else if(playerNumber > 0 && multiselectImages.Count >= playerNumber && allowMultipleSelection)
            {
                Debug.Log("Disabling image");
                multiselectImages[playerNumber-1].enabled = false;
            }
                

            return true;
        }
        return false;
    }

    /// <summary>
    /// Called when the mouse is selecting or the number keys update the current selection
    /// </summary>
    /// <param name="playerNumber">Index of the player that is actively selecting this button</param>
    public virtual void OnHighlight(int playerNumber, bool forceHighlight = false)
    {
        // forceHighlight skips the animator checks, so a button without an Animator still records
        // the player as pointing at it.
        if (forceHighlight || (animator && !animator.GetCurrentAnimatorStateInfo(0).IsName("Highlighted") && !animator.IsInTransition(0)))
        {
            if (!playerSelection.Contains(playerNumber))
                playerSelection.Add(playerNumber);

            if (animator && animator.gameObject.activeSelf)
                animator.SetBool("Highlighted", true);

            if (animator && animator.gameObject.activeSelf)
            {
                animator.SetBool("Normal", false);
                animator.SetBool("Pressed", false);
            }
        }
    }

    /// <summary>
    /// Called when no more player selections are pointed at this button
    /// </summary>
    /// <param name="playerNumber">Index of the player relinquishing this button</param>
    public virtual void OnExit(int playerNumber)
    {
        playerSelection.Remove(playerNumber);

        // The visuals fall back to Normal only when the last pointing player leaves; multi-select
        // images are left as they are.
        if (playerSelection.Count == 0 && animator && animator.gameObject.activeSelf)
        {
            animator.SetBool("Normal", true);
            animator.SetBool("Highlighted", false);
            animator.SetBool("Pressed", false);

            selectedPlayerNumber = 0;
            
            if (selectedImage)
                selectedImage.enabled = false;
        }
    }
}
