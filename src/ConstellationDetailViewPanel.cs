/*
 * Fills and runs the close-up panel for one constellation. SetConstellation resets scroll, traits,
 * portrait and icon, and decides from save data whether the constellation is locked. It then fills
 * either the saved hero's myth, portrait, upgrades and stats, or the static localized description
 * and icon. Update eases the text toward scrollOffset and reads cancel and confirm from the
 * interactor's player slot, or from the system player when there is no interactor. Both exits
 * clear the interactor, hide the panel and give input back to all players.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Rewired;

// Panel that appears when player looks at one a constellation
public class ConstellationDetailViewPanel : MonoBehaviour {

    const float minTextPos = 100f;
    public Text titleText;
    public Text mainText;
    public Image portraitImage;
    public GameObject IconGroup;
    public GameObject PortraitGroup;
    public Image IconImage;
    public TraitController[] traitControllers;
    public float maxTextPos = 500f;
    public DetailedStatsPanel statsPanel;
    public AbilityUpgradeDisplay upgradeDisplay;
    GameObject interactor;
    /// <summary>
    /// This is static, so the chosen constellation is shared by every instance and outlives closing
    /// the panel, and Update reads it on confirm.
    /// </summary>
    static Constellation selectedConstellation = null;

    public Button becomeHeroButton;

    /// <summary>
    /// scrollOffset is the target height of the main text, kept between minTextPos and maxTextPos,
    /// and scrollVelocity carries SmoothScroll's state across frames.
    /// </summary>
    float scrollOffset;
    float scrollVelocity;
    bool isLocked = true;

    public GameObject Interactor {
        get {
            return interactor;
        }
        set {
            interactor = value;
        }
    }

    public void SetConstellation(Constellation constellation) {
        if (constellation == null) {
            Debug.LogError("Insufficient data to properly fill the detail panel.");
        }
        selectedConstellation = constellation;

        portraitImage.gameObject.SetActive(false);
        PortraitGroup.SetActive(false);
        IconGroup.SetActive(false);
        mainText.transform.localPosition = new Vector3(mainText.transform.localPosition.x, minTextPos, mainText.transform.localPosition.z);
        scrollOffset = minTextPos;
        scrollVelocity = 0;

        foreach (TraitController tc in traitControllers) {
            tc.gameObject.SetActive(false);
        }
        MetaUnlockData mud = GameManager.Instance.EndGameManager.metaUnlockData;
        // Traits come from the dynamic constellation list, matched by meta flag. At most two slots
        // are filled, in order, and a null trait leaves its slot hidden.
        ConstellationData gameConstellation = mud.constellations.Find(x => x.flag == constellation.metaFlag);
        int index = 0;
        if (gameConstellation != null) {
            if (gameConstellation.traits != null) {
                for (; index < gameConstellation.traits.Length && index < 2; index++) {
                    if (gameConstellation.traits[index] != null) {
                        traitControllers[index].AssignTrait(new Trait(gameConstellation.traits[index]), ResourceLoader.Instance.traitSprites[gameConstellation.traits[index].spriteName]);
                        traitControllers[index].gameObject.SetActive(true);
                    }
                }
                for (; index < 2; index++) {
                    traitControllers[index].gameObject.SetActive(false);
                }
            }
        }

        // The constellation counts as unlocked when the save holds either constellation data for
        // this flag or, for a constellation without dynamic data, a meta event flag with its name.
        // Otherwise the panel shows the locked title and empty text.
        isLocked = !(SaveManager.Instance.msd.constellationData.ContainsKey(constellation.metaFlag) || (!constellation.hasDynamicData && SaveManager.Instance.msd.metaEventFlags.ContainsKey(constellation.metaFlag.ToString())));
        mainText.text = string.Empty;
        titleText.text = ScriptLocalization.Get("Title/Locked", false);

        upgradeDisplay.gameObject.SetActive(false);
        statsPanel.gameObject.SetActive(false);

        if (!isLocked) {

            // Localization keys are built from the flag name, with "_name" for the title and
            // "_desc" for static text.
            string cKeyBase = "Constellation/" + constellation.metaFlag.ToString();
            Debug.Log("Attempting to display: " + cKeyBase);

            titleText.text = ScriptLocalization.Get(cKeyBase + "_name", false);
            //Either get the data out of the save data

            if (constellation.hasDynamicData) {
                // For dynamic constellations, the myth text comes from the save entry instead of
                // localization.
                MetaSaveData.ConstellationData cData = SaveManager.Instance.msd.constellationData[constellation.metaFlag];
                mainText.text = cData.mythText;
                PlayerClassData pcData = PlayerManager.GetClassData(cData.playerClass);
                if (pcData != null) {
                    PortraitGroup.SetActive(true);
                    // The portrait is the saved class's pixel portrait in the saved colour
                    // palette, and its group only appears when class data is found.
                    portraitImage.sprite = pcData.paletteSwaps[cData.colorPalette].pixelPortrait;
                }
                portraitImage.gameObject.SetActive(true);

                //Only do this if we have upgrades
                upgradeDisplay.gameObject.SetActive(true);
                upgradeDisplay.SetAbilities(cData.playerSaveData);

                // Stats prefer the saved hero's bsd and fall back to the class defaults. With
                // neither, the stats panel gets a PlayerData whose stats are left as constructed.
                PlayerData fauxPlayerData = new PlayerData();
                if (cData.playerSaveData != null && cData.playerSaveData.bsd != null) {
                    fauxPlayerData.stats = cData.playerSaveData.bsd;
                } else {
                    if (pcData != null) {
                        fauxPlayerData.stats = pcData.stats;
                    }
                }
                statsPanel.ShowWindow(fauxPlayerData);

                becomeHeroButton.gameObject.SetActive(true);
                // Child images are tinted by hand to the button's normal colour so the whole
                // button matches its enabled look.
                foreach (Image colorImage in becomeHeroButton.GetComponentsInChildren<Image>()) {
                    colorImage.color = becomeHeroButton.colors.normalColor;
                }

                becomeHeroButton.interactable = true;
            } else {
                mainText.text = ScriptLocalization.Get(cKeyBase + "_desc", false);
                IconImage.sprite = constellation.staticIcon;
                IconGroup.SetActive(true);
                becomeHeroButton.gameObject.SetActive(false);
            }
        } else {
            // A locked hero constellation still shows the button, tinted to the disabled colour
            // and not interactable, while locked static ones hide it.
            if (constellation.hasDynamicData) {
                becomeHeroButton.gameObject.SetActive(true);
                foreach (Image colorImage in becomeHeroButton.GetComponentsInChildren<Image>()) {
                    colorImage.color = becomeHeroButton.colors.disabledColor;
                }
                becomeHeroButton.interactable = false;
            } else {
                becomeHeroButton.gameObject.SetActive(false);
            }
        }
    }

    private void Update() {
        UpdateSystemInput();
        Vector2 pos = mainText.transform.localPosition;
        pos.y = BasePanel.SmoothScroll(pos.y, scrollOffset, ref scrollVelocity);
        mainText.transform.localPosition = pos;

        // Player components number players from 1, so slot input uses playerNumber - 1. Without an
        // interactor, the system menu input is used.
        int playerNumber = 0;
        MenuInput menuInput = GameManager.GetSystemMenuInput();
        if (interactor != null) {
            PlayerControls component = interactor.GetComponent<PlayerControls>();
            if (component) {
                playerNumber = component.playerNumber - 1;
                menuInput = GameManager.GetPlayerSlotMenuInput(playerNumber);
            }
        }
        if (menuInput.Cancel) {
            CancelButtonPressed();
            // Records in GraveyardManager that the detail panel was cancelled this frame.
            GraveyardManager.detailPanelCanceledThisFrame = true;
        } else if (menuInput.Confirm) {
            // Confirm only revives a hero when the constellation has dynamic data and is unlocked.
            if (selectedConstellation.hasDynamicData) {
                if (!isLocked) {
                    BecomeHeroButtonPressed();
                }
            }
        }

    }

    /// <summary>
    /// Only dynamic constellations scroll, and only from system menu input. Up subtracts 40 from
    /// the target and Down adds 40, clamped to [minTextPos, maxTextPos]. From 100, Up keeps the
    /// target at 100, while Down moves it to 140, then 180, up to 500 by default.
    /// </summary>
    void UpdateSystemInput() {
        if (selectedConstellation == null) {
            return;
        }
        if (!selectedConstellation.hasDynamicData) {
            return;
        }
        Player systemPlayer = ReInput.players.GetSystemPlayer();
        MenuInput systemInput = GameManager.GetSystemMenuInput();
        float yAxis = (systemInput.Down ? -1 : 0) + (systemInput.Up ? 1 : 0);
        scrollOffset = Mathf.Clamp(scrollOffset + (yAxis * -1) * BasePanel.ScrollSpeed, minTextPos, maxTextPos);
    }

    public void BecomeHeroButtonPressed() {
        // Revival needs the interactor, so it is called before Interactor is cleared.
        GraveyardManager.Instance.ReviveHeroGhost(interactor, selectedConstellation.metaFlag);
        Interactor = null;
        gameObject.SetActive(false);
        PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
    }

    public void CancelButtonPressed() {
        Interactor = null;
        gameObject.SetActive(false);
        PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
    }
}
