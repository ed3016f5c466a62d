/*
 * Fills and shows one player's hero myth panel. ShowWindow stores that player's PlayerData, points
 * the scroll reader at the same player, fills the starting and current trait slots, builds the
 * myth and deeds text, and then hands off to the base panel. UpdateInput reads pData, so
 * ShowWindow must run before any input arrives. Button 0 closes the panel through UIManager, and
 * the other buttons only clear the selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MythologyPanel : BasePanel {
    public GameObject buttonSelectedOnEnable;
    public ScrollBarInputReader scrollInput;
    public List<TraitController> startingTraitControllers;
    public List<TraitController> currentTraitControllers;

    public Text mythText;
    public Text deedsText;

    private PlayerData pData;

    /// <summary>
    /// Only the player whose data opened the panel may drive it, and input from everyone else
    /// returns before base handling.
    /// </summary>
    public override void UpdateInput(int playerNumber, Rewired.Player player) {
        if (playerNumber != pData.playerNumber) {
            // ignore input from any player other than initialized player
            return;
        }

        base.UpdateInput(playerNumber, player);
    }

    public override void ShowWindow(PlayerData pData) {
        this.pData = pData;
        gameObject.SetActive(true);

        scrollInput.playerNumber = pData.playerNumber;

        for (int i = 0; i < startingTraitControllers.Count; i++) {
            if (pData.startingTraits.Count <= i) {
                startingTraitControllers[i].gameObject.SetActive(false);
            } else {
                startingTraitControllers[i].gameObject.SetActive(true);
                startingTraitControllers[i].AssignTrait(pData.startingTraits[i], ResourceLoader.Instance.traitSprites[pData.startingTraits[i].spriteName]);
            }
        }

        // Each current-trait slot takes the first trait in pData.traits whose id is not yet shown,
        // and the break stops at that match. A trait whose id is already used hides the slot until
        // an unused one turns up. With traits A, A, B and three slots, slot 0 gets A, slot 1 skips
        // the second A and gets B, and slot 2 finds every id used and stays hidden, as every slot
        // does when there are no traits.
        List<Trait> currentTraits = new List<Trait>();
        for (int i = 0; i < currentTraitControllers.Count; i++) {
            Debug.LogWarning("Trait Controller " + i + ": adding new trait");
            currentTraitControllers[i].gameObject.SetActive(false);
            for (int j = 0; j < pData.traits.Count; j++) {
                Debug.Log("Checking for " + pData.traits[j].id);
                if (!currentTraits.Exists(t => t.id == pData.traits[j].id)) {
                    Debug.Log("Adding " + pData.traits[j].id);
                    currentTraitControllers[i].gameObject.SetActive(true);
                    Sprite s = ResourceLoader.Instance.traitSprites[pData.traits[j].spriteName];
                    Debug.Log("Searched for " + pData.traits[j].spriteName);
                    if (s != null) {
                        Debug.Log("Sprite name is " + s.name);
                    } else {
                        Debug.Log("Sprite is null!");
                    }
                    currentTraitControllers[i].AssignTrait(pData.traits[j], s);
                    currentTraits.Add(pData.traits[j]);
                    break;
                } else {
                    Debug.Log("Found " + pData.traits[j].id + ". Disabling trait controller");
                    currentTraitControllers[i].gameObject.SetActive(false);
                }
            }
        }
        // The myth opens with the starting text, and when any trait exists the first trait's
        // description and flourish follow, joined by single spaces.
        if (pData.traits.Count > 0) {
            mythText.text = pData.startingText + " " + pData.traits[0].desc + " " + pData.traits[0].flourish;
        } else {
            mythText.text = pData.startingText;
        }

        // A space follows every deed, so ["x", "y"] becomes "x y " with a trailing space.
        string deedText = string.Empty;
        foreach (string s in pData.eventResultText) {
            deedText += s + " ";
        }
        Debug.Log("Deed Text: " + deedText);
        deedsText.text = deedText;

        base.ShowWindow(pData);
    }

    public override void CloseWindow() {
        UIManager.CloseMythologyPanel();
    }

    /// <summary>
    /// Buttons 1 and 2 clear the selection without closing, and any other number does nothing.
    /// </summary>
    public override void OnSelectionMade(int playerNumber, int buttonNumber) {
        Debug.Log("Selection made");
        switch (buttonNumber) {
            case 0: {
                    CloseWindow();
                    break;
                }
            case 1: {
                    OnSelectionCleared(playerNumber);
                    break;
                }
            case 2: {
                    OnSelectionCleared(playerNumber);
                    break;
                }
        }
    }
}
