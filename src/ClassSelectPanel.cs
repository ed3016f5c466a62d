/*
 * Runs the class selection screen that sits in front of one ClassSelector per player slot and
 * decides when to start the game. Each selector calls back into this panel when its player joins,
 * confirms, cancels or quits. A countdown starts once every joined player has confirmed and stops
 * again on any new join or cancel. When the countdown reaches zero, the joined selectors' classes,
 * names, controllers and palettes are copied into PlayerManager's slots, and the home selection
 * panel is opened. A LobbyClassSelectPanel on the same object switches several steps to lobby
 * behaviour: mouse-join handling is skipped and players are bound to lobby players instead of
 * moving controllers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClassSelectPanel : MonoBehaviour {
	public TitleManager tm;

	public ClassSelector[] classSelectors;

	public Text waitingText;
	public Text countdownText;

	/// <summary>
	/// Used as a set of names players may not pick; the int values are never read. It is filled
	/// from blockedNamesText in Start and checked by each ClassSelector against its current name.
	/// </summary>
	public Dictionary<string, int> blockedNames = new Dictionary<string, int>();
	public FamiliarData backerFamiliar;
	public TextAsset blockedNamesText;

	public GameObject infoPanel;

	private int countdownMax = 3;

	private int mousePlayerIndex;
	private bool startingGame;

	private int skipFramesOfInput;

	private bool suppressMouseJoin;

	private int countdownCur;

	/// <summary>
	/// Counts a selector whose name field lost focus this frame as still focused through
	/// WasPlayerNameFocused, so the key press that ended editing is not also taken as menu
	/// navigation or a new join.
	/// </summary>
	public bool IsAnyInputFieldFocused {
		get {
			foreach (ClassSelector cs in classSelectors) {
				if (cs.IsPlayerNameFocused || cs.WasPlayerNameFocused) {
					return true;
				}
			}

			return false;
		}
	}

	private void Awake() {
	}

	/// <summary>
	/// The lobby variant opens its window itself after a 0.1 second delay; the local variant starts
	/// with mouse joining suppressed, and Update then recomputes that flag every frame.
	/// </summary>
	private void OnEnable() {
		if (GetComponent<LobbyClassSelectPanel>() != null) {
			Invoke("ShowWindow", 0.1f);
		}
		else {
			ControllerManager.SuppressMouseJoin = true;
		}

		ControllerManager.InitializeControllers();

		ControllerManager.AllowNewPlayers = true;
	}

	/// <summary>
	/// Resets the global ControllerManager flags so joining rules set by this screen do not remain
	/// in force on other screens.
	/// </summary>
	private void OnDisable() {
		ControllerManager.AllowNewPlayers = false;
		ControllerManager.SuppressMouseJoin = false;
	}

	private void Start() {
		// Each line of the text asset becomes one blocked name; a repeated line just overwrites
		// the same key.
		string[] names = blockedNamesText.text.Split('\n');
		foreach (string name in names) {
			blockedNames[name] = 0;
		}
	}
	private void Update() {
		// Set to 1 by OnPlayerQuit, so the panel ignores input for the frame after a player quits.
		if (skipFramesOfInput > 0) {
			skipFramesOfInput--;
			return;
		}

		// Leaving for the Graveyard level on cancel only happens while no selector has a joined
		// player; once anyone has joined, cancel is left to the selectors.
		if (!CheckJoinCount()) {
			MenuInput input = GameManager.GetSystemMenuInput();

			if (input.Cancel) {
				gameObject.SetActive(false);
				GameManager.LoadLevel("Graveyard");
				return;
			}
		}

		if (GetComponent<LobbyClassSelectPanel>() == null) {
			suppressMouseJoin = false;

			// Only the mouse's x is used and y is pinned to mid-screen, so the test effectively
			// asks which selector column the pointer is in. A mouse over a joined selector must
			// not join a second player.
			var mousePos = new Vector2(Input.mousePosition.x, Screen.height / 2);
			for (int i = 0; i < classSelectors.Length; i++) {
				RectTransform rt = classSelectors [i].GetComponent<RectTransform>();

				if (classSelectors[i].Joined && RectTransformUtility.RectangleContainsScreenPoint(rt, mousePos)) {
					suppressMouseJoin = true;
				}
			}

			ControllerManager.SuppressMouseJoin = suppressMouseJoin;
			// New players cannot join while a name is being typed, so typed keys do not join
			// controllers.
			ControllerManager.AllowNewPlayers = !IsAnyInputFieldFocused;
		}
	}

	/// <summary>
	/// Clears all player data, then binds each selector to its slot and shows a class, for as many
	/// selectors as there are class entries. A lobby selector shows its own stored classIndex
	/// instead of the class that matches its slot number.
	/// </summary>
	public void ShowWindow() {
		PlayerManager.ClearPlayerData();
		ControllerManager.InitializeControllers();

		StopCountdown();

		mousePlayerIndex = 0;		// start at zero for local play
		for (int i = 0; i < classSelectors.Length && i < PlayerManager.Instance.playerClassDataList.Count; i++) {
			classSelectors[i].csp = this;
			classSelectors[i].Initialize(i);

			PlayerClassData pcd = PlayerManager.Instance.playerClassDataList[i];
			LobbyClassSelector lcs = classSelectors[i].GetComponent<LobbyClassSelector>();


			if (lcs != null) {
				pcd = PlayerManager.Instance.playerClassDataList[lcs.classIndex];
			}

			classSelectors[i].ShowClass(pcd);

			if (lcs != null) lcs.RefreshUI();
		}

		gameObject.SetActive(true);

		FamiliarManager.InitStartingFamiliar();

		if (GetComponent<LobbyClassSelectPanel>() != null) {
			return;
		}
	}

	/// <summary>
	/// With countdownMax 3 the label shows 3, 2, 1 and 0, one second apart, before the characters
	/// are assigned and the home selection panel is created and shown.
	/// </summary>
	private IEnumerator StartCountdown() {
		startingGame = true;

		waitingText.enabled = false;
		countdownText.enabled = true;

		countdownCur = countdownMax;

		countdownText.text = countdownCur.ToString();

		while (countdownCur > 0) {
			yield return new WaitForSeconds(1);
			countdownCur--;
			countdownText.text = countdownCur.ToString();
		}

		AssignCharData();
		gameObject.SetActive(false);
		var homeSelection = Object.Instantiate(tm.homeSelectPanel);
		homeSelection.GetComponent<HomeSelectionPanel>().tm = tm;
		homeSelection.GetComponent<HomeSelectionPanel>().ShowWindow();
	}

	private void StopCountdown() {
		if (startingGame) {
			// The coroutine is stopped by name, which only works because OnPlayerConfirm starts it
			// with the same string.
			StopCoroutine("StartCountdown");
			startingGame = false;
			waitingText.enabled = true;
			countdownText.enabled = false;
		}
	}

	public void OnPlayerJoin() {
		StopCountdown();
	}

	public void OnPlayerConfirm() {
		if (CheckConfirmCount()) {
			StartCoroutine("StartCountdown");
		}
	}

	public void OnPlayerCancel() {
		StopCountdown();
	}

	/// <summary>
	/// After a quit, the panel skips one frame of input so that a cancel press already handled by
	/// the quitting selector is not read again here as the cancel that leaves the screen.
	/// </summary>
	public void OnPlayerQuit(int index) {
		skipFramesOfInput = 1;
	}
	
	public void OnMousePlayerClear(int playerSlotIndex) {
	}

	public void OnMousePlayerChanged(int playerSlotIndex) {
		if (mousePlayerIndex > -1) {
			return;
		}

		mousePlayerIndex = playerSlotIndex;
	}

	/// <summary>
	/// True when at least one selector has a joined player.
	/// </summary>
	public bool CheckJoinCount() {
		int joined = 0;

		foreach (ClassSelector cs in classSelectors) {
			if (cs.Joined) joined++;
		}
			
		if (joined > 0) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// True only if at least one player has joined and the number confirmed equals the number
	/// joined: 2 joined and 2 confirmed gives true, 2 joined and 1 confirmed gives false, and none
	/// joined gives false.
	/// </summary>
	public bool CheckConfirmCount() {
		int joined = 0;
		int confirmed = 0;

		foreach (ClassSelector cs in classSelectors) {
			if (cs.Joined) joined++;
			if (cs.Confirmed) confirmed++;
		}

		if (joined != 0 && joined == confirmed) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Packs the joined selectors into consecutive player slots in array order. For example, if
	/// only selectors 1 and 3 have joined, they become player slots 0 and 1, and in local play
	/// their controllers move from slot 1 to 0 and from slot 3 to 1.
	/// </summary>
	public void AssignCharData() {
		Debug.Log("Assign Char data");
		List<int> classIndices = new List<int>();
		List<ClassSelector> joinedClassSelectors = new List<ClassSelector>();

		for (int i = 0; i < classSelectors.Length; i++) {
			if (classSelectors[i].Joined)
			{
				joinedClassSelectors.Add(classSelectors[i]);
				classIndices.Add(classSelectors[i].classIndex);
			}
		}
		
        PlayerManager.Instance.AssignPlayerClasses(classIndices);

		for (int i = 0; i < joinedClassSelectors.Count; i++) {
			Debug.LogWarning("setting up player in slot " + i);
			PlayerData player = PlayerManager.GetPlayerInSlot(i);

			player.playerName = joinedClassSelectors[i].tempPlayerName;

			if (GetComponent<LobbyClassSelectPanel>() == null) {
				ControllerManager.MoveControllersFromPlayerToPlayer(joinedClassSelectors[i].slotIndex, i);
			} else { // This is a nasty hack, but works both in offline and online scenes
				var lcs = (LobbyClassSelector) joinedClassSelectors[i];
				Debug.LogError("Moving player from slot " + lcs.slotIndex + " to slot " + i + " isLocalPlayer: " + lcs.lobbyPlayer.isLocalPlayer);
				// The local lobby player gets Rewired player 0 and a remote one gets Rewired
				// player 1, and the lobby player records which character slot it was given.
				player.player = Rewired.ReInput.players.GetPlayer(lcs.lobbyPlayer.isLocalPlayer? 0: 1);
				lcs.lobbyPlayer.CharacterSlot = i;
			}

			player.SetPalette(joinedClassSelectors[i].selectedPaletteIndex);
		}	
	}

	/// <summary>
	/// Restarting the coroutine resets the two second timer when the error fires again while it is
	/// already showing.
	/// </summary>
	public void ShowBlockedNameError() {
		StopCoroutine("ShowBlockedNameErrorCoroutine");
		StartCoroutine("ShowBlockedNameErrorCoroutine");
	}

	private IEnumerator ShowBlockedNameErrorCoroutine() {
		infoPanel.SetActive(true);
		// Sorting override with a high order draws the info panel above the other canvases while
		// it is shown.
		infoPanel.GetComponent<Canvas>().overrideSorting = true;
		infoPanel.GetComponent<Canvas>().sortingOrder = 7000;
		yield return new WaitForSeconds(2f);
		infoPanel.SetActive(false);
	}
}
