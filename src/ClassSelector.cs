/*
 * Drives one player slot's column on the class selection screen: joining, choosing a class,
 * entering a name, picking a colour palette and confirming. It listens to ControllerManager slot
 * join and leave events and reads that slot's menu input each frame in Update. Navigation moves
 * between sections 1 to 4 (class, name, palette, confirm). Each change of state is reported to the
 * owning ClassSelectPanel, which counts joins and confirms to start or stop the countdown. The
 * fields tempPlayerName, classIndex, selectedPaletteIndex and slotIndex are what the panel reads
 * when it assigns character data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Rewired;



using UnityEngine.Networking;

using UnityEngine.EventSystems;

public class ClassSelector : MonoBehaviour, IScreen {

	public ClassSelectPanel csp;

	/// <summary>
	/// Stays at the class index first given in Initialize, even after classIndex is changed by
	/// scrolling, and is the index passed to the panel on quit.
	/// </summary>
	protected int csIndex;
	public GameObject joinGameMsg;
	public Image portrait;
	public Text inputTypeText;
	public Text className;
	public Text classType;
	public Text classDesc;
	public Image[] arrows;
	public Image PlayerNumberImage;
	public Image writeIcon;
	private bool editedName;

	public GameObject confirmButton;
	public GameObject readyText;

	public GameObject[] sections;
	private Selectable[] mouseButtons;
	public string tempPlayerName;
	private bool invalidInput;

	public int slotIndex;

	private int _classIndex;
    public int classIndex {
        get {
			return _classIndex;
		}
        set {
			_classIndex = value;
			Debug.Log("set classIndex to: " + _classIndex);
        }
    }

	private bool joined;

	protected bool confirmed;

	protected AudioBankManager abm;

	private Animator animator;

	public int selectedPaletteIndex;
	public Image characterSprite;

	private int skipFramesOfInput;

	public InputField playerName;
	protected bool editingPlayerName;

	/// <summary>
	/// Section 0 is the input type area and is not reachable by next or previous navigation, which
	/// wrap between 1 and 4.
	/// </summary>
	protected int sectionIndex = 1;

	public List<UI_PaletteColor> paletteColors = new List<UI_PaletteColor>();

	public Player RewiredPlayer { get; protected set; }

	public bool Joined {
		get {
			return joined;
		}
	}

	public bool Confirmed {
		get {
			return confirmed;
		}
	}

	private string imeText = "こんにちは";

	private void Start() {
		WasPlayerNameFocused = false;

		abm = GameManager.Instance.transform.Find("SFXManager").GetComponent<AudioBankManager>();
		animator = GetComponent<Animator>();
	}

	//Test methods for IScreen Stack
	public void Process(MenuStack stack) {
		Debug.Log("Processing");
	}
	
	/// <summary>
	/// Handlers are only added when a GameManager exists, while OnDisable always removes them;
	/// removing a handler that was never added does nothing.
	/// </summary>
	private void OnEnable() {
		if (GameManager.Instance != null) {
			ControllerManager.OnPlayerSlotJoined += OnPlayerSlotJoined;
			ControllerManager.OnPlayerSlotLeft += OnPlayerSlotLeft;
		}

		if (animator) {
			animator.SetBool("Visible", joined);
		}

		// Delayed so that the event system exists before the current section is selected.
		Invoke ("SelectCurrentIndex", 0.1f);
	}

	private void OnDisable() {
		ControllerManager.OnPlayerSlotJoined -= OnPlayerSlotJoined;
		ControllerManager.OnPlayerSlotLeft -= OnPlayerSlotLeft;
	}
	
	public void OnEnter() {
	}
	
	public void OnExit() {
	}

	/// <summary>
	/// Removes backslash, slash, percent sign and angle bracket characters from the typed name; the
	/// newName argument is not used, and the field text is changed in place.
	/// </summary>
	public void OnNameEntered(string newName) {
		playerName.text = playerName.text.Replace("\\", string.Empty);
		playerName.text = playerName.text.Replace("/", string.Empty);
		playerName.text = playerName.text.Replace("%", string.Empty);
        playerName.text = playerName.text.Replace("<", string.Empty);
        playerName.text = playerName.text.Replace(">", string.Empty);
	}
	
	private void OnPlayerSlotJoined(int playerSlot) {
		if (playerSlot == slotIndex) {
			OnPlayerJoin();
		}
	}

	/// <summary>
	/// The joined check keeps a leave event for an empty slot from running the quit steps.
	/// </summary>
	private void OnPlayerSlotLeft(int playerSlot) {
		if (joined && playerSlot == slotIndex) {
			OnPlayerQuit();
		}
	}

	private void SelectCurrentIndex() {
		ExecuteEvents.Execute(sections [sectionIndex], new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);
	}


	public virtual void Initialize(int playerSlot) {
		// With spawnSameClass every slot starts on class 1; otherwise slot n starts on class n.
		if (PlayerManager.Instance.spawnSameClass)
			classIndex = csIndex = 1;
		else
			classIndex = csIndex = playerSlot;

		slotIndex = playerSlot;

		// In solo debug mode, the first soloDebugSpawnCount selectors all read input from slot 0's
		// player, so one controller can drive several slots.
		if (PlayerManager.Instance.soloDebug && playerSlot < PlayerManager.Instance.soloDebugSpawnCount) {
			RewiredPlayer = PlayerManager.GetRawPlayerInSlot(0).player;
		}
		else {
			RewiredPlayer = PlayerManager.GetRawPlayerInSlot(slotIndex).player;
		}

		// Starts the selector unconfirmed, which also stops any running countdown on the panel.
		OnPlayerCancel();
	}

	/// <summary>
	/// Fills in the localized class texts and portrait. The default name is shown unless the player
	/// has already edited a name. Classes that are not available are drawn in translucent black,
	/// shown as ???, and cannot be confirmed.
	/// </summary>
	public virtual void ShowClass(PlayerClassData pcd) {
		className.text = I2.Loc.ScriptLocalization.Get("PlayerInfo/Player_Class_" + pcd.playerClass.ToString(), false);

		classType.text = I2.Loc.ScriptLocalization.Get("PlayerInfo/Player_Type_" + pcd.playerClass.ToString(), false);
		classDesc.text = I2.Loc.ScriptLocalization.Get("PlayerInfo/Player_Desc_" + pcd.playerClass.ToString(), false);

		if (!editedName) {
			playerName.text = tempPlayerName = I2.Loc.ScriptLocalization.Get("PlayerInfo/Player_DefaultName_" + PlayerManager.Instance.playerClassDataList[classIndex].name, false);
		}

		portrait.sprite = pcd.portrait;
		portrait.SetNativeSize();

		if (pcd.isAvailable) {
			characterSprite.color = Color.white;
			portrait.color = Color.white;
			confirmButton.GetComponent<Button>().interactable = true;
			confirmButton.GetComponent<Image>().color = Color.white;
		} else {
			characterSprite.color = new Color(0, 0, 0, 0.5f);
			portrait.color = new Color(0, 0, 0, 0.5f);
			confirmButton.GetComponent<Button>().interactable = false;
			confirmButton.GetComponent<Image>().color = Color.grey;
			className.text = "???";
			classType.text = "???";
			classDesc.text = string.Empty;

			if (!editedName) {
				playerName.text = tempPlayerName = "???";
			}
		}

		// Sections from the name section onward are shown only for an available class on a joined
		// slot, so a locked class hides name, palette and confirm.
		for (int i = PlayerNameSectionIndex; i < sections.Length; i++) {
			sections [i].SetActive(pcd.isAvailable && joined);
		}

		PlayerNumberImage.color = pcd.color;
		// Changing class resets the palette choice to the first palette.
		selectedPaletteIndex = 0;
		foreach (UI_PaletteColor ui_pc in paletteColors) {
			ui_pc.updateButton(pcd);
		}
	}
	
	protected virtual void Update() {
		//If there's no rewired player, it doesn't do anything
		if (RewiredPlayer == null)
			return;

		if (!joined) {
			return;
		}

		// OnPlayerJoin sets this to 2, so the press that joined the slot is not also read as a
		// menu action.
		if (skipFramesOfInput > 0) {
			skipFramesOfInput--;
			return;
		}

		// Block input if info panel is open.
		if (csp.infoPanel.activeSelf) {
			return;
		}

		inputTypeText.text = ControllerManager.GetControllerDescriptionForPlayerSlot(slotIndex);

		MenuInput input = GameManager.GetPlayerSlotMenuInput(slotIndex);

		// Editing starts as soon as the field gains focus. WasPlayerNameFocused then stays true
		// until a frame in which no editing is running.
		editingPlayerName |= IsPlayerNameFocused;
		WasPlayerNameFocused |= editingPlayerName;

		bool blocked = csp.blockedNames.ContainsKey(tempPlayerName);

		// A blocked name found while the field is or just was focused is replaced with the class
		// default, an error is shown, and the field is reopened for typing.
		if (WasPlayerNameFocused && blocked) {
			Debug.Log("Name unavailable: " + tempPlayerName);
			csp.ShowBlockedNameError();
			playerName.text = tempPlayerName = I2.Loc.ScriptLocalization.Get("PlayerInfo/Player_DefaultName_" + PlayerManager.Instance.playerClassDataList[classIndex].name, false);
			ActivateNameField();
			return;
		}

		if (editingPlayerName) {
			EditingPlayerNameUpdateInput(input);
		}
		else {

			WasPlayerNameFocused = false;

			// While another slot's name field is focused, this slot ignores navigation so that
			// typed keys do not move it.
			if (csp.IsAnyInputFieldFocused) {
				return;
			}
			

			switch (sectionIndex) {
			case 0:
				//Input Type Selection
				//Nothing really to do here right now
				break;
			case 1:
				//Class Selection
				if (input.Left) {
					OnClassSelect(-1f);
				}
				else if (input.Right) {
					OnClassSelect(1f);
				}
				else if (input.Confirm) {
					// Confirm on the class section only moves on if the class is available; the
					// early return keeps the same press from being read again below.
					if (PlayerManager.Instance.playerClassDataList[classIndex].isAvailable) {
						abm.Play("Confirm");
						OnNextSectionSelect();
					}
					return;
				}
				break;
			case 2:
				//Name Selection
				NameSectionUpdateInput(input);
				break;
			case 3:
				//Color Selection
				if (input.Left) {
					OnPaletteSelect(-1f);
				}
				else if (input.Right) {
					OnPaletteSelect(1f);
				}
				else if (input.Confirm) {
					abm.Play("Confirm");
					OnNextSectionSelect();
				}
				break;
			case 4:
				//Confirm
				if (confirmed) {
					if (input.Cancel) {
						OnPlayerCancel();
						abm.Play("Cancel");
					}
					else if (RewiredPlayer.controllers.hasMouse && RewiredPlayer.GetButtonDown("Mouse Right Click")) {
						OnPlayerCancel();
						abm.Play("Cancel");
						sectionIndex = 1;
						arrows [0].enabled = arrows [1].enabled = true;
					}

					return;
				}
				else {
					if (input.Confirm) {
						OnPlayerConfirm();
						abm.Play("Confirm");
					}
				}

				break;
			}

			// Up and down move between sections only for an available class, so a locked class
			// keeps the player on class selection.
			if (PlayerManager.Instance.playerClassDataList [classIndex].isAvailable) {
				if (sectionIndex == 0) {
					return;
				} else if (input.Down) {
					UIManager.PlayScrollSound();
					OnNextSectionSelect();
				} else if (input.Up) {
					UIManager.PlayScrollSound();
					OnPrevSectionSelect();
				}
			}

			if (input.Cancel) {
				abm.Play("Cancel");
				// Cancel steps back one section. On the class section it clears the slot's
				// controllers, and the resulting leave event calls OnPlayerQuit.
				if (sectionIndex > 1) {
					OnPrevSectionSelect();
				} else {
					ControllerManager.ClearControllersForPlayerSlot(slotIndex);
				}
			}
			
			
		}
	}

	public virtual void UpdatePalettes() {
		foreach (UI_PaletteColor ui_pc in paletteColors) {
			ui_pc.updateButton(PlayerManager.Instance.playerClassDataList[classIndex]);
		}
	}

	public virtual void OnInputSelect(float x) {
	}

	public virtual void OnClassSelect(float x) {
		UIManager.PlayScrollSound();
		// Values between -0.3 and 0.3 change nothing but still redraw the class. The index wraps:
		// with 4 classes, 3 plus 1 becomes 0 and 0 minus 1 becomes 3.
		if (x > 0.3f) {
			classIndex++;
			if (classIndex >= PlayerManager.Instance.playerClassDataList.Count){
				classIndex = 0;
			}
        } else if (x < -0.3f) {
			classIndex--;
			if (classIndex < 0) {
				classIndex = PlayerManager.Instance.playerClassDataList.Count-1;
			}
		}
		ShowClass(PlayerManager.Instance.playerClassDataList[classIndex]);
	}

	public virtual void OnPaletteSelect(float x) {
		if (x > 0) {
			selectedPaletteIndex++;
		} else {
			selectedPaletteIndex--;
		}

		// The highest palette index is 3, or 4 when the fifth palette entry is available. With a
		// maximum of 3, going up from 3 wraps to 0 and going down from 0 wraps to 3.
		int maxPalette = 3;
		if (paletteColors[4].isAvailable) {
			maxPalette = 4;
		}

		if (selectedPaletteIndex > maxPalette) {
			selectedPaletteIndex = 0;
		} else if (selectedPaletteIndex < 0) {
			selectedPaletteIndex = maxPalette;
		}

		UpdatePalettes();
	}

	/// <summary>
	/// Marks the slot ready and lets the panel check whether every joined player has confirmed.
	/// </summary>
	public virtual void OnPlayerConfirm() {
		confirmButton.GetComponent<CanvasGroup>().alpha = 0;
		readyText.SetActive(true);
		confirmed = true;
		csp.OnPlayerConfirm();
	}

	public void OnPlayerCancel() {
		confirmButton.GetComponent<CanvasGroup>().alpha = 1;
		readyText.SetActive(false);
		confirmed = false;
		csp.OnPlayerCancel();
	}

	/// <summary>
	/// The sections are shown here, and ShowClass then hides the later ones again if the class is
	/// unavailable.
	/// </summary>
	public virtual void OnPlayerJoin() {
		abm.Play("Confirm");

		joined = true;
		skipFramesOfInput = 2;

		portrait.gameObject.SetActive(true);
		foreach (GameObject g in sections) {
			g.SetActive(true);
		}
		joinGameMsg.SetActive(false);
		animator.SetBool("Visible", true);
		ExecuteEvents.Execute(sections [sectionIndex], new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);

		csp.OnPlayerJoin();
		ShowClass(PlayerManager.Instance.playerClassDataList[classIndex]);
	}

	/// <summary>
	/// Resets the slot to its unjoined look, clears any ready state and returns it to the class
	/// section. Its controllers are released before the panel is told.
	/// </summary>
	public virtual void OnPlayerQuit() {
		joined = false;
		animator.SetBool("Visible", false);
		portrait.gameObject.SetActive(false);
		foreach (GameObject g in sections) {
			if (g != null) {
				g.SetActive(false);
			}
		}
		joinGameMsg.SetActive(true);

		if (confirmed) {
			confirmButton.GetComponent<CanvasGroup>().alpha = 1;
			readyText.SetActive(false);
			confirmed = false;
		}
		sectionIndex = 1;
		arrows [0].enabled = arrows [1].enabled = true;

		ControllerManager.ClearControllersForPlayerSlot(slotIndex);
		csp.OnPlayerQuit(csIndex);
	}	

	/// <summary>
	/// Deselects the current section first so that only one section shows as selected; going past 4
	/// wraps to 1.
	/// </summary>
	protected virtual void OnNextSectionSelect() {
		ExecuteEvents.Execute(sections [sectionIndex], new BaseEventData(EventSystem.current), ExecuteEvents.deselectHandler);
		sectionIndex++;
		if (sectionIndex > 4) {
			sectionIndex = 1;
		}
		OnSectionSelect();
	}

	protected virtual void OnPrevSectionSelect() {
		ExecuteEvents.Execute(sections [sectionIndex], new BaseEventData(EventSystem.current), ExecuteEvents.deselectHandler);
		sectionIndex--;
		if (sectionIndex < 1) {
			sectionIndex = 4;
		}
		OnSectionSelect();
	}

	protected virtual void OnSectionSelect() {
		ExecuteEvents.Execute(sections [sectionIndex], new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);
		// The left and right arrows are only shown on the class section.
		arrows [0].enabled = arrows [1].enabled = (sectionIndex == 1) ? true : false;
	}

	public virtual void OnMouseJoin(int unused) {
		Debug.Log("OnMouseJoin " + slotIndex);
	}

	public void OnClassScrollButtonClick(float x) {
		Debug.Log("Scrolling!");
		OnClassSelect(x);
	}

	public void OnPaletteButtonClick(int id) {
		selectedPaletteIndex = id;
		UpdatePalettes();
	}

	/// <summary>
	/// A mouse confirm also jumps to the confirm section, so Update's confirmed branch handles the
	/// next cancel.
	/// </summary>
	public virtual void OnConfirmButtonClick() {
		OnPlayerConfirm();
		sectionIndex = 4;

		arrows[0].enabled = arrows[1].enabled = false;
	}

    protected virtual int PlayerNameSectionIndex {
        get {
            return 2;
        }
	}
	
	public string PlayerName {
		get {
			return playerName.text;
		}

		set {
			playerName.text = value;
		}
	}

	public bool IsPlayerNameFocused {
		get {
			return playerName.gameObject.activeInHierarchy && playerName.isFocused;
		}
	}

	/// <summary>
	/// Set while a name edit is running, and cleared in the first Update pass with no edit, which
	/// gives other code one extra frame in which to see the focus.
	/// </summary>
	public bool WasPlayerNameFocused { get; protected set; }

    /// <summary>
    /// Ends editing when the field loses focus or cancel is pressed, and locks the field again.
    /// </summary>
    protected virtual void EditingPlayerNameUpdateInput(MenuInput input) {
        if (!IsPlayerNameFocused || input.Cancel) {
            playerName.DeactivateInputField();
            playerName.interactable = false;  // fix new player join bug
            editingPlayerName = false;
            abm.Play("Confirm");
            // The new text is kept only if it is not empty and either a name was already edited or
            // it differs from the current name. With the default name unchanged and no earlier
            // edit, the text is reverted and editedName stays false.
            bool validName = !string.IsNullOrEmpty(playerName.text) && (editedName || tempPlayerName != playerName.text);
            editedName |= validName;
            if (validName) {
                Debug.LogWarning("ClassSelector name submit: " + playerName.text);
                tempPlayerName = playerName.text;
            } else {
                Debug.LogWarning("ClassSelector name revert from " + playerName.text);
                playerName.text = tempPlayerName;
            }
        }
    }

    protected void NameSectionUpdateInput(MenuInput input) {
        // The Skill button opens the name field for typing; confirm skips past the name section.
        if (RewiredPlayer.GetButtonDown("Skill")) {
            ActivateNameField();
        } else if (input.Confirm) {
			OnNextSectionSelect();
        }
    }

    /// <summary>
    /// Moves selection to the name section and then makes the field interactable and focused, which
    /// Update then picks up as editing.
    /// </summary>
    protected virtual void ActivateNameField() {
        Debug.LogWarning("ClassSelector.ActivateNameField ()");
        ExecuteEvents.Execute(sections [sectionIndex], new BaseEventData(EventSystem.current), ExecuteEvents.deselectHandler);
        sectionIndex = PlayerNameSectionIndex;
        OnSectionSelect();
		playerName.interactable = true;
		playerName.ActivateInputField();
    }
}
