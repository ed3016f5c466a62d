/*
 * Per-player HUD panel. ShowWindow binds it to a PlayerData and fills in the name, health and
 * energy counters, colours and portrait. UpdatePortrait swaps in a death sprite for a dead player,
 * and ShowNewTrait plays a trait announcement. The panel also hosts the end-of-adventure results,
 * using the solo results UI when it is asked for and assigned, and the shared one otherwise.
 * UpdateInput turns a mouse left click or a menu Confirm into a ready or unready toggle on the
 * active results UI, propagates that input over the network for the local slot, and flags the
 * slot's input for flushing.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class StatPanel : BasePanel {
	public Text playerNameText;
    public HealthCounter healthCounter;
    public EnergyCounter energyCounter;
    public BuffIconPanel buffIconPanel;
    public Image playerNumberIcon;
    public Image playerColourRing;

	PlayerData playerData;

	public Image pixelPortrait;
	public Sprite deathSprite;
	public Animator newTraitPanel;
	public Image traitIcon;
	public Text traitName;
	public AdventureResultsUI resultsUI;
	public AdventureResultsSoloUI soloResultsUI;
    [HideInInspector]
    public AdventureResultsUI activeResultsUI;

	public PlayerPanel playerPanel;

	protected override void Awake() {
		buffIconPanel.gameObject.SetActive(true);
		// Raises this canvas's sort order by one.
		GetComponent<Canvas>().sortingOrder++;
	}

	public virtual void Init() {
        // Uses the solo UI only for a single-player game; ShowResults can replace this choice
        // later.
        activeResultsUI = GetResultsUI(PlayerManager.PlayerCount == 1);
	}

	public void ShowNewTrait(Trait trait) {
		Sprite t = ResourceLoader.Instance.traitSprites[trait.spriteName];
		// A null sprite leaves the previous icon and logs the missing name.
		if (t) {
			traitIcon.sprite = t;
		} else {
            Debug.Log("SPRITE NAME: " + trait.spriteName + " NOT FOUND");
		}
		traitName.text = I2.Loc.ScriptLocalization.Get("Traits/Trait_Name_" + trait.title);
        newTraitPanel.SetTrigger("ShowTrait");
	}

	public void UpdatePortrait(PlayerData pData) {
		// Death takes priority. Without a death sprite assigned, the current portrait stays.
		if (pData.stats.dead) {
			if (deathSprite) {
                pixelPortrait.sprite = deathSprite;
                pixelPortrait.SetNativeSize();
            }	
		}
		else if (pixelPortrait && pData.pixelPortrait != null) {
            pixelPortrait.sprite = pData.pixelPortrait;
            pixelPortrait.SetNativeSize();
        }
	}

    public void ShowResults(PlayerData pData, bool showSoloResults) {
        activeResultsUI = GetResultsUI(showSoloResults);
        activeResultsUI.ResetStartValues();
        activeResultsUI.UpdateResults(pData);
		activeResultsUI.ShowResults();
	}

    public void HideResults(bool showSoloResults) {
        activeResultsUI.HideResults();
	}

    AdventureResultsUI GetResultsUI(bool showSoloResults) {
        // If solo is requested but no solo UI is assigned, the shared results UI is used.
        return (showSoloResults && soloResultsUI) ? soloResultsUI : resultsUI;
    }

    public override void ShowWindow(PlayerData pData) {
		if (pData == null) {
            Debug.Log("OMG PDATA is null");
        }
        playerData = pData;
        if (playerNameText) {
            playerNameText.text = pData.playerName;
        }
        if (healthCounter) {
            healthCounter.playerNumber = pData.playerNumber;
            healthCounter.Init();
        }
        if (energyCounter) {
            energyCounter.playerNumber = pData.playerNumber;
            energyCounter.Init();
        }
        if (playerNumberIcon) {
            playerNumberIcon.color = pData.color;
        }
        if (playerColourRing) {
            playerColourRing.color = pData.color;
        }
		if (pixelPortrait && pData.pixelPortrait != null) {
            pixelPortrait.sprite = pData.pixelPortrait;
            pixelPortrait.SetNativeSize();
        }
        // Unity's bool test on the object is false once it has been destroyed, so a destroyed
        // panel is not activated.
        if (this) {
            gameObject.SetActive(true);
        }
	}

	public void HidePanel() {
		gameObject.SetActive(false);
	}

	#region input
	public override void UpdateInput(int playerNumber, Player player) {
		bool confirmedReady = false;
        int playerSlot = playerNumber - 1;
        MenuInput menuInput = GameManager.GetPlayerSlotMenuInput(playerSlot);

        // A mouse left click is turned into a forced Confirm, and menuInput is read again so the
        // check below sees it.
        if (player != null && player.controllers.hasMouse) {
            if (player.GetButtonDown("Mouse Left Click")) {
                GameManager.ForceMenuConfirmForPlayerSlot(playerSlot);
                menuInput = GameManager.GetPlayerSlotMenuInput(playerSlot);
                if (GameSync.instance) {
                    GameSync.instance.localPlayerSync.PropagateLocalInput();
                    GameManager.mustFlushInput[playerNumber - 1] = true;
                }
            }
        }

		// Only the player bound in ShowWindow can toggle this panel's ready state.
		if (playerData != null && playerNumber == playerData.playerNumber && menuInput.Confirm) {
			confirmedReady = true;
            // Confirm toggles: it plays the ready animation if not ready, and the unready
            // animation otherwise.
            if (!activeResultsUI.ready) {
                activeResultsUI.PlayReadyAnimation();
            }
			else {
                activeResultsUI.PlayUnreadyAnimation();
            }
		}

        // The confirm is propagated only when a network client is active and the slot belongs to
        // this machine.
        if (confirmedReady && NetworkClient.active && playerSlot == GameSync.instance.localPlayerSlot) {
            GameSync.instance.localPlayerSync.PropagateLocalInput();
        }

        if (confirmedReady) {
            GameManager.mustFlushInput[playerSlot] = true;
        }
    }
    #endregion
}
