/*
 * Drives one player's column of the upgrade shop: moving the selection between slot widgets,
 * buying the selected upgrade, and switching between open and ready. SkillUpgradePanel fills the
 * slots, calls Init, and then forwards menu input to UpdateInput. inputReceivedThisFrame, cleared
 * in LateUpdate, lets confirm and reopen act at most once per frame. In a networked game the local
 * player's selection and purchase are sent as remote calls carrying a slot index, the same kind of
 * index SelectSlotAt and PurchaseSlotAt take. The mouse handlers act only for players whose
 * controllers include a mouse. SkillUpgradePanel reads isReady to decide when to close the shop.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillUpgradePlayerPanel : MonoBehaviour {
    /// <summary>
    /// The list given to Init; only its first entry is read, for the initial UpdateText.
    /// </summary>
    List<UpgradeShopData> upgradeInfo;
	public List<SkillUpgradeSlot> slots = new List<SkillUpgradeSlot>();
	public GameObject slotsParent;
	public GameObject arrowsParent;
	SkillUpgradeSlot currentSlot;
	public Text closeText;
	public Text readyText;
	public Text moneyText;
	public PlayerNumber playerNumberController;

	/// <summary>
	/// Set by Close and cleared by Open and Init.
	/// </summary>
	public bool isReady;
	/// <summary>
	/// Set after a confirm or a reopen, so a second UpdateInput call in the same frame does
	/// nothing.
	/// </summary>
	bool inputReceivedThisFrame;

	Animator animator;
    PlayerData pData;

	public void Init(PlayerData pData, List<UpgradeShopData> _upgradeInfo) {

		// With no upgrades the arrows are hidden, but slot 0 is still selected below, so at least
		// one slot must exist.
		if(_upgradeInfo.Count == 0) {
			arrowsParent.SetActive(false);
		}

        this.pData = pData;
		isReady = false;
        upgradeInfo = _upgradeInfo;
		currentSlot = slots[0];
		currentSlot.OnSelect();
		arrowsParent.GetComponent<RectTransform>().anchoredPosition = currentSlot.GetComponent<RectTransform>().anchoredPosition;
		if(upgradeInfo.Count > 0) {
			UpdateText(upgradeInfo[0]);
		}
		readyText.enabled = false;

        closeText.text = I2.Loc.ScriptLocalization.Get("General/Close");
        // Opal count with the currency symbol; PurchaseSelection rebuilds the same format after
        // each purchase.
        moneyText.text = pData.stats.opals.ToString() + " <b>Ф</b>";

        // The animator is only looked up here, so Open and Close need Init to have run first.
        animator = GetComponentInChildren<Animator>();
		animator.SetBool("Open", true);
		slotsParent.SetActive(true);
	}

	public void UpdateInput(int playerNumber, Player player) {
		if(inputReceivedThisFrame)
			return;

        int playerSlot = playerNumber - 1;
        // playerSlot is 0-based; playerNumber is 1-based.
        PlayerControls pControls = PlayerManager.GetPlayerInSlot(playerSlot).controls;
        MenuInput menuInput = GameManager.GetPlayerSlotMenuInput(playerSlot);

        if (!isReady) {
			if(currentSlot == null)
				return;

			// Input is ignored while the selected slot's animator is in a state tagged purchase.
			if(currentSlot.PlayingPurchaseAnim)
				return;

			if (menuInput.Confirm) {
				PurchaseSelection(playerNumber);
                // Only the machine that owns this slot propagates its input to the network.
                if (GameSync.instance && playerSlot == GameSync.instance.localPlayerSlot) {
                    pControls.PropagateLocalInput(playerSlot);
                }
                inputReceivedThisFrame = true;
            } else if (menuInput.Cancel) {
                Debug.Log("Player " + playerSlot + ": Cancel pressed");
                if (GameSync.instance != null) {
                    GameSync.instance.localPlayerObj.NetworkShopClosePlayerPanel(pData.playerNumber - 1);
                }
                else {
                    Close();
                }
			} else if (currentSlot.rightTarget != null && currentSlot.rightTarget.activeSelf && menuInput.Right) {
				UpdateSelection(currentSlot.rightTarget.GetComponent<SkillUpgradeSlot>());
			} else if (currentSlot.leftTarget != null && currentSlot.leftTarget.activeSelf && menuInput.Left) {
				UpdateSelection(currentSlot.leftTarget.GetComponent<SkillUpgradeSlot>());
			} else if (currentSlot.upTarget != null && currentSlot.upTarget.activeSelf && menuInput.Up) {
				UpdateSelection(currentSlot.upTarget.GetComponent<SkillUpgradeSlot>());
			} else if (currentSlot.downTarget != null && currentSlot.downTarget.activeSelf && menuInput.Down) {
				UpdateSelection(currentSlot.downTarget.GetComponent<SkillUpgradeSlot>());
		  }
		} else if (menuInput.Cancel && GameSync.instance == null) {
			Open();
            if (GameSync.instance && playerSlot == GameSync.instance.localPlayerSlot) {
                pControls.PropagateLocalInput(playerSlot);
            }
            inputReceivedThisFrame = true;
		}
	}

	/// <summary>
	/// LateUpdate runs after every Update, so the once-per-frame guard resets each frame.
	/// </summary>
	void LateUpdate() {
		inputReceivedThisFrame = false;
	}

	void Open() {
		Debug.Log(name + ": Attempting to open");
		animator.SetBool("Open", true);
		readyText.enabled = false; 
		isReady = false;
		closeText.text = I2.Loc.ScriptLocalization.Get("General/Close");
		slotsParent.SetActive(true);
	}

	public void NetworkClose() {
		Close();
	}

	void Close() {
		Debug.Log(name + ": Attempting to close");
		animator.SetBool("Open", false);
		slotsParent.SetActive(false);
		readyText.enabled = true; 
		// While the player is ready, the close label reads the localized "General/Cancel".
		closeText.text = I2.Loc.ScriptLocalization.Get("General/Cancel");
		isReady = true;
	}

	/// <summary>
	/// Deselects the old slot, moves the arrows, selects the new slot and updates the text, in that
	/// order. The local player then sends the new index.
	/// </summary>
	void UpdateSelection(SkillUpgradeSlot _nextSlot) {
		currentSlot.OnDeselect();
		currentSlot = _nextSlot;
		arrowsParent.GetComponent<RectTransform>().anchoredPosition = currentSlot.GetComponent<RectTransform>().anchoredPosition;
		_nextSlot.OnSelect();
		UpdateText(currentSlot.upgradeData);

        if (GameSync.instance && pData.playerNumber - 1 == GameSync.instance.localPlayerSlot) {
            // Linear search for the slot's index; if the slot is not in the list, the index ends
            // at slots.Count.
            int selectedSlot = 0;
            for (; selectedSlot < slots.Count; selectedSlot++) {
                if (slots[selectedSlot] == currentSlot)
                    break;
            }
            GameSync.instance.localPlayerObj.CallCmdRemoteCall2Integers(RPCType.ShopSelecSlot, pData.playerNumber - 1, selectedSlot);
        }
    }

    /// <summary>
    /// Only indices below slots.Count are accepted; any other index is ignored.
    /// </summary>
    public void SelectSlotAt(int shopSlot) {
        if (shopSlot < slots.Count) {
            UpdateSelection(slots[shopSlot]);
        }
    }

    /// <summary>
    /// Selects the slot first, so the purchase acts on it.
    /// </summary>
    public void PurchaseSlotAt(int shopSlot) {
        if (shopSlot < slots.Count) {
            UpdateSelection(slots[shopSlot]);
            PurchaseSelection(pData.playerNumber);
        }
    }

    /// <summary>
    /// The local pData is looked up from playerNumber and hides the field of the same name.
    /// </summary>
    void PurchaseSelection(int playerNumber) {
        Debug.Log("Attempting purchase");
        var pData = PlayerManager.GetPlayerInSlot(playerNumber-1);
		// Both checks are needed because a slot can be Available through an owned prerequisite and
		// still cost too much. Example: cost 50, opals 30, prerequisite owned: the state is
		// Available, but the purchase fails and the sound below plays.
		if (currentSlot.state == SkillUpgradeState.Available && pData.stats.opals >= currentSlot.upgradeData.cost) {
			currentSlot.OnPurchase();
            pData.stats.opals -= currentSlot.upgradeData.cost;
            moneyText.text = pData.stats.opals.ToString() + " <b>Ф</b>";
			// If both infos are set, only the improved skill is granted.
			if(currentSlot.upgradeData.improvedSkillInfo != null) {
                pData.improvedSkills.Add(currentSlot.upgradeData.improvedSkillInfo);
                pData.controls.Init(pData, true); //this initialises the skill into the player
			} else if(currentSlot.upgradeData.skillUpgradeInfo != null) {
                pData.skillUpgrades.Add(currentSlot.upgradeData.skillUpgradeInfo);
                pData.controls.Init(pData, true); //this initialises the skill into the player
            }
			// Update all the button icons of the other buttons, since a purchase was made.
			SkillUpgradeSlot[] childSlots = GetComponentsInChildren<SkillUpgradeSlot>();
			foreach(SkillUpgradeSlot s in childSlots) {
                s.UpdateAvailability(s.pData, s.upgradeData);
			}

            // Only the local player's purchase is broadcast, with the index found the same way as
            // in UpdateSelection.
            if (GameSync.instance && pData.playerNumber - 1 == GameSync.instance.localPlayerSlot) {
                int selectedSlot = 0;
                for (; selectedSlot < slots.Count; selectedSlot++) {
                    if (slots[selectedSlot] == currentSlot)
                        break;
                }
                GameSync.instance.localPlayerObj.CallCmdRemoteCall2Integers(RPCType.ShopPurchaseSlot, pData.playerNumber - 1, selectedSlot);
            }
        }
        else {
            // This sound plays for every failed purchase, whether the slot was not Available or
            // the player could not afford it.
            UIManager.PlayStaminaNeededSound();
        }
	}

	/// <summary>
	/// To be called on click in inspector.
	/// </summary>
	public void OnCloseButtonClick() {
        // Each mouse handler returns early for a player with no controllers or no mouse.
        if (pData.player == null || pData.player.controllers == null) {
            return;
        }

        if (!pData.player.controllers.hasMouse) {
			return;
		}

        if (GameSync.instance != null) {
            GameSync.instance.localPlayerObj.NetworkShopClosePlayerPanel(pData.playerNumber - 1);
        }
        else {
            Close();
        }
	}

	/// <summary>
	/// To be called on click in inspector.
	/// </summary>
	public void OnOpenButtonClick() {
        if (pData.player == null || pData.player.controllers == null) {
            return;
        }

        if (!pData.player.controllers.hasMouse) {
			return;
		}

		Open();
	}

	/// <summary>
	/// To be called on click in inspector.
	/// </summary>
	public void OnUpgradeButtonClick(int buttonID) {
        if (pData.player == null || pData.player.controllers == null) {
            return;
        }

        if (!pData.player.controllers.hasMouse) {
			return;
		}

		// Sets the slot directly instead of through UpdateSelection, so the previous slot is not
		// deselected, the arrows stay put and no selection call is sent.
		currentSlot = slots[buttonID];
		PurchaseSelection(pData.playerNumber);
	}

	/// <summary>
	/// To be called on click in inspector.
	/// </summary>
	public void OnUpgradeButtonHover(int buttonID) {
        if (pData.player == null || pData.player.controllers == null) {
            return;
        }

        if (!pData.player.controllers.hasMouse) {
			return;
		}

		// Hover goes through UpdateSelection, so for the local player it also sends the selection
		// remote call.
		UpdateSelection(slots[buttonID]);
	}

	public void UpdateText(UpgradeShopData currentItem) {
		if(currentItem.improvedSkillInfo != null) {
		} else if(currentItem.skillUpgradeInfo != null) {
		}
	}
}
