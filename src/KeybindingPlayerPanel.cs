/*
 * Runs one player's keybinding panel for the Rewired player in its slot. It works out whether that
 * player uses keyboard and mouse, keyboard alone or a gamepad, enables the matching controller
 * maps and fills the selector rows with the current bindings. ShowWindow assigns the player and
 * listens for slot joins, and StartEdit enters edit mode, where UpdateSystemInput moves the
 * selector. A confirm on a row calls OnKeyBindStart to begin polling, and later UpdateSystemInput
 * calls poll the device until RebindInput swaps the binding. Click handlers only set queue flags,
 * which the next edit-mode UpdateSystemInput call acts on.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using I2.Loc;

public class KeybindingPlayerPanel : BasePanel 
{
    /// <summary>
    /// One-based player number; every slot lookup in this class uses playerNumber - 1.
    /// </summary>
    [SerializeField]
    private int playerNumber = 1;
	/// <summary>
	/// True from OnKeyBindStart until a rebind attempt finishes or the player cancels; while true,
	/// UpdateSystemInput polls devices instead of navigating, and hover and press handlers ignore
	/// input.
	/// </summary>
	public bool IsPolling { get; private set; }
	private Player player;

	[SerializeField]
	private KeyBindingPanel kbp;
	[SerializeField]
	private RectTransform buttonParent;
	[SerializeField]
	private Text playerLabel;

	[SerializeField]
	private GameObject noControllersObject;

	public RectTransform playerSelectHighlight;
	public RectTransform highlightLeftArrow;
	public RectTransform highlightRightArrow;
	/// <summary>
	/// selectorBackgroundTransform is moved onto the current button by UpdateSelector, and its y
	/// position also drives scrolling in UpdatePanel.
	/// </summary>
	public RectTransform selectorTransform;
	public RectTransform selectorBackgroundTransform;
	/// <summary>
	/// Rows 0 to 8 follow the order of bindableActions and rows 9 to 12 are the movement rows; row
	/// i is reached at systemPlayerIndex i + 1, because index 0 is the input-type selector.
	/// </summary>
	public List<OptionsKeybindingSelector> keybindingSelectors = new List<OptionsKeybindingSelector>();

	public RectTransform blocker;
	public RectTransform scrollParent;

	/// <summary>
	/// Set by UpdateKeybinding: false for a gamepad and true for keyboard layouts, which show the
	/// four extra movement rows.
	/// </summary>
	private bool enableScrolling;
	private Vector3 scrollVelocity = Vector3.zero;
	/// <summary>
	/// Latch that gates OnTypeChanged: it opens only while a device is in use and mouse button 0 is
	/// up, and OnTypeChanged closes it again, so one held click acts once.
	/// </summary>
	private bool canPressInput;
	public bool isBeingEdited;
	private bool isMouseBound;

	/// <summary>
	/// Set by the click handlers and cleared at the end of each edit-mode, non-polling
	/// UpdateSystemInput call, so a click is acted on once.
	/// </summary>
	private bool queueEdit;
	private bool queueDefault;
	private bool queueClose;

	/// <summary>
	/// Row being rebound, set in OnKeyBindStart and again in RebindInput.
	/// </summary>
	OptionsKeybindingSelector keybindSelector;
	/// <summary>
	/// The chosen enabled keyboard or joystick map, set by UpdateKeybinding and by the Poll
	/// methods; new non-mouse bindings are created in it.
	/// </summary>
	ControllerMap controllerMap;
	/// <summary>
	/// Mouse map used alongside the keyboard one when the player has a mouse.
	/// </summary>
	ControllerMap mouseMap;

	/// <summary>
	/// Action id and pole captured by OnKeyBindStart, used to build the ElementAssignment once a
	/// poll succeeds.
	/// </summary>
	int pollingActionId;
	Pole pollingAxisContribution;

	ActionElementMap[] aems;

	/// <summary>
	/// These starting entries are replaced by RefreshInputText, which leaves exactly one localized
	/// entry.
	/// </summary>
	List<string> inputTypeTexts = new List<string>{
		"None",
		"KB and Mouse",
		"Keyboard",
		"Controller 1",
		"Controller 2",
		"Controller 3",
		"Controller 4",
	};

	/// <summary>
	/// Actions whose bindings on an element may be pushed off when another action of the same
	/// category is bound to that element; any other action already on the element blocks the
	/// rebind.
	/// </summary>
	readonly List<string> bindableActions = new List<string>{
		"Confirm",
		"Cancel",
		"PlayerMenu",
		"MiniMap",
		"Attack",
		"Skill",
		"Defend",
		"Cheer",
		"Dance"};


	//Keyboard bindable actions that you should not be able to bind to controllers
	readonly List<string> kbExtraBindableActions = new List<string>
	{
		"Move X",
		"Move Y"
	};

	/// <summary>
	/// Empty override, so the base Awake is not called.
	/// </summary>
	protected override void Awake()
	{
	}

	void Update()
	{
		
		UpdatePanel();
	}

	bool UsingSomething
	{
		get
		{
			return UsingGamepad || UsingMouse || UsingKeyboard;
		}
	}

	/// <summary>
	/// True when any joystick map of this player is enabled; every check in this class that tests
	/// devices in order tests this first, so a gamepad wins over keyboard.
	/// </summary>
	bool UsingGamepad
	{
		get 
		{
			if (player == null)
				return false;
			IEnumerable<ControllerMap> maps = player.controllers.maps.GetAllMaps(ControllerType.Joystick);
			foreach(ControllerMap m in maps)
			{
				if(m.enabled)
				{
					return true;
				}
			}
			return false;
		}
	}

	bool UsingMouse
	{
		get
		{
			return player != null && player.controllers.hasMouse;
		}
	}

	/// <summary>
	/// Excludes the mouse case so that keyboard-only and keyboard-and-mouse are told apart.
	/// </summary>
	bool UsingKeyboard
	{
		get
		{
			if (player == null || UsingMouse)
				return false;
			IEnumerable<ControllerMap> maps = player.controllers.maps.GetAllMaps(ControllerType.Keyboard);
			foreach(ControllerMap m in maps)
			{
				if(m.enabled)
				{
					return true;
				}
			}
			return false;
		}
	}

	void UpdatePanel()
	{
		// Outside edit mode the selection snaps back to the input-type selector.
		if (!isBeingEdited && systemPlayerIndex != 0)
		{
			systemPlayerIndex = 0;
			UpdateSelector();
		}

		Vector2 pos = selectorBackgroundTransform.anchoredPosition;
		Vector2 scrollPos = new Vector2(pos.x, 0f);
		
		if (enableScrolling)
		{
			// Scroll offset grows as the selector moves down. For example, with 13 rows and the
			// selector at y = -650, the offset is 650 * 2 / 13 = 100; a positive y clamps to 0.
			scrollPos.y = Mathf.Max(0, -pos.y * 2 / keybindingSelectors.Count);
		}

		// Eases toward the target over roughly 0.1 s, with scrollVelocity carrying speed between
		// frames.
		scrollParent.anchoredPosition = Vector3.SmoothDamp(scrollParent.anchoredPosition, scrollPos, ref scrollVelocity, .1f);



		// canPressInput closes when no device is in use and reopens only once mouse button 0 is
		// released.
		if(!UsingSomething)
			canPressInput = false;
		if(UsingSomething && ReInput.controllers.Mouse.GetButton(0) == false)
		{
			canPressInput = true;
		}

	}

	public void OnSelect()
	{
		highlightLeftArrow.gameObject.SetActive(true);
		highlightRightArrow.gameObject.SetActive(true);
        playerSelectHighlight.gameObject.SetActive(true);
	}

	public void OnDeselect()
	{
		highlightLeftArrow.gameObject.SetActive(false);
		highlightRightArrow.gameObject.SetActive(false);
		playerSelectHighlight.gameObject.SetActive(false);
	}

	/// <summary>
	/// Picks one label in priority order (mouse, keyboard, gamepad). For an empty slot it shows
	/// "None" when new players are not allowed and the slot is not playing, and otherwise the join
	/// prompt.
	/// </summary>
	void RefreshInputText()
	{
		inputTypeTexts.Clear();
		if (UsingMouse)
		{
			inputTypeTexts.Add(ScriptLocalization.Get("Keybinding/KeyboardMouse"));
		}
		else if (UsingKeyboard)
		{
			inputTypeTexts.Add(ScriptLocalization.Get("Keybinding/Keyboard"));
		}
		else if (UsingGamepad)
		{
			inputTypeTexts.Add(ScriptLocalization.Get("Keybinding/Controller"));
		}
		else if ((!ControllerManager.AllowNewPlayers && !PlayerManager.GetRawPlayerInSlot(playerNumber - 1).playing))
		{
			inputTypeTexts.Add(ScriptLocalization.Get("Keybinding/None"));
		}
		else
		{
			inputTypeTexts.Add(ScriptLocalization.Get("Title/Join Game"));
		}

		
		((OptionsScrollingSelector)animatedButtons[0]).UpdateOptions(inputTypeTexts, 0);
	}

    public override void ShowWindow()
	{

		//Assign player
		player = PlayerManager.GetRawPlayerInSlot(playerNumber - 1).player;

		gameObject.SetActive(true);
		playerLabel.text = ScriptLocalization.Get("Keybinding/Player") + " " + playerNumber;

		bool isTitleScreen = GameManager.lastLoadedLevel == "TitleScreen";
		// Outside the title screen a slot with no player closes the panel instead of showing it.
		if (isTitleScreen == false && PlayerManager.GetPlayerInSlot(playerNumber - 1) == null)
		{
			CloseWindow();
		}
		else
		{
			playerSelectHighlight.gameObject.SetActive(false);
			animatedButtons[animatedButtons.Count - 1].OnReset();
			RefreshInputText();
			LoadPlayerKeyBinding();
			// Removing before adding keeps repeated ShowWindow calls from stacking duplicate
			// handlers.
			ControllerManager.OnPlayerSlotJoined -= TitlePlayerSlotJoin;
			ControllerManager.OnPlayerSlotJoined += TitlePlayerSlotJoin;

		}
	}

	/// <summary>
	/// The slot argument is zero-based, hence the + 1.
	/// </summary>
	void TitlePlayerSlotJoin(int slot)
	{
		if(playerNumber == slot + 1)
		{
			RefreshInputText();
			LoadPlayerKeyBinding();
		}
	}

	/// <summary>
	/// The join handler is always removed. While editing and not polling, closing only leaves edit
	/// mode; in every other case, including mid-poll, the base close runs.
	/// </summary>
	public override void CloseWindow()
	{
		ControllerManager.OnPlayerSlotJoined -= TitlePlayerSlotJoin;

		if (isBeingEdited && !IsPolling)
		{
			FinishEdit();
		}
		else
		{
			base.CloseWindow();
		}
	}

	public void StartEdit()
	{
		isBeingEdited = true;

		//Reset the index to the top when we hover over a different player
		for (int i = 0; i < playerButtonIndex.Length; i++)
		{
			playerButtonIndex[i] = 0;
		}

		UpdateSelector();
		selectorBackgroundTransform.gameObject.SetActive(true);
		highlightLeftArrow.gameObject.SetActive(false);
		highlightRightArrow.gameObject.SetActive(false);
		blocker.gameObject.SetActive(true);

		// Only logs; edit mode is still entered without a player.
		if (player == null)
		{
			Debug.LogError("Player " + playerNumber + " could not be found.");
		}
	}

	/// <summary>
	/// Reports the player number to kbp after hiding the edit-mode selector and blocker.
	/// </summary>
	void FinishEdit()
	{
		isBeingEdited = false;
		kbp.OnEditFinished(playerNumber);

		highlightLeftArrow.gameObject.SetActive(true);
		highlightRightArrow.gameObject.SetActive(true);

		selectorBackgroundTransform.gameObject.SetActive(false);
		blocker.gameObject.SetActive(false);
	}

	public void OnControllerDisconnected()
	{
		DeactivateKeybinding();
		if(noControllersObject)
		{
			noControllersObject.gameObject.SetActive(true);
		}

	}

	/// <summary>
	/// Does nothing outside edit mode. While polling, the device is polled and a system Cancel ends
	/// polling without changing bindings; otherwise navigation, confirm, cancel and reset are
	/// handled.
	/// </summary>
	public override void UpdateSystemInput()
	{
		if(isBeingEdited)
		{
			Player systemPlayer = ReInput.players.SystemPlayer;
			MenuInput systemMenuInput = GameManager.GetSystemMenuInput();

			if (IsPolling)
			{
				// Keyboard and mouse polls both keys and mouse buttons; a gamepad is checked
				// first.
				if(UsingGamepad)
				{
					PollControllerInput(player);
				}
				else if(UsingMouse)
				{
					PollKeyboardInput(player);
					PollMouseInput(player);
				}
				else if(UsingKeyboard)
				{
					PollKeyboardInput(player);
				}

				if (IsPolling == true && systemMenuInput.Cancel)
				{
					IsPolling = false;
					keybindSelector.OnPollingEnd();
				}
			}
			else if(isBeingEdited)
			{
				// Up while already on the input-type selector queues a close, handled below like
				// Cancel. The index is read before base.UpdateSystemInput can move it.
				if(systemMenuInput.Up)
				{
					if(systemPlayerIndex == 0)
						queueClose = true;
				}
				base.UpdateSystemInput();
				UpdateSelector();

				// On a binding row, confirm starts polling; on the input-type selector, it cycles
				// the choice by one step.
				if (systemMenuInput.Confirm || queueEdit)
				{
					Debug.Log("Confirm pressed");
					if(systemPlayerIndex > 0 && systemPlayerIndex < animatedButtons.Count)
						OnKeyBindStart();
					else if (systemPlayerIndex == 0)
					{
						((OptionsScrollingSelector)animatedButtons[systemPlayerIndex]).OnScroll(1);
					}
				}
				else if (systemMenuInput.Cancel || queueClose)
				{
					Debug.Log("Cancel pressed");
					FinishEdit();

				}
				else if (systemPlayer.GetButtonDown("Reset") || queueDefault)
				{
					// Restores Rewired default maps for the current map's type, and for keyboard
					// also the mouse defaults, then reloads the rows and clears the current
					// button's confirmation entries.
					if (player != null && controllerMap != null)
					{
						player.controllers.maps.LoadDefaultMaps(controllerMap.controllerType);

						if(controllerMap.controllerType == ControllerType.Keyboard)
						{
							//Also load mouse ones
							player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
						}
						LoadPlayerKeyBinding();
						animatedButtons[systemPlayerIndex].playerConfirmation.Clear();
					}
				}					
				// Flags set while not editing or while polling stay set until this branch next
				// runs.
				queueEdit = false;
				queueDefault = false;
				queueClose = false;
			}
		}
	}

	void UpdateSelector()
	{	
		// Moves the selector background onto the button at systemPlayerIndex.
		Vector2 pos = animatedButtons[systemPlayerIndex].GetComponent<RectTransform>().anchoredPosition;
		selectorBackgroundTransform.anchoredPosition = pos;
	}

	void DeactivateKeybinding()
	{
		Debug.Log("Deactivating");
		for (int i = 0; i < keybindingSelectors.Count; i++)
		{
			keybindingSelectors[i].gameObject.SetActive(false);
		}
	}

	public void OnClickEdit(){
		queueEdit = true;
	}

	public void OnClickDefault(){
		queueDefault = true;
	}

	public void OnClickClose(){
		queueClose = true;
	}


	/// <summary>
	/// A press works like a hover followed by a confirm, but only in edit mode and not while
	/// polling.
	/// </summary>
	public void OnKeyBindPressed(int index)
	{
		if(!isBeingEdited || IsPolling)
			return;
		OnKeyBindHover(index);
		OnKeyBindStart();
	}

	public void OnKeyBindHover(int index)
	{
		if(!isBeingEdited || IsPolling)
			return;
		systemPlayerIndex = index;
		UpdateSelector();
	}

	/// <summary>
	/// Clears the slot's controllers, then rebuilds the label and rows. canPressInput is cleared so
	/// that a further change waits for the mouse button to be released.
	/// </summary>
	public void OnTypeChanged(int x)
	{
		//Rejoin/clear players here
		if(canPressInput)
		{
			ControllerManager.ClearControllersForPlayerSlot(playerNumber-1);

			RefreshInputText();

			LoadPlayerKeyBinding();
			canPressInput = false;
		}
	}

	public void OnTypeHover()
	{
		if(!isBeingEdited || IsPolling)
			return;
		systemPlayerIndex = 0;
		UpdateSelector();
	}




	/// <summary>
	/// Takes the mouse map and the first enabled keyboard map, then checks for a mouse button press
	/// this frame; a hit is rebound with the pole reported by the poll.
	/// </summary>
	void PollMouseInput(Player player)
	{

		mouseMap = player.controllers.maps.GetMap(ControllerType.Mouse, 0, 0, 0);
		
		foreach(ControllerMap m in player.controllers.maps.GetMaps(ControllerType.Keyboard, 0))
		{
			if (m.enabled)
			{
				controllerMap = m;
				break;
			}
		}

		var poll = ReInput.controllers.Mouse.PollForFirstButtonDown();
		if (poll.success)
		{
			ElementAssignment ea = new ElementAssignment(poll.elementIdentifierId, pollingActionId, poll.axisPole);
			RebindInput(poll, ea);

			keybindSelector.OnPollingEnd();
		}
	}
	/// <summary>
	/// The keyboard assignment uses the row's pole from OnKeyBindStart, so a key for Move Down or
	/// Move Left lands on the negative side of its axis.
	/// </summary>
	void PollKeyboardInput(Player player)
	{
		foreach(ControllerMap m in player.controllers.maps.GetMaps(ControllerType.Keyboard, 0))
		{
			if(m.enabled)
			{
				controllerMap = m;
				break;
			}
		}

		// Only logs; if no enabled keyboard map is found, controllerMap keeps its earlier value.
		if(controllerMap == null)
		{
			Debug.LogError("No controller detected");
		}


		var poll = ReInput.controllers.Keyboard.PollForFirstKeyDown();
		if (poll.success)
		{
			ElementAssignment ea = new ElementAssignment(poll.keyboardKey, ModifierKeyFlags.None, pollingActionId, pollingAxisContribution);

			Debug.Log("Keyboard map id: " + ea.elementMapId + " key " + poll.keyboardKey);
			RebindInput(poll, ea);
			keybindSelector.OnPollingEnd();
		}
	}
	/// <summary>
	/// Checks buttons on the player's first joystick and falls back to axes only when no button was
	/// pressed. A button hit keeps the poll's pole, while an axis hit is built without one.
	/// </summary>
	void PollControllerInput(Player player)
	{
		foreach(ControllerMap m in player.controllers.maps.GetAllMaps(ControllerType.Joystick))
		{
			if (m.enabled)
			{
				controllerMap = m;
				break;
			}
		}

		var poll = player.controllers.Joysticks[0].PollForFirstButtonDown();
		bool pollingAxis = false;
		if (!poll.success)
		{
			pollingAxis = true;
			poll = player.controllers.Joysticks[0].PollForFirstAxis();
		}

		if (poll.success)
		{
			ElementAssignment ea;
			if(pollingAxis)
				ea = new ElementAssignment(poll.elementIdentifierId, pollingActionId, false);
			else
				ea = new ElementAssignment(poll.elementIdentifierId, pollingActionId, poll.axisPole);
			
			RebindInput(poll, ea);
			keybindSelector.OnPollingEnd();
		}
	}

	bool AreActionsSameCategory(int actionId1, int actionId2)
	{
		// Categories come from Rewired's action definitions looked up by id.
		int actionCategory1 = ReInput.mapping.GetAction(actionId1).categoryId;
		int actionCategory2 = ReInput.mapping.GetAction(actionId2).categoryId;
		return actionCategory1 == actionCategory2; 
	}

	/// <summary>
	/// True when the element is already bound to another action of the same category that may not
	/// be displaced. "Move X" and "Move Y" may be displaced only when no gamepad is in use; for
	/// example, a key on Move X blocks nothing on keyboard, but the same clash on a gamepad does.
	/// </summary>
	bool HasUnbindableElementConflictsInSameCategory(ControllerMap map, string elementIdentifierName, int actionId)
	{
		foreach (ActionElementMap aem in map.AllMaps)
		{
			Debug.LogWarning("Checking aem " + aem.elementIdentifierName + " " +ReInput.mapping.GetAction(aem.actionId).name);
			if (aem.elementIdentifierName == elementIdentifierName && AreActionsSameCategory(aem.actionId, actionId))
			{
				Debug.LogWarning("Checking against conflict " + aem.elementIdentifierName + " " +ReInput.mapping.GetAction(aem.actionId).name);
				string name = ReInput.mapping.GetAction(aem.actionId).name;
				if (!bindableActions.Contains(name) &&
					(UsingGamepad || !kbExtraBindableActions.Contains(name)))
					
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Ids are collected first and deleted afterwards, so the map's element maps are not changed
	/// while they are being enumerated.
	/// </summary>
	void RemoveMapsForElementInSameCategory(ControllerMap map, string elementIdentifierName, int actionId)
	{
		List<int> aemList = new List<int>();
		foreach (ActionElementMap aem in map.AllMaps)
		{
			if (aem.elementIdentifierName == elementIdentifierName && AreActionsSameCategory(aem.actionId, actionId))
			{
				Debug.LogWarning("Removing soft conflict " + aem.elementIdentifierName + " " +ReInput.mapping.GetAction(aem.actionId).name);
				aemList.Add(aem.id);
			}
		}
		foreach(var toDelete in aemList)
		{
			map.DeleteElementMap(toDelete);
		}
	}

	/// <summary>
	/// With usePole false every binding of the action goes; otherwise only those on the given pole,
	/// so rebinding Move Down leaves the Move Up key in place.
	/// </summary>
	void DeleteElementMapsWithAction(ControllerMap map, int actionId, bool usePole, Pole pole)
	{
		List<int> aemList = new List<int>();
		ActionElementMap[] aems = map.GetElementMapsWithAction(actionId);
		if (aems != null)
		{
			foreach (ActionElementMap aem in aems)
			{
				if (!usePole || pole == aem.axisContribution)
				{
					aemList.Add(aem.id);
				}
			}
			foreach(var toDelete in aemList)
			{
				map.DeleteElementMap(toDelete);
			}
		}
	}

	/// <summary>
	/// Steps in order: abort if a protected action holds the element; delete the action's old
	/// bindings; clear other same-category actions from the element; create the new binding in the
	/// mouse map for a mouse hit, otherwise in controllerMap.
	/// </summary>
	void RebindInput(ControllerPollingInfo poll, ElementAssignment ea)
	{
		Debug.LogError("RebindInput to " + poll.elementIdentifierName);
		// Rows are offset by one from the menu index, so systemPlayerIndex 1 is row 0.
		keybindSelector = keybindingSelectors[systemPlayerIndex-1];
		if (HasUnbindableElementConflictsInSameCategory(controllerMap, poll.elementIdentifierName, ea.actionId) ||
			(UsingMouse && HasUnbindableElementConflictsInSameCategory(mouseMap, poll.elementIdentifierName, ea.actionId)))
		{
			IsPolling = false;
			return;
		}

		// Full-range axis assignments replace the action on both poles; half-axis ones only on
		// their own pole, which defaults to Positive.
		bool usePole = ea.axisRange != AxisRange.Full;
		Pole pole = usePole ? ea.axisContribution : Pole.Positive;

		DeleteElementMapsWithAction(controllerMap, ea.actionId, usePole, pole);
		if (UsingMouse)
		{
			DeleteElementMapsWithAction(mouseMap, ea.actionId, usePole, pole);
		}

		RemoveMapsForElementInSameCategory(controllerMap, poll.elementIdentifierName, ea.actionId);
		if (UsingMouse)
		{
			RemoveMapsForElementInSameCategory(mouseMap, poll.elementIdentifierName, ea.actionId);
		}
		bool success = false;
		if (poll.controllerType == ControllerType.Mouse)
		{
			success = mouseMap.CreateElementMap(ea);
		}
		else
		{
			success = controllerMap.CreateElementMap(ea);
		}

		// On failure the rows are not reloaded, but polling still ends below.
		if (success)
		{
			LoadPlayerKeyBinding();
			keybindSelector.OnPollingEnd();
		}
		IsPolling = false;
	}

	
	/// <summary>
	/// Shows the rows when the slot uses any device, otherwise hides them and shows the
	/// no-controllers object; an empty slot changes nothing.
	/// </summary>
	void LoadPlayerKeyBinding()
	{
		PlayerData rawPlayer = PlayerManager.GetRawPlayerInSlot(playerNumber - 1);
		if (rawPlayer == null)
		{
			return;
		}
		Debug.Log("Loading keybinding for player " + rawPlayer.playerNumber);

		if (UsingGamepad || UsingMouse || UsingKeyboard)
		{
			UpdateKeybinding();					
			noControllersObject.gameObject.SetActive(false);
		}
		else
		{
			DeactivateKeybinding();
			noControllersObject.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Enables only the maps for the current device and picks controllerMap and activeMap. With a
	/// mouse, the first keyboard map and all mouse maps are enabled. Keyboard alone enables only
	/// the second keyboard map. For a gamepad, every joystick map is enabled and the last one
	/// becomes controllerMap.
	/// </summary>
	void UpdateKeybinding()
	{
		ControllerMap activeMap = null;


		int enabledMapCount = 0;


		var mapHelper = PlayerManager.GetRawPlayerInSlot(playerNumber - 1).player.controllers.maps;
		if (UsingMouse)
		{
			foreach(ControllerMap map in mapHelper.GetAllMaps())
			{
				if(map.controllerType == ControllerType.Keyboard)
				{
					if(enabledMapCount == 0)
					{
						controllerMap = map;
						controllerMap.enabled = true;
						Debug.Log("Activating " + map.layoutId);
					}
					else
					{
						Debug.Log("Deactivating " + map.layoutId);
						map.enabled = false;
						continue;
					}
					enabledMapCount++;
				}
				else if(map.controllerType == ControllerType.Mouse)
				{
					map.enabled = true;
					mouseMap = map;
				}
				else
				{
					map.enabled = false;
				}
			}
			activeMap = controllerMap;
		}
		else if(UsingKeyboard)
		{
			foreach(ControllerMap map in mapHelper.GetAllMaps())
			{
				if(map.controllerType == ControllerType.Keyboard)
				{
					if(enabledMapCount > 1)
					{
						map.enabled = false;//turn off sublayouts
						continue;
					}
					else if(enabledMapCount == 1)
					{
						controllerMap = map;
						map.enabled = true;
						Debug.Log("Activating " + map.layoutId);
					}
					else
					{
						map.enabled = false;
						Debug.Log("Deactivating " + map.layoutId);
					}
					enabledMapCount++;
				}
				else
				{
					map.enabled = false;
				}
			}

			activeMap = controllerMap;
		}
		else if(UsingGamepad)
		{
			Debug.Log("Remapping");
			foreach(ControllerMap map in  mapHelper.GetAllMaps())
			{
				Debug.Log(map.controllerType);
				if (map.controllerType == ControllerType.Joystick)
				{
					Debug.Log("enabled a controller map");
					controllerMap = map;
					activeMap = controllerMap;
					map.enabled = true;
				}
				else
				{
					Debug.Log("disabled a controller map");
					map.enabled = false;
				}
			}
		}
		if (controllerMap != null)
		{
			controllerMap.enabled = true;
			Debug.Log ("Controller type: " + activeMap.controllerType);
		}
		// Every row is shown and its sprite cleared before being filled again.
		for (int i = 0; i < keybindingSelectors.Count; i++)
		{
			keybindingSelectors[i].gameObject.SetActive(true);
			keybindingSelectors[i].ClearSprite();
		}

		// Rows are filled from the mouse map first and then from activeMap, so the keyboard call
		// for the same row can replace the mouse text.
		if(UsingMouse)
		{
			UpdateKeybindingSelector(mouseMap, "Confirm", ScriptLocalization.Get("Keybinding/Confirm"), KeyBindType.Normal, keybindingSelectors[0]);
			UpdateKeybindingSelector(mouseMap, "Cancel", ScriptLocalization.Get("Keybinding/Cancel"), KeyBindType.Normal, keybindingSelectors[1]);
			UpdateKeybindingSelector(mouseMap, "PlayerMenu", ScriptLocalization.Get("Keybinding/PlayerMenu"), KeyBindType.Normal, keybindingSelectors[2]);
			UpdateKeybindingSelector(mouseMap, "MiniMap", ScriptLocalization.Get("Keybinding/MiniMap"), KeyBindType.Normal, keybindingSelectors[3]);
			UpdateKeybindingSelector(mouseMap, "Attack", ScriptLocalization.Get("Keybinding/Attack"), KeyBindType.Normal, keybindingSelectors[4]);
			UpdateKeybindingSelector(mouseMap, "Skill", ScriptLocalization.Get("Keybinding/Special"), KeyBindType.Normal, keybindingSelectors[5]);
			UpdateKeybindingSelector(mouseMap, "Defend", ScriptLocalization.Get("Keybinding/Mobility"), KeyBindType.Normal, keybindingSelectors[6]);
			UpdateKeybindingSelector(mouseMap, "Cheer", ScriptLocalization.Get("Keybinding/Cheer"), KeyBindType.Normal, keybindingSelectors[7]);
			UpdateKeybindingSelector(mouseMap, "Dance", ScriptLocalization.Get("Keybinding/Dance"), KeyBindType.Normal, keybindingSelectors[8]);
		}

		UpdateKeybindingSelector(activeMap, "Confirm", ScriptLocalization.Get("Keybinding/Confirm"), KeyBindType.Normal, keybindingSelectors[0]);
		UpdateKeybindingSelector(activeMap, "Cancel", ScriptLocalization.Get("Keybinding/Cancel"), KeyBindType.Normal, keybindingSelectors[1]);
		UpdateKeybindingSelector(activeMap, "PlayerMenu", ScriptLocalization.Get("Keybinding/PlayerMenu"), KeyBindType.Normal, keybindingSelectors[2]);
		UpdateKeybindingSelector(activeMap, "MiniMap", ScriptLocalization.Get("Keybinding/MiniMap"), KeyBindType.Normal, keybindingSelectors[3]);
		UpdateKeybindingSelector(activeMap, "Attack", ScriptLocalization.Get("Keybinding/Attack"), KeyBindType.Normal, keybindingSelectors[4]);
		UpdateKeybindingSelector(activeMap, "Skill", ScriptLocalization.Get("Keybinding/Special"), KeyBindType.Normal, keybindingSelectors[5]);
		UpdateKeybindingSelector(activeMap, "Defend", ScriptLocalization.Get("Keybinding/Mobility"), KeyBindType.Normal, keybindingSelectors[6]);
		UpdateKeybindingSelector(activeMap, "Cheer", ScriptLocalization.Get("Keybinding/Cheer"), KeyBindType.Normal, keybindingSelectors[7]);
		UpdateKeybindingSelector(activeMap, "Dance", ScriptLocalization.Get("Keybinding/Dance"), KeyBindType.Normal, keybindingSelectors[8]);

		// A gamepad hides rows 9 to 12 and stops downward navigation at row 8; keyboard layouts
		// show them and link row 8 to row 9.
		if(UsingGamepad)
		{
			enableScrolling = false;
			for(int i = 9; i < 13; i++)
			{
				keybindingSelectors[i].gameObject.SetActive(false);
			}
			keybindingSelectors[8].downTarget = null;
		}
		else
		{
			enableScrolling = true;
			for(int i = 9; i < 13; i++)
			{
				keybindingSelectors[i].gameObject.SetActive(true);
			}
			keybindingSelectors[8].downTarget = keybindingSelectors[9];
			UpdateKeybindingSelector(activeMap, "Move Up", ScriptLocalization.Get("Keybinding/MoveUp"), KeyBindType.Movement, keybindingSelectors[9]);
			UpdateKeybindingSelector(activeMap, "Move Down", ScriptLocalization.Get("Keybinding/MoveDown"), KeyBindType.Movement, keybindingSelectors[10], false, Pole.Negative);
			UpdateKeybindingSelector(activeMap, "Move Right", ScriptLocalization.Get("Keybinding/MoveRight"), KeyBindType.Movement, keybindingSelectors[11]);
			UpdateKeybindingSelector(activeMap, "Move Left", ScriptLocalization.Get("Keybinding/MoveLeft"), KeyBindType.Movement, keybindingSelectors[12], false, Pole.Negative);
		}


	}

	/// <summary>
	/// Returns at once for a null map. The row keeps the directional name, but lookups use the axis
	/// action. The first element found is taken, then any element on the requested pole replaces
	/// it. For example, with W on positive and S on negative Move Y, Move Down shows S.
	/// </summary>
	void UpdateKeybindingSelector(ControllerMap map, string action, string label, KeyBindType keybindType, OptionsKeybindingSelector selector, bool useAltText = false, Pole pole = Pole.Positive)
	{

		if (map == null)
		{
			return;
		}

		selector.action = action;
		if (action == "Move Up" || action == "Move Down")
		action = "Move Y";
		else if (action =="Move Right" || action == "Move Left")
			action = "Move X";

		else if (action == "Aim Up" || action == "Aim Down")
			action = "Aim Y";
		else if (action =="Aim Right" || action == "Aim Left")
			action = "Aim X";

		selector.nameText = label;

		string key = string.Empty;


		ActionElementMap[] aems = map.GetButtonMapsWithAction(action);
		if (aems == null)
		{
			aems = map.GetElementMapsWithAction(action);
		}
		if (aems != null)
		{
			foreach(ActionElementMap aem in aems)
			{
				if(key == string.Empty || aem.axisContribution == pole)
				{
					key = aem.elementIdentifierName.ToString();
				}
			}
			selector.UpdateOptions(map.controllerType, keybindType, key, label, ControllerManager.PlayerSlotHasPS4Controller(playerNumber-1));
		}
	}

	void OnKeyBindStart()
	{
		Debug.Log("Player " + playerNumber + " at index " + systemPlayerIndex);
		// Rows are offset by one from the menu index, as in RebindInput.
		keybindSelector = keybindingSelectors[systemPlayerIndex-1];

		if (controllerMap == null)
		{
			return;
		}

		Debug.Log ("Polling for " + keybindSelector.action + " on " + controllerMap.controllerType);

		isMouseBound = false;
		string action = keybindSelector.action;

		if(action == "Move Up" || action == "Move Down")
			action = "Move Y";
		else if (action =="Move Right" || action == "Move Left")
			action = "Move X";

		else if (action == "Aim Up" || action == "Aim Down")
			action = "Aim Y";
		else if (action =="Aim Right" || action == "Aim Left")
			action = "Aim X";

		aems = controllerMap.GetButtonMapsWithAction(action);
		if (aems == null)
		{
			Debug.Log("Attempting to grab axis instead...");
			aems = controllerMap.GetElementMapsWithAction(action);
		}
		if (mouseMap != null){
			if (aems == null)
			{
				Debug.Log("Attempting to grab mouse button");
				aems = mouseMap.GetButtonMapsWithAction(action);
				isMouseBound = true;
			}
			if (aems == null)
			{
				Debug.Log("Attempting to grab mouse axis");
				aems = mouseMap.GetElementMapsWithAction(action);
				isMouseBound = true;
			}
		}

		// Down and Left rows target the negative pole of their axis, and every other row the
		// positive pole.
		bool isNegative = keybindSelector.action == "Move Down" || keybindSelector.action == "Move Left" ||
			keybindSelector.action == "Aim Down" || keybindSelector.action == "Aim Left";
		pollingActionId = ReInput.mapping.GetAction(action).id;
		pollingAxisContribution = isNegative ? Pole.Negative : Pole.Positive;


		keybindSelector.OnPollingStart();
		IsPolling = true;
	}
}
