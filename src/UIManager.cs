/*
 * Builds and drives the game's on-screen interface as a single persistent MonoBehaviour that the
 * rest of the game reaches through static methods. At start it creates one stat, interact,
 * simple-interact and speech-bubble entry per player slot, plus the camp, cooking, world map,
 * cutscene and upgrade panels; other panels are created the first time they are shown. Two
 * properties, CurrentPanel and OverlayPanel, record which panel owns menu input, and UpdateInput
 * sends each player's input to the overlay first, then the current panel, then the results and
 * player panels. Most show/close pairs also switch global input access and pause or resume AI, so
 * they are meant to be called in matching pairs. The file also runs the end-of-adventure sequence:
 * light fade, award selection, network sync and staggered results.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;

/// <summary>
/// Per-player lists here are indexed by playerNumber - 1, so player 1 maps to index 0 and player 4
/// to index 3.
/// </summary>
public class UIManager : MonoBehaviour {
	// We can support more player input but right now, we only have UI panels for 4.
	// It would require some modding to set up the stat and player panels for more players.
	const int PLAYER_COUNT_MAX = 4;
	/// <summary>
	/// Used by ShowMythologyPanel to select the panel's first button.
	/// </summary>
	public EventSystem eventSystem;
	/// <summary>
	/// One input module per player slot; ShowMythologyPanel turns off every module except the one
	/// for the player who opened it.
	/// </summary>
	public StandaloneInputModule[] inputModules;
	/// <summary>
	/// Its "Fade" bool starts the end-of-adventure banner.
	/// </summary>
	public Animator blackScreen;

	/// <summary>
	/// Set once IsBusy has been computed this frame and cleared at the end of Update, so the checks
	/// below run at most once per reset.
	/// </summary>
	private static bool isBusyCachedThisFrame = false;
	private static bool isBusyCached = false;

	/// <summary>
	/// Set in Awake; every static member reads the scene's UI through this reference.
	/// </summary>
	private static UIManager instance = null;
	public static UIManager Instance {
		get {
			return instance;
		}
	}

	//certain scripts need to know if a menu is open so they know if they should ignore player input for certain controls
	public static bool IsBusy {
		get {
			if(!isBusyCachedThisFrame) {
				// Busy means a current or overlay panel is set, either options panel under the
				// pause panel is active, or the end-game sequence has begun; it is false while no
				// instance exists.
				isBusyCached = instance && (instance.CurrentPanel || instance.OverlayPanel ||
				                  (Instance && Instance.pausePanel && (Instance.pausePanel.optionsPanel.gameObject.activeSelf || Instance.pausePanel.graveyardOptionsPanel.gameObject.activeSelf)) ||
				                  GameManager.Instance.endGameSequenceStarted);
				isBusyCachedThisFrame = true;
			}
			return isBusyCached;
		}
	}

	private RectTransform rect;
	/// <summary>
	/// Ratio of this canvas's size to a 1920x1080 reference, e.g. a 3840-wide rect gives 2.0;
	/// YScale does the same for height against 1080.
	/// </summary>
	public static float XScale {
		get { return instance.rect.sizeDelta.x / 1920f; }
	}
	public static float YScale {
		get { return instance.rect.sizeDelta.y / 1080f; }
	}

	#region Panel instances

	/// <summary>
	/// One per player slot, filled in Init; ShowInteractPanel picks the simple list when a
	/// GraveyardManager exists.
	/// </summary>
	private List<InteractPanel> interactPanels = new List<InteractPanel>();
	private List<InteractPanel> simpleInteractPanels = new List<InteractPanel>();
	/// <summary>
	/// Revive panels created by ShowRevive; every entry receives every player's input in
	/// UpdateInput.
	/// </summary>
	private List<RevivePanel> revivePanels = new List<RevivePanel>();

	public GameObject dialoguePanelPrefab;
	public DialoguePanel dialoguePanel;

	public GameObject cutscenePanelPrefab;
	private CutscenePlayer cutscenePlayer;

	public GameObject epiloguePanelPrefab;
	private EpiloguePanel epiloguePanel;

	public GameObject finalMythsPanelPrefab;
	private FinalMythsPanel finalMythsPanel;

	public GameObject creditsPanelPrefab;
	public CreditsPanel creditsPanel;

	public GameObject unlocksPanelPrefab;
	private ConstellationUnlockPanel unlocksPanel;

	public GameObject interactPanelPrefab;
	public GameObject simpleInteractPanelPrefab;

	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	public GameObject[] players;
	/// <summary>
	/// Copy of the joined players made in Init, sorted by player number.
	/// </summary>
	private List<PlayerData> pDataList = new List<PlayerData>(PLAYER_COUNT_MAX);

	public GameObject statPanelPrefab;
	/// <summary>
	/// Must hold at least PLAYER_COUNT_MAX entries, because Init indexes slots 0 to 3 without a
	/// check.
	/// </summary>
	public List<StatPanel> statPanels = new List<StatPanel>();

	public GameObject SpeechBubblePrefab;
	private List<SpeechBubble> speechBubbles = new List<SpeechBubble>();

	public BossHealthBar bossHealthBar;

	public GameObject mythologyPanelPrefab;
	private MythologyPanel mythologyPanel;

	public GameObject tribeManagementPanelPrefab;
	private TribeManagementPanel tribeManagementPanel;

	public GameObject skillUpgradePanelPrefab;
	private SkillUpgradePanel skillUpgradePanel;

	public GameObject mythSplashPanelPrefab;
	private MythSplashPanel mythSplashPanel;

	public GameObject campPanelPrefab;
	public CampPanel campPanel;

	public GameObject campActivityPanelPrefab;
	public CampActivityPanel campActivityPanel;

	public GameObject cookingPanelPrefab;
	public CookingPanel cookingPanel;

	/// <summary>
	/// Static so it can be set and cleared without going through the instance; while it is set and
	/// not in end-game mode, UpdateInput ignores all input.
	/// </summary>
	public static ConstellationPanel constellationPanel;

	/// <summary>
	/// Indexed by playerNumber - 1 like statPanels.
	/// </summary>
	public List<CampStatPanel> campStatPanels;

	public PausePanel pausePanel;

	public GameObject messagePanelPrefab;
	private MessagePanel messagePanel;

	public GlyphPanel glyphPanel;

	#endregion

	/// <summary>
	/// Backing fields for the two panel slots; assign through the properties so that every change
	/// is logged.
	/// </summary>
	private BasePanel _currentPanel = null;
	private BasePanel _overlayPanel = null;

	#region Panel change logging

	/// <summary>
	/// Picks the log text from which side is null: setting from null logs the new panel, clearing
	/// logs null, and replacing one panel with another logs a warning that names both.
	/// </summary>
	private void LogPanelChange(string type, BasePanel previous, BasePanel current) {
		if (previous == null) {
			BugReporting.LogLive("UIManager setting " + type + " panel to " + current);
		} else if (current == null) {
			BugReporting.LogLive("UIManager setting " + type + " panel to null");
		} else {
			BugReporting.LogLive("UIManager WARNING replacing " + type + " panel " + previous + " with " + current);
		}
	}

	/// <summary>
	/// The full-screen menu that owns input. Several Show methods do nothing while it is set, and
	/// it makes IsBusy true.
	/// </summary>
	public BasePanel CurrentPanel {
		get {
			return _currentPanel;
		}
		set {
			// Setting the same panel again is ignored and not logged.
			if (_currentPanel != value) {
				LogPanelChange("current", _currentPanel, value);
				_currentPanel = value;
			}
		}
	}

	/// <summary>
	/// Takes input ahead of CurrentPanel in UpdateInput; dialogue, start-up, end-of-demo and
	/// message panels are placed here.
	/// </summary>
	public BasePanel OverlayPanel {
		get {
			return _overlayPanel;
		}
		set {
			if (_overlayPanel != value) {
				LogPanelChange("overlay", _overlayPanel, value);
				_overlayPanel = value;
			}
		}
	}

	#endregion

	/// <summary>
	/// Prefab for the floating text spawned by ShowCurrencyCollectedAmount.
	/// </summary>
	public GameObject currencyCollectText;
	public AdventureResultsBannerUI adventureBanner;
	/// <summary>
	/// Slots for trait-change popups on the results screen; ShowResultsDelayed fills them in order
	/// and hides any left over.
	/// </summary>
	public List<AdventureResultsTraitUI> adventureTraitUIs = new List<AdventureResultsTraitUI>();

	public GameObject revivePanelPrefab;

	//World Map Panel
	public GameObject worldMapPanelPrefab;
	public WorldMapManager worldMapManager;
	[HideInInspector]
	public List<AdventureAward> adventureAwards = new List<AdventureAward>();

	private AudioBankManager abm;
	public NewDialogueGraphInfo quitGameDialogue;
	public Animator screenFadeAnimator;

	public GameObject loadingPanel;
	public StartUpPanel startUpPanel;

	/// <summary>
	/// Cleared by ShowStatPanels and HideStatPanels; while false, Update calls AssignInteractPanel
	/// again once players exist.
	/// </summary>
	private bool alreadyAssigned;

	public GameObject resultsScreenSource;                                      // who sent us here

	public UpgradeShopkeeperData defaultShopkeeperData;						// default

	void Awake()
	{
		// A newly awakened manager replaces any existing one: the previous object is destroyed and
		// this component becomes the instance.
		if (instance != null) {
			Destroy(instance.gameObject);
			instance = null;
		}

		// Keeps the manager, and the panels parented under it, alive across scene loads.
		DontDestroyOnLoad(this);
		//assign the instance
		if (instance == null)    {
			instance = this;
		}

		// Needs GameManager.Instance and its "SFXManager" child to exist already, since every
		// Play...Sound method goes through this reference.
		abm = GameManager.Instance.transform.Find("SFXManager").GetComponent<AudioBankManager>();
		// Read by XScale and YScale.
		rect = GetComponent<RectTransform>();
	}

	void Start () {
		// Runs in Start rather than Awake so the player list and prefab references are ready
		// before panels are built.
		Init ();
	}

	private void OnNetworkLoadedLevel() {
		Debug.Log(this.name + ": On network loaded level");
	}

	/// <summary>
	/// CompareTo returns 0 only on equal names, so stat panels are shown and the loading panel
	/// hidden in every scene except Graveyard and TitleScreen.
	/// </summary>
	private void OnLevelWasLoaded(int level)
	{
		if (SceneManager.GetActiveScene().name.CompareTo("Graveyard") != 0 &&
			SceneManager.GetActiveScene().name.CompareTo("TitleScreen") != 0)
		{
			ShowStatPanels();
			loadingPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Clears any pending "FadeOut" trigger before setting "Reset", so a fade queued from an
	/// earlier hide does not fire on top of the newly shown panel.
	/// </summary>
	public static void ShowLoadingPanel() {
		Animator anim = Instance.loadingPanel.GetComponent<Animator>();
		Instance.loadingPanel.SetActive(true);
		anim.ResetTrigger("FadeOut");
		anim.SetTrigger("Reset");
		MusicManager.StopAllMusic();
	}

	/// <summary>
	/// Leaves the object active; the animator's "FadeOut" state handles hiding it, and "Reset" is
	/// cleared so it cannot restart the panel.
	/// </summary>
	public static void HideLoadingPanel()
	{
		Animator anim = Instance.loadingPanel.GetComponent<Animator>();
		anim.SetTrigger("FadeOut");
		anim.ResetTrigger("Reset");
	}

	/// <summary>
	/// Each joined player's panel is opened with its data; buff icons are shown everywhere except
	/// the title screen.
	/// </summary>
	public void ShowStatPanels() {
		bool titleScreen = GameManager.lastLoadedLevel.Contains("TitleScreen");
		// Forces Update to bind the interact panels again on the next frame.
		alreadyAssigned = false;
		//don't display stat panels on first go through of camp
		if (!GameManager.lastLoadedLevel.Contains("Camp") && GameManager.lastLoadedLevel != "LoadingScreen") {
			foreach (PlayerData pData in PlayerManager.Players) {
				statPanels [pData.playerNumber - 1].ShowWindow (pData);
				statPanels [pData.playerNumber - 1].buffIconPanel.gameObject.SetActive(!titleScreen);
			}
		}
	}

	/// <summary>
	/// Turns raycast blocking on or off for each joined player's stat panel.
	/// </summary>
	public void SetStatPanelsCanvasGroupCollider(bool enable) {
		foreach (PlayerData pData in PlayerManager.Players) {
			statPanels[pData.playerNumber - 1].GetComponent<CanvasGroup>().blocksRaycasts = enable;
		}
	}

	/// <summary>
	/// Hides by alpha, not by deactivation, so the panels keep running; when hiding, the matching
	/// interact panel's display flag is cleared too.
	/// </summary>
	public void SetStatPanelVisibility(bool visible) {
		for(int i = 0; i < instance.statPanels.Count; i++) {
			if(visible) {
				instance.statPanels[i].GetComponent<CanvasGroup>().alpha = 1.0f;
				instance.interactPanels[i].display = true;
			} else {
				instance.statPanels[i].GetComponent<CanvasGroup>().alpha = 0.0f;
				instance.interactPanels[i].display = false;
				instance.interactPanels[i].GetComponent<CanvasGroup>().alpha = 0.0f;
			}
		}
	}

	/// <summary>
	/// Waits one frame end, then moves this canvas's rect 1 unit to the left.
	/// </summary>
	private IEnumerator showStatsPanelEnd() {
		RectTransform rect;
		yield return new WaitForEndOfFrame ();

		rect = GetComponent<RectTransform> ();

		rect.position = new Vector3 (rect.position.x - 1f, rect.position.y, rect.position.z);
	}

	public void HideStatPanels() {
		alreadyAssigned = false;
		if (!GameManager.lastLoadedLevel.Contains("Camp") || GameManager.lastLoadedLevel != "LoadingScreen") {
			for (int i = 0; i < instance.statPanels.Count; i++) {
				instance.statPanels [i].CloseWindow ();
			}
		}
	}

	/// <summary>
	/// GetPlayerInSlot takes a zero-based slot, so index i here is player number i + 1.
	/// </summary>
	public void HideUnusedStatPanels() {
		for (int i = 0; i < instance.statPanels.Count; i++) {
			if(PlayerManager.GetPlayerInSlot(i) == null) {
				instance.statPanels [i].CloseWindow();
			}
		}
	}

	/// <summary>
	/// Gives each joined player's buff icon panel that player's controls.
	/// </summary>
	public static void InitializeBuffIcons() {
		foreach (PlayerData pData in PlayerManager.Players) {
			instance.statPanels [pData.playerNumber - 1].buffIconPanel.Init (pData.controls);
		}
	}

	void Update() {
		// Runs once players exist and no loading screen is up; AssignInteractPanel sets
		// alreadyAssigned, so it does not repeat until ShowStatPanels or HideStatPanels clears the
		// flag.
		if (GameManager.lastLoadedLevel != "LoadingScreen" && !alreadyAssigned && PlayerManager.Players.Count > 0 && PlayerManager.Players[0] != null) {
			AssignInteractPanel ();
		}
		// Cleared here so the next read of IsBusy computes a fresh value.
		isBusyCachedThisFrame = false;
	}

	private void Init() {
		pDataList.Clear();
		foreach (PlayerData pData in PlayerManager.Players) {
			pDataList.Add (pData);
		}
		// Sorts ascending by player number, e.g. numbers 3, 1, 2 become 1, 2, 3.
		pDataList.Sort ((x, y) =>
			{
				if (x.playerNumber < y.playerNumber)
				{
					return -1;
				}
				else if (x.playerNumber > y.playerNumber)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
		);
		// Loops over player numbers 1 to 4, so item i of each per-slot list belongs to player i +
		// 1, whether or not that player has joined.
		for (int i = 1; i <= PLAYER_COUNT_MAX; i++) {
			//hiding from view until characters are initialized
			statPanels [i-1].Init();
			statPanels [i - 1].gameObject.SetActive (false);
			if (Instance == null) {
				Debug.Log("Instance is null!");
			}
			if (Instance.interactPanelPrefab == null) {
				Debug.Log("interactPanelPrefab is null");
			}
			// Both interact panels are parented without keeping world position, so they take the
			// canvas layout.
			InteractPanel ip = Instantiate(Instance.interactPanelPrefab).GetComponent<InteractPanel>();
			ip.transform.SetParent(Instance.transform, false);
			if (Instance.simpleInteractPanelPrefab == null) {
				Debug.Log("simpleInteractPanelPrefab is null");
			}
			InteractPanel simpleIP = Instantiate(Instance.simpleInteractPanelPrefab).GetComponent<InteractPanel>();
			simpleIP.transform.SetParent(Instance.transform, false);
			if (pDataList == null) {
				continue;
			}
			// Slots with no joined player or no controls still get panels; AssignInteractPanel
			// binds them later.
			PlayerData slotData = pDataList.Find(p => p != null && p.playerNumber == i);
			interactPanels.Add(ip);
			simpleInteractPanels.Add(simpleIP);
			if (slotData != null && slotData.controls != null) {
				ip.Initialize(slotData.controls.transform, i);
				simpleIP.Initialize(slotData.controls.transform, i);
			}

			//set up speech bubbles
			SpeechBubble speech = Instantiate(SpeechBubblePrefab).GetComponent<SpeechBubble>();
			// Bubbles are created hidden for each slot.
			speech.transform.SetParent(Instance.transform);
			speechBubbles.Add(speech);
			speech.gameObject.SetActive(false);
		}

		// Camp, world map, cutscene, skill upgrade and cooking panels are created once each and
		// left inactive; the null checks skip any that already exist.
		SpawnCampPanel ();
		if (Instance.worldMapManager == null && Instance.worldMapPanelPrefab != null) {
			Instance.worldMapManager = Instantiate(Instance.worldMapPanelPrefab).GetComponent<WorldMapManager>();
			// Also sets WorldMapManager's static instance, which the lazy creation in ShowWorldMap
			// does not do.
			WorldMapManager.instance = Instance.worldMapManager;
			Instance.worldMapManager.transform.SetParent(Instance.transform);
			Instance.worldMapManager.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 0.0f);
			Instance.worldMapManager.gameObject.SetActive(false);
		}
		if (cutscenePlayer == null) {
			GameObject go = Instantiate (cutscenePanelPrefab, this.transform.position, Quaternion.identity) as GameObject;
			go.transform.SetParent (Instance.transform);
			// Resets scale, position and size delta so the cutscene panel keeps its prefab layout
			// under the canvas.
			go.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
			go.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
			go.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
			cutscenePlayer = go.GetComponent<CutscenePlayer> ();
		}

		if (skillUpgradePanel == null) {
			skillUpgradePanel = Instantiate (Instance.skillUpgradePanelPrefab).GetComponent<SkillUpgradePanel> ();
			skillUpgradePanel.transform.SetParent (Instance.transform);
			skillUpgradePanel.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
			skillUpgradePanel.gameObject.SetActive (false);
		}

		SpawnCookingPanel ();
		// Stat panels open right away only in adventure scenes outside end-game constellation
		// mode.
		if (GameManager.lastLoadedLevel != "TitleScreen" && !GameManager.lastLoadedLevel.Contains("Camp") && GameManager.lastLoadedLevel != "LoadingScreen" && !ConstellationPanel.EndGameMode) {
			foreach(PlayerData pData in PlayerManager.Players) {
				instance.statPanels [pData.playerNumber - 1].ShowWindow (pData);
			}
		}

	}

	/// <summary>
	/// Binds both interact panels of each player with controls to that player's transform and
	/// leaves them hidden until ShowInteractPanel is called.
	/// </summary>
	public void AssignInteractPanel() {
		foreach (PlayerData pData in PlayerManager.Players) {
			if (pData != null && pData.controls != null) {
				InteractPanel ip = instance.interactPanels[pData.playerNumber - 1];
				ip.Initialize (pData.controls.transform, pData.playerNumber);
				ip.gameObject.SetActive (false);
				ip = instance.simpleInteractPanels[pData.playerNumber - 1];
				ip.Initialize (pData.controls.transform, pData.playerNumber);
				ip.gameObject.SetActive (false);
			}
		}
		alreadyAssigned = true;
	}

	/// <summary>
	/// Routes one player's input each frame. Cutscene playback, or a constellation panel outside
	/// end-game mode, swallows it completely.
	/// </summary>
	public static void UpdateInput(int playerNumber, Rewired.Player player) {
		if (Instance == null) { return; }
		if (CutscenePlayer.Instance != null && CutscenePlayer.Instance.moviePlaying) {
			return;
		}
		if (constellationPanel != null && !(ConstellationPanel.EndGameMode)) {
			return;
		}

		// Revive panels and the minimap get input whatever menu is open.
		for (int i = 0; i < instance.revivePanels.Count; i++) {
			instance.revivePanels[i].UpdateInput (playerNumber, player);
		}

		if (MiniMapLogic.instance != null) {
			MiniMapLogic.UpdateInput (playerNumber, player);
		}

		// Only one of overlay, current panel or results UI receives input, in that order, so an
		// overlay dialogue blocks the menu underneath it.
		if (Instance.OverlayPanel != null) {
			Instance.OverlayPanel.UpdateInput (playerNumber, player);
		} else if (Instance.CurrentPanel != null) {
			Instance.CurrentPanel.UpdateInput (playerNumber, player);
		} else {
			// Results UI
			if (Instance.statPanels.Count > 0) {
				for (int i = 0; i < Instance.statPanels.Count; i++) {
					StatPanel sp = Instance.statPanels [i];
					if (sp.activeResultsUI.showing) {
						sp.UpdateInput (playerNumber, player);
					}

					if (sp.gameObject.activeSelf && sp.playerPanel) {
						sp.playerPanel.UpdateInput (playerNumber, player);
					}
				}
			}
		}
	}


	/// <summary>
	/// The sound helpers below each play one named clip from the SFX bank found in Awake, so they
	/// need an instance.
	/// </summary>
	public static void PlayConfirmSound()
	{
		instance.abm.Play("Confirm");
	}

	public static void PlayScrollSound()
	{
		instance.abm.Play("Scroll");
	}

	public static void PlayCancelSound()
	{
		instance.abm.Play("Cancel");
	}

	public static void PlayTextLoopSound()
	{
		instance.abm.Play("TextLoop");
	}

	public static void PlayStaminaNeededSound()
	{
		instance.abm.Play("StaminaNeeded");
	}

	public static void PlayStaminaFullSound()
	{
		instance.abm.Play("StaminaFull");
	}

	public static void PlayMapOpenSound()
	{
		instance.abm.Play("MapOpen");
	}

	public static void PlayMapClosedSound()
	{
		instance.abm.Play("MapClosed");
	}

	public static void PlayMenuOpenSound() {
		instance.abm.Play ("MenuOpen");
	}

	public static void PlayMenuCloseSound() {
		instance.abm.Play ("MenuClosed");
	}

	public static void PlayDialogueWhooshSound()
	{
		instance.abm.Play("DialogueWhoosh");
	}

	public static void PlayMoneyCollectedSound()
	{
		instance.abm.Play("MoneyCollected");
	}

	public static void PlayCookingCompleteSound()
	{
		instance.abm.Play("CookingComplete");
	}


	/// <summary>
	/// playerNumber is one-based; the text is parented to the canvas and follows the player's
	/// transform with the amount.
	/// </summary>
	public static void ShowCurrencyCollectedAmount(int playerNumber, int amount)
	{
		PlayerData pData = PlayerManager.GetPlayerInSlot(playerNumber - 1);
		if(pData == null) return;

		Transform target = pData.controls.transform;
		GameObject go = (GameObject) GameObject.Instantiate(instance.currencyCollectText, Vector3.zero, Quaternion.identity);
		go.transform.SetParent(instance.transform);
		go.GetComponent<CurrencyCollectionTextLogic>().SetTarget(target, amount);
	}

	/// <summary>
	/// Called when the dialogue close animation ends: input is restored and the overlay is cleared
	/// only if the dialogue still holds it, so a message opened meanwhile keeps its slot.
	/// </summary>
	public static void OnDialogueCloseAnimationFinished() {
		PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
		if(Instance.OverlayPanel != null && Instance.OverlayPanel == Instance.dialoguePanel) {
			Debug.Log("Current panel " + instance.OverlayPanel.name + " is being nulled");
			Instance.OverlayPanel = null;
		}
		// Runs the end actions of the node that was showing, then lets each player process queued
		// traits.
		NewDialogueManager.DoEndActions(NewDialogueManager.instance.currentNode);
		foreach (PlayerData pData in PlayerManager.Players) {
			pData.ProcessTraitQueue();
		}
	}

	/// <summary>
	/// Converts to 1920x1080 reference space, e.g. with a 1280-pixel-wide screen a point at x = 640
	/// becomes 640 * 1.5 = 960.
	/// </summary>
	public static Vector3 WorldToScreen(Vector3 worldPos) {
		Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPos);
		screenPos.x *= 1920f/Screen.width;
		screenPos.y *= 1080f/Screen.height;
		return screenPos;
	}

	/// <summary>
	/// The source object is kept so NetResultsAllReady can send it "LoadNextLevel" when every
	/// player has confirmed.
	/// </summary>
	public static void ShowResultsScreen(GameObject sourceObject) {
		instance.resultsScreenSource = sourceObject;
		if (instance.resultsScreenSource) {
			instance.resultsScreenSource.SendMessage ("YesButtonClicked", SendMessageOptions.DontRequireReceiver);
		}
		Debug.Log ("<color=#3d85FF>SHOWING ADVENTURE RESULTS</color>");    // for aesthetic purposes
		GameManager.PauseAI ();
		PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);

		MiniMapLogic.ShowMiniMap (false);
		// Started by name, so it can also be stopped by name.
		instance.StartCoroutine ("EndAdventureMap");
	}


	/// <summary>
	/// Runs the end-of-adventure sequence: clears enemies, starts the banner, fades the light,
	/// chooses awards, then starts ShowResultsDelayed.
	/// </summary>
	public IEnumerator EndAdventureMap() {
		float fadeDelay = 1.5f;

		//Destroy all objects tagged as "Enemy" - this should only be ones that are currently offscreen and haven't been disabled yet
		GameObject[] gos = GameObject.FindGameObjectsWithTag("Enemy");
		foreach(GameObject go in gos) {
			Destroy(go);
		}

		//Turn off buff icons
		foreach(StatPanel statPanel in statPanels) {
			statPanel.buffIconPanel.gameObject.SetActive(false);
		}

		// Both the black screen and the banner refresh their info before the fade starts.
		blackScreen.gameObject.SendMessage ("UpdateInfo", SendMessageOptions.DontRequireReceiver);
		adventureBanner.UpdateInfo();

		if(blackScreen) {
			Instance.blackScreen.SetBool ("Fade", true);
			abm.Play("AdventureClearBanner");
		}

		yield return new WaitForSeconds (0.5f);

		//Turn fire on
		GameManager.PauseAI();
		GameObject campfire = GameObject.FindWithTag("CampBonfire");
		if (campfire != null) {
			campfire.GetComponent <Animator> ().SetTrigger ("LightFire");
		}

		// The ambient light is faded from its current colour to a fixed night colour.
		Color currentCol = RenderSettings.ambientLight;
		Color endCol = new Color32(48, 65, 129, 255);

		float timer = 0.0f;
		// timer grows by deltaTime / 1.5, so the fade takes about 1.5 seconds; Lerp never gets t =
		// 1 inside the loop, so the end colour is set after it.
		while (timer < 1f) {
			RenderSettings.ambientLight = Color.Lerp (currentCol, endCol, timer);
			timer += Time.deltaTime / fadeDelay;
			yield return null;
		}

		RenderSettings.ambientLight = endCol;


		// Generate Awards
		foreach (PlayerData pd in PlayerManager.Players) {
			pd.awardsWon.Clear();
		}

		foreach (AdventureAward award in adventureAwards) {
			PlayerData winner = award.WinningPlayer();
			if (winner != null) {
				winner.awardsWon.Add(award);
			}
		}

		// Determine winning award
		foreach (PlayerData player in PlayerManager.Players) {
			if (player.awardsWon.Count > 0) {
				// Keeps the awards whose priority equals the highest value found, starting from 0.
				// E.g. priorities 2, 3, 3 leave the two 3s, and one is chosen at random;
				// Random.Range with ints excludes the upper bound.
				int highestPriority = 0;
				foreach(AdventureAward award in player.awardsWon) {
					if(award.priority > highestPriority) highestPriority = award.priority;
				}
				List<AdventureAward> newList = new List<AdventureAward>();
				foreach(AdventureAward award in player.awardsWon) {
					if(award.priority == highestPriority) newList.Add(award);
				}
				player.awardsWon = newList;
				//set selected award
				if (GameSync.instance == null || GameSync.IsServer()) {
					player.selectedAward = player.awardsWon [UnityEngine.Random.Range (0, player.awardsWon.Count)];
				}
			} else if (GameSync.instance == null || GameSync.IsServer()) {
				player.selectedAward = null;
			}

			// Synchronize across network
			if (GameSync.IsServer()) {
				// Sends each player's chosen award title, or "null", along with kills and deaths.
				GameSync.instance.localPlayerObj.CallCmdAwardSelected(player.playerNumber, player.selectedAward == null ? "null" : player.selectedAward.title, player.trackingInfo.kills, player.trackingInfo.deaths);
			}
		}

		instance.StartCoroutine ("ShowResultsDelayed");
		yield break;
	}

	/// <summary>
	/// Fills trait popups in random order: each slot takes a random remaining player with a recent
	/// trait, removing them so no player appears twice; spare slots are hidden.
	/// </summary>
	public IEnumerator ShowResultsDelayed() {
		List<PlayerData> playersWithTraitChange = PlayerManager.Players.FindAll(p => p.recentTrait != null);
		Debug.Log("Trait change counter: " + playersWithTraitChange.Count);
		int traitChangeCount = playersWithTraitChange.Count;
		for(int i = 0; i < adventureTraitUIs.Count; i++) {
			if(i < traitChangeCount) {
				adventureTraitUIs[i].gameObject.SetActive(true);
				PlayerData pData = playersWithTraitChange[UnityEngine.Random.Range(0, playersWithTraitChange.Count)];
				playersWithTraitChange.Remove(pData);
				adventureTraitUIs[i].ShowTraitChange(pData);
			} else {
				adventureTraitUIs[i].HideTraitChange();
			}
		}

		// Online, waits one frame end at a time until every player reports onlineAwardReceived.
		if (GameSync.instance) {
			bool allAwardsReceived = true;
			do {
				yield return new WaitForEndOfFrame ();
				allAwardsReceived = true;
				foreach (PlayerData pd in PlayerManager.Players) {
					if (!pd.onlineAwardReceived) { allAwardsReceived = false; }
				}
			} while(!allAwardsReceived);
		}

		// Results appear 0.15 seconds apart per player; the award flags are reset after each so
		// the next adventure starts clean.
		foreach (PlayerData pd in PlayerManager.Players) {
			yield return new WaitForSeconds (.15f);
			instance.statPanels [pd.playerNumber - 1].ShowResults (pd, PlayerManager.PlayerCount == 1);
			pd.onlineAwardReceived = false;
			pd.selectedAward = null;
		}
	}

	/// <summary>
	/// When every joined player's results UI is ready, offline play finishes at once, while online
	/// only the server acts, through an RPC that reaches all peers.
	/// </summary>
	public static void CheckResultsAllReady() {
		int numReady = 0;
		foreach (PlayerData pd in PlayerManager.Players) {
			if (instance.statPanels [pd.playerNumber - 1].activeResultsUI.ready) { numReady++; }
		}
		if (numReady >= PlayerManager.PlayerCount) {
			if (GameSync.instance == null) {
				NetResultsAllReady ();
			} else if (GameSync.IsServer()) {
				GameSync.instance.CallRpcResultsAllReady ();
			}
		}
	}

	/// <summary>
	/// Closes the results on every stat panel and trait popup, then has the stored source load the
	/// next level.
	/// </summary>
	public static void NetResultsAllReady() {
		for (int i = 0; i < instance.statPanels.Count; i++) {
			instance.statPanels [i].HideResults (PlayerManager.PlayerCount == 1);
		}
		foreach (AdventureResultsTraitUI traitUI in instance.adventureTraitUIs) {
			traitUI.gameObject.SetActive (false);
		}

		instance.resultsScreenSource.SendMessage ("LoadNextLevel", SendMessageOptions.DontRequireReceiver);
	}

	public static void ShowEpilogue() {
		if (instance.epiloguePanel == null) { instance.SpawnEpiloguePanel(); }
		instance.epiloguePanel.gameObject.SetActive(true);
		Instance.CurrentPanel = Instance.epiloguePanel;
	}

	public void SpawnEpiloguePanel() {
		Instance.epiloguePanel = Instantiate(Instance.epiloguePanelPrefab).GetComponent<EpiloguePanel>();
		Instance.epiloguePanel.transform.SetParent(Instance.transform, false);
	}

	/// <summary>
	/// dominantPlayer is one-based. The panel is created on first use; every PlayerHolder child is
	/// activated and moved to (1000, 1000, 0) before the myth is shown.
	/// </summary>
	public static void ShowFinalMyths(int dominantPlayer, ConstellationData cd, string mythText) {
		if (instance.finalMythsPanel == null) { instance.SpawnFinalMythsPanel(); }
		GameObject playerHolder = GameObject.Find ("PlayerHolder");
		if (!playerHolder) {
			Debug.LogError ("Could not find PlayerHolder");
			return;
		}
		for (int i = 0; i < playerHolder.transform.childCount; i++) {
			playerHolder.transform.GetChild (i).gameObject.SetActive (true);
			playerHolder.transform.GetChild (i).transform.position = new Vector3 (1000f, 1000f, 0f);
		}
		instance.finalMythsPanel.ShowMyth(PlayerManager.GetPlayerInSlot(dominantPlayer - 1), cd, mythText);
		Instance.CurrentPanel = Instance.finalMythsPanel;
	}
	public void SpawnFinalMythsPanel() {
		Instance.finalMythsPanel = Instantiate(Instance.finalMythsPanelPrefab).GetComponent<FinalMythsPanel>();
		Instance.finalMythsPanel.transform.SetParent(Instance.transform, false);
	}

	public static void ShowGameCredits()
	{
		Debug.Log("Showing game credits!");
		if (instance.creditsPanel == null) { instance.SpawnGameCredits(); }
		instance.creditsPanel.gameObject.SetActive(true);
		Instance.CurrentPanel = Instance.creditsPanel;
	}

	/// <summary>
	/// Credits switch input to menu-only when the panel is first created; CloseGameCredits does not
	/// change input.
	/// </summary>
	public void SpawnGameCredits() {
		Instance.creditsPanel = Instantiate(Instance.creditsPanelPrefab).GetComponent<CreditsPanel>();
		Instance.creditsPanel.transform.SetParent(Instance.transform, false);
		PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);
	}

	public static void CloseGameCredits()
	{
		instance.creditsPanel.gameObject.SetActive(false);
		instance.CurrentPanel = null;
	}

	/// <summary>
	/// CurrentPanel is set before the constellation animation, so IsBusy is already true while
	/// DelayedShowUnlocks waits for it.
	/// </summary>
	public static void ShowUnlocks(int dominantPlayer, ConstellationData cd) {
		if (instance.unlocksPanel == null) { instance.SpawnUnlocks(); }
		Instance.CurrentPanel = Instance.unlocksPanel;
		Instance.StartCoroutine(Instance.DelayedShowUnlocks(cd));
	}

	private IEnumerator DelayedShowUnlocks(ConstellationData cd)
	{
		yield return GraveyardManager.ShowNewConstellationAnimation(cd.flag);
		instance.unlocksPanel.ShowWindow(cd);
	}
		
	public void SpawnUnlocks() {
		Instance.unlocksPanel = Instantiate(Instance.unlocksPanelPrefab).GetComponent<ConstellationUnlockPanel>();
		Instance.unlocksPanel.transform.SetParent(Instance.transform, false);
	}

	/// <summary>
	/// Opens the graph-based dialogue as the overlay panel, pausing AI and limiting input to menus
	/// until OnDialogueCloseAnimationFinished restores it.
	/// </summary>
	public static void ShowNewDialogue (NewDialogueNode node, NewDialogueGraphInfo graph) {
		if (Instance.dialoguePanel == null && Instance.dialoguePanelPrefab != null) { SpawnDialogue(); }
		GameManager.PauseAI();
		Instance.dialoguePanel.gameObject.SetActive (true);
		Instance.dialoguePanel.ShowWindow (node, graph);
		PlayerManager.SetGlobalInputAccess (InputAccess.OnlyMenu);
		Instance.OverlayPanel = Instance.dialoguePanel;
	}

	public static void ShowDialogue (string text, string npcName, string portraitName, string mood,
		string choice1, string choice2, bool isTeamChoice = false, int dominantPlayer = 0)
	{
		GameManager.PauseAI();
		if (Instance.dialoguePanel == null && Instance.dialoguePanelPrefab != null) { SpawnDialogue(); }
		Instance.dialoguePanel.gameObject.SetActive (true);
		Instance.dialoguePanel.ShowWindow (text, npcName, portraitName, mood, choice1, choice2, isTeamChoice, dominantPlayer);
		PlayerManager.SetGlobalInputAccess (InputAccess.OnlyMenu);
		Instance.OverlayPanel = Instance.dialoguePanel;
		Debug.Log("Setting current panel to dialogue panel");
	}

	/// <summary>
	/// Shows the window only; unlike ShowDialogue it leaves AI, input access and the overlay slot
	/// unchanged.
	/// </summary>
	public void ShowDialoguePanel(string text, string npcName, string portraitName, string mood, string choice1, string choice2, bool isTeamChoice = false, int dominantPlayer = 0)
	{
		Instance.dialoguePanel.gameObject.SetActive (true);
		Instance.dialoguePanel.ShowWindow (text, npcName, portraitName, mood, choice1, choice2, isTeamChoice, dominantPlayer);
	}

	/// <summary>
	/// AI resumes even when the close is refused because the panel is mid-transition.
	/// </summary>
	public static void CloseDialogue () {
		GameManager.ResumeAI();
		if(instance && Instance.dialoguePanel) {
			if (Instance.dialoguePanel.IsInTransition())
			{
				Debug.LogWarning("Could not close dialog because it is in a transition.");
				return;
			}
			Instance.dialoguePanel.CloseWindow ();
		}
	}

	public static void SpawnDialogue() {
		Instance.dialoguePanel = Instantiate(Instance.dialoguePanelPrefab).GetComponent<DialoguePanel>();
		Instance.dialoguePanel.transform.SetParent(Instance.transform, false);
	}

	/// <summary>
	/// playerNumber is one-based. The simple variant is used whenever a GraveyardManager exists;
	/// nothing is shown for an empty slot.
	/// </summary>
	public static void ShowInteractPanel(int playerNumber, string verb, bool isAvailable = true) {
		// Get the PlayerData
		PlayerData pData = PlayerManager.GetPlayerInSlot(playerNumber-1);
		if (pData != null) {
			if(GraveyardManager.Instance == null) {
				if(Instance != null && Instance.interactPanels != null && Instance.interactPanels[playerNumber-1] != null) {
					Instance.interactPanels[playerNumber-1].ShowWindow(verb, isAvailable);
				}
			} else {
				if(Instance != null && Instance.simpleInteractPanels != null && Instance.simpleInteractPanels[playerNumber-1] != null) {
					Instance.simpleInteractPanels[playerNumber-1].ShowWindow(verb, isAvailable);
				}
			}
		}
	}

	public static void CloseAllInteractPanels() {
		for(int i = 1; i <= Instance.interactPanels.Count; i++) {
			CloseInteractPanel(i);
		}
		for(int i = 1; i <= Instance.simpleInteractPanels.Count; i++) {
			CloseInteractPanel(i);
		}
	}

	/// <summary>
	/// Out-of-range player numbers are ignored for each list separately.
	/// </summary>
	public static void CloseInteractPanel(int playerNumber) {
		if ((playerNumber > 0) && (playerNumber <= Instance.interactPanels.Count)) {
			Instance.interactPanels [playerNumber - 1].CloseWindow ();
		}
		if ((playerNumber > 0) && (playerNumber <= Instance.simpleInteractPanels.Count)) {
			Instance.simpleInteractPanels [playerNumber - 1].CloseWindow ();
		}
	}

	public static void ShowSpeechBubble(int playerNumber, string emotion) {
		return;
	}
	public static void ShowSpeechBubble(Transform target, string emotion) {
		return;
	}

	public static void CloseSpeechBubble(int playerNumber) {
		return;
	}
		
	/// <summary>
	/// Opens only for a valid slot whose player panel is not already showing and whose stat panel
	/// is active, and never while a CurrentPanel is set; only this player's input goes menu-only.
	/// </summary>
	public static void ShowPlayerPanel(PlayerData pData) {
		if(pData.playerNumber > 0 && pData.playerNumber <= instance.statPanels.Count && !instance.statPanels[pData.playerNumber-1].playerPanel.showing) {
			if(Instance.CurrentPanel != null) return;
			if(instance.statPanels[pData.playerNumber-1].gameObject.activeInHierarchy) { 
				instance.statPanels[pData.playerNumber-1].playerPanel.ShowWindow(pData);
				UIManager.PlayMenuOpenSound();
				PlayerManager.SetInputAccess(pData.playerNumber, InputAccess.OnlyMenu);
			}
		}
	}

	/// <summary>
	/// Restores the player's input and plays the close sound; the panel window itself is not closed
	/// here.
	/// </summary>
	public static void ClosePlayerPanel(PlayerData pData) {
		if(pData.playerNumber > 0 && pData.playerNumber <= PLAYER_COUNT_MAX) {
			PlayerManager.SetInputAccess(pData.playerNumber, InputAccess.AllowAll);
			UIManager.PlayMenuCloseSound();
		}
	}

	/// <summary>
	/// Created on first use at a fixed offset of 125 units up; later calls reactivate it.
	/// </summary>
	public static void ShowMythologyPanel (PlayerData pData) {
		if (Instance.mythologyPanel == null && Instance.mythologyPanelPrefab != null) {
			Instance.mythologyPanel = Instantiate (Instance.mythologyPanelPrefab).GetComponent<MythologyPanel>();
			Instance.mythologyPanel.transform.parent = Instance.transform;
			Instance.mythologyPanel.GetComponent<RectTransform>().localPosition = new Vector3 (0, 125, 0);
		}
		else {
			Instance.mythologyPanel.gameObject.SetActive (true);
		}
		// Disable input modules for other player panels
		for (int i = 0; i < Instance.inputModules.Length; i++) {
			if (i != pData.playerNumber - 1) {
				Instance.inputModules [i].enabled = false;
			}
		}
		PlayerManager.SetGlobalInputAccess (InputAccess.OnlyMenu);
		Instance.mythologyPanel.ShowWindow (pData);
		// Selects the panel's first button through the event system so controller navigation
		// starts there.
		Instance.eventSystem.SetSelectedGameObject (Instance.mythologyPanel.buttonSelectedOnEnable, new BaseEventData (Instance.eventSystem));
		Instance.CurrentPanel = Instance.mythologyPanel;
	}

	/// <summary>
	/// Re-enables every input module, including any that were off before the panel opened.
	/// </summary>
	public static void CloseMythologyPanel () {
		Instance.mythologyPanel.gameObject.SetActive (false);
		//Re-enable input modules
		for (int i = 0; i < Instance.inputModules.Length; i++) {
			Instance.inputModules [i].enabled = true;
		}
		Instance.CurrentPanel = null;
		PlayerManager.SetGlobalInputAccess (InputAccess.AllowAll);
	}

	/// <summary>
	/// Creates the panel if needed, then shows the given tribe data and week as the current panel.
	/// </summary>
	public static void ShowTribePanel (TribeData td, int week) {
		SpawnTribePanel ();
		PlayerManager.SetGlobalInputAccess (InputAccess.OnlyMenu);
		Instance.tribeManagementPanel.gameObject.SetActive (true);
		Instance.tribeManagementPanel.ShowWindow (td, week);
		Instance.CurrentPanel = Instance.tribeManagementPanel;
	}

	public static void SpawnTribePanel() {
		if (Instance.tribeManagementPanel == null && Instance.tribeManagementPanelPrefab != null) {
			Instance.tribeManagementPanel = Instantiate (Instance.tribeManagementPanelPrefab).GetComponent<TribeManagementPanel>();
			Instance.tribeManagementPanel.transform.SetParent (Instance.transform);
			Instance.tribeManagementPanel.GetComponent<RectTransform> ().localScale = Vector3.one;
			Instance.tribeManagementPanel.GetComponent<RectTransform> ().localPosition = new Vector3 (0, 0, 0);
			instance.tribeManagementPanel.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Pauses play, hides stat panels and shows the splash as an overlay, then deletes the five
	/// listed saves and all event flags.
	/// </summary>
	public void ShowEndOfDemoPanel() {
		PlayerManager.SetGlobalInputAccess (InputAccess.OnlyMenu);
		GameManager.PauseAI ();
		Instance.HideStatPanels ();
		if (Instance.mythSplashPanel == null) {
			Instance.mythSplashPanel = Instantiate (instance.mythSplashPanelPrefab).GetComponent<MythSplashPanel>();
			Instance.mythSplashPanel.transform.SetParent (Instance.transform);
			Instance.mythSplashPanel.GetComponent<RectTransform> ().localScale = Vector3.one;
			Instance.mythSplashPanel.GetComponent<RectTransform> ().anchoredPosition = Vector3.zero;
		}
		Instance.mythSplashPanel.gameObject.SetActive (true);
		Instance.mythSplashPanel.ShowWindow ();
		Instance.OverlayPanel = Instance.mythSplashPanel;
		SaveManager.DeleteSave("gameSaveData1");
		SaveManager.DeleteSave("gameSaveData2");
		SaveManager.DeleteSave("gameSaveData3");
		SaveManager.DeleteSave("gameSaveData4");
		SaveManager.DeleteSave("gameSaveData5");
		EventFlagManager.DeleteEventFlags();
	}

	public static void CloseEndOfDemoPanel () {
		Instance.mythSplashPanel.gameObject.SetActive (false);
		Instance.OverlayPanel = null;
		PlayerManager.SetGlobalInputAccess (InputAccess.AllowAll);
		GameManager.ResumeAI ();
	}

	public static void ShowTribePanelResults(List<TribeResultData> trds) {
		Instance.tribeManagementPanel.ShowResults (trds);
	}

	/// <summary>
	/// Clears CurrentPanel only if the tribe panel holds it, so a different panel opened on top
	/// keeps its slot.
	/// </summary>
	public static void CloseTribePanel() {
		if (instance.CurrentPanel == Instance.tribeManagementPanel) {
			Instance.CurrentPanel = null;
		}
		Instance.tribeManagementPanel.CloseWindow ();
	}

	/// <summary>
	/// Resumes AI, shows the camp panel with camp stat panels, and hides the minimap.
	/// </summary>
	public static void ShowCampPanel() {
		GameManager.ResumeAI ();
		Instance.campPanel.gameObject.SetActive(true);
		ShowCampStatPanels();
		instance.campPanel.ShowWindow();
		MiniMapLogic.ShowMiniMap (false);
	}

	public static void SpawnCampPanel() {
		if (Instance.campPanel == null && Instance.campPanelPrefab != null) {
			Instance.campPanel = Instantiate (Instance.campPanelPrefab).GetComponent<CampPanel>();
			Instance.campPanel.transform.SetParent (Instance.transform);
			Instance.campPanel.GetComponent<RectTransform> ().localScale = Vector3.one;
			Instance.campPanel.GetComponent<RectTransform> ().localPosition = new Vector3 (0, 0, 0);
			instance.campPanel.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Swaps each player's camp stat panel back for the normal stat panel and hides the activity
	/// panel.
	/// </summary>
	public static void CloseCampPanel() {
		GameManager.ResumeAI ();
		instance.campPanel.gameObject.SetActive(false);
		Instance.CurrentPanel = null;
		foreach (PlayerData pData in PlayerManager.Players) {
			Instance.statPanels [pData.playerNumber - 1].ShowWindow (pData);
			Instance.campStatPanels [pData.playerNumber - 1].CloseWindow (pData);
		}
		HideCampActivityPanel();
	}

	public static void ShowCampStatPanels() {
		foreach (PlayerData pData in PlayerManager.Players) {
			Instance.campStatPanels[pData.playerNumber - 1].ShowWindow (pData);
		}
	}

	/// <summary>
	/// Outside camp scenes the camp stat panel closes itself after 3 seconds through Invoke by
	/// method name.
	/// </summary>
	public static void ShowCampStatResult(int playerNumber, StatNames stat, int amount) {
		Instance.campStatPanels [playerNumber - 1].ShowStatChange(PlayerManager.GetPlayerInSlot(playerNumber - 1), stat, amount);
		if (!GameManager.lastLoadedLevel.Contains ("Camp")) {
			Instance.campStatPanels [playerNumber - 1].Invoke ("CloseWindow", 3f);
		}
	}

	public static void HideCampStatResult(int playerNumber) {
		Instance.campStatPanels [playerNumber - 1].ResetStatText(PlayerManager.GetPlayerInSlot(playerNumber - 1));
	}

	public static void CloseCampStatPanels() {
		foreach (CampStatPanel csp in Instance.campStatPanels) {
			csp.CloseWindow();
		}
	}

	public void HideUnusedCampStatPanels() {
		for (int i = 0; i < instance.campStatPanels.Count; i++) {
			if(PlayerManager.GetPlayerInSlot(i) == null) {
				instance.campStatPanels [i].CloseWindow();
			}
		}
	}

	/// <summary>
	/// The activity panel is the one owned by the camp panel, not the separate campActivityPanel
	/// field.
	/// </summary>
	public static void ShowCampActivityPanel(string actionName, PlayerClass playerClass, CampResult result) {
		Instance.campPanel.caPanel.Initialize(actionName, playerClass, result);
		Instance.campPanel.caPanel.gameObject.SetActive(true);
	}

	public static void HideCampActivityPanel() {
		Instance.campPanel.caPanel.gameObject.SetActive(false);
	}

	public static void ShowCampPopUp(string activityName) {
		instance.campPanel.ShowPopUp(activityName);
	}

	public static void HideCampPopUp(string activityName) {
		instance.campPanel.HidePopUp(activityName);
	}

	public static void ShowCampResultStart() {
		instance.campPanel.ShowResultStart();
	}

	public static void HideCampResultStart() {
		instance.campPanel.HideResultStart();
	}

	/// <summary>
	/// The start-up panel is the overlay until HideStartUpMessage, which also tells EventManager
	/// the start-up event is finished.
	/// </summary>
	public static void ShowStartUpMessage() {
		Debug.Log("Attempting to show start up message");
		PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);
		instance.OverlayPanel = instance.startUpPanel;
		instance.startUpPanel.ShowWindow();
	}

	public static void HideStartUpMessage() {
		Instance.OverlayPanel = null;
		Instance.startUpPanel.gameObject.SetActive(false);
		PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
		EventManager.OnNormalEventFinished(EventDataType.StartUpMessage);
	}

	/// <summary>
	/// Sets the mode flag before loading the Graveyard scene so the constellation panel there reads
	/// it.
	/// </summary>
	public static void showConstellationSky(bool endGameMode = false)
	{
		ConstellationPanel.EndGameMode = endGameMode;
		SceneManager.LoadScene("Graveyard");
	}

	public static void closeConstellationSky() {
		if (constellationPanel != null) {
			Destroy (constellationPanel.gameObject);
			constellationPanel = null;
		}
	}

	public static void SpawnCookingPanel()
	{
		if (Instance.cookingPanel == null && Instance.cookingPanelPrefab != null) {
			Instance.cookingPanel = Instantiate(Instance.cookingPanelPrefab).GetComponent<CookingPanel>();
			Instance.cookingPanel.transform.SetParent(Instance.transform);
			Instance.cookingPanel.GetComponent<RectTransform>().localScale = Vector3.one;
			Instance.cookingPanel.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
			instance.cookingPanel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// A reused panel is reset first; then the cooking player is set and the first ingredient
	/// button is selected by its index among the animated buttons.
	/// </summary>
	public static void ShowCookingPanel(int cookingPlayer)
	{
		if (!Instance.cookingPanel) { SpawnCookingPanel (); }
		if (instance.cookingPanel.initialized)
		{
			instance.cookingPanel.Reset();
		}
		Instance.cookingPanel.gameObject.SetActive(true);
		Instance.CurrentPanel = Instance.cookingPanel;

		Instance.cookingPanel.GetComponent<RectTransform>().localScale = Vector3.one;
		CookingManager.Instance.setCookingPlayer(cookingPlayer);

		instance.cookingPanel.firstIngredientButton.OnReset();

		instance.cookingPanel.SelectButton(instance.cookingPanel.animatedButtons.IndexOf(instance.cookingPanel.firstIngredientButton));
		ShowCampStatPanels();
	}

	public static void CloseCookingPanel()
	{
		Instance.cookingPanel.gameObject.SetActive(false);
		Instance.CurrentPanel = null;
	}

	public static bool IsWorldMapShown() {
		return Instance.worldMapManager != null && Instance.worldMapManager.gameObject.activeSelf;
	}

	/// <summary>
	/// Input is fully blocked while the map builds and changes to menu-only once it is the current
	/// panel.
	/// </summary>
	public static void ShowWorldMap() {
		PlayerManager.SetGlobalInputAccess(InputAccess.BlockAll);
		GameManager.PauseAI ();

		PlayMapOpenSound();

		// A map created here also generates its layout; the one made in Init does not call
		// GenerateWorldMap.
		if (Instance.worldMapManager == null && Instance.worldMapPanelPrefab != null) {
			Instance.worldMapManager = Instantiate(Instance.worldMapPanelPrefab).GetComponent<WorldMapManager>();
			Instance.worldMapManager.transform.SetParent(Instance.transform);
			Instance.worldMapManager.GenerateWorldMap();
		}

		if (Instance.worldMapManager == null) { return; }
		Instance.worldMapManager.UpdateMapChanges();
		Instance.worldMapManager.UpdateShownConnections ();
		Instance.worldMapManager.SetupCursors ();

		Instance.HideStatPanels ();

		Instance.worldMapManager.gameObject.SetActive(true);
		Instance.CurrentPanel = Instance.worldMapManager;
		PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);

		CalendarLogic.CheckForFinalDay();
		UICalendarManager.UpdateCalendarUI ();
	}

	/// <summary>
	/// Restores stat panels and full input and hides the calendar UI that ShowWorldMap updated.
	/// </summary>
	public static void CloseWorldMap() {
		GameManager.ResumeAI ();

		PlayMapClosedSound();
		Instance.ShowStatPanels ();
		Instance.CurrentPanel = null;
		Instance.worldMapManager.gameObject.SetActive(false);
		PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
		UICalendarManager.instance.gameObject.SetActive (false);
	}

	public static void ShowNewTrait(int playerNumber, Trait trait) {
		instance.statPanels [playerNumber - 1].ShowNewTrait (trait);
	}

	public static void UpdatePlayerPortraits() {
		foreach (PlayerData pData in PlayerManager.Players) {
			instance.statPanels [pData.playerNumber - 1].UpdatePortrait (pData);
		}
	}

	public static void UpdateTotemPointers() {
		DeathTotemPointerManager.UpdatePointers();
	}

	/// <summary>
	/// Revive duration comes from remaining revives: 5, 4 or 3 give 1.5 s, 2 gives 2.5 s, and any
	/// other count, such as 1, 0 or 6, gives 4 s.
	/// </summary>
	public static void ShowRevive(bool _show, GameObject playerObject, int playerNumber, GameObject _healingPlayer) {
		float revivingTime;
		if (_show)
		{
			int revives = playerObject.GetComponent<BaseStatsManager>().stats.revivesRemaining;
			switch (revives)
			{
			case 5:
				revivingTime = 1.5f;
				break;
			case 4:
				revivingTime = 1.5f;
				break;
			case 3:
				revivingTime = 1.5f;
				break;
			case 2:
				revivingTime = 2.5f;
				break;
			default:
				revivingTime = 4f;
				break;
			}
			// A player already holding a revive panel reuses it, so several healers share one
			// panel; otherwise a new one is created, registered and attached to the player.
			if (playerObject.GetComponent<PlayerControls>().attachedTotemObject != null) {
				playerObject.GetComponent<PlayerControls>().attachedTotemObject.GetComponent<RevivePanel>().SetupRevive(
					revivingTime, playerObject, playerNumber, _healingPlayer
				);
			} else {
				GameObject rp = (GameObject) GameObject.Instantiate(instance.revivePanelPrefab, Vector3.zero, Quaternion.identity);

				rp.GetComponent<RectTransform> ().SetParent (instance.transform);
				rp.GetComponent<RevivePanel>().SetupRevive(
					revivingTime, playerObject, playerNumber, _healingPlayer
				);
				instance.revivePanels.Add(rp.GetComponent<RevivePanel>());
				playerObject.GetComponent<PlayerControls>().attachedTotemObject = rp;
			}
		} else {
			// On hide, the healer is removed; the panel is destroyed and detached only once no
			// input players remain on it.
			if (playerObject.GetComponent<PlayerControls>().attachedTotemObject == null) { return; }
			playerObject.GetComponent<PlayerControls>().attachedTotemObject.GetComponent<RevivePanel>().RemoveInputPlayer(playerNumber);
			if (playerObject.GetComponent<PlayerControls>().attachedTotemObject.GetComponent<RevivePanel>().inputPlayerNumbers.Count > 0) { return; }
			instance.revivePanels.Remove(playerObject.GetComponent<PlayerControls>().attachedTotemObject.GetComponent<RevivePanel>());
			Destroy (playerObject.GetComponent<PlayerControls> ().attachedTotemObject);
			playerObject.GetComponent<PlayerControls> ().attachedTotemObject = null;
		}
	}

	/// <summary>
	/// Destroys every attached revive panel at once, whatever players were still using it.
	/// </summary>
	public static void HideRevivePanels() {
		foreach (PlayerData pData in PlayerManager.Players) {
			if (pData.controls.attachedTotemObject != null) {
				RevivePanel rp = pData.controls.attachedTotemObject.GetComponent<RevivePanel>();
				if (rp != null) {
					instance.revivePanels.Remove(rp);
					Destroy (pData.controls.attachedTotemObject);
					pData.controls.attachedTotemObject = null;
				}
			}
		}
	}

	/// <summary>
	/// Queues an UpgradeShop event using the default shopkeeper data; CloseUpgradeShopPanel ends it
	/// through EventManager.OnUpgradeFinished.
	/// </summary>
	public static void InitializeUpgradeShopPanel() {
		EventManager.AddEvent (new EventData (EventDataType.UpgradeShop, instance.defaultShopkeeperData, EventEndTrigger.WaitForFinishEvent), -1);
	}

	/// <summary>
	/// Buff icons are hidden while the shop is open and shown again on close.
	/// </summary>
	public static void ShowUpgradeShopPanel(UpgradeShopkeeperData shopkeeperData) {
		PlayerManager.SetGlobalInputAccess (InputAccess.OnlyMenu);
		instance.CurrentPanel = instance.skillUpgradePanel;
		instance.skillUpgradePanel.shopkeeperData = shopkeeperData;
		instance.skillUpgradePanel.ShowWindow ();
		foreach (PlayerData pData in PlayerManager.Players) {
			instance.statPanels [pData.playerNumber - 1].buffIconPanel.gameObject.SetActive (false);
		}
	}

	public static void CloseUpgradeShopPanel() {
		PlayerManager.SetGlobalInputAccess (InputAccess.AllowAll);
		instance.skillUpgradePanel.gameObject.SetActive (false);
		instance.skillUpgradePanel.shopkeeperData = null;
		instance.CurrentPanel = null;
		instance.ShowStatPanels ();
		foreach (PlayerData pData in PlayerManager.Players) {
			instance.statPanels [pData.playerNumber - 1].buffIconPanel.gameObject.SetActive (true);
		}
		EventManager.OnUpgradeFinished ();
	}

	public static SkillUpgradePanel GetUpgradeShopPanel() {
		if (instance != null && instance.skillUpgradePanel != null) {
			return instance.skillUpgradePanel;
		}
		return null;
	}

	/// <summary>
	/// Opens only when no current panel is set, the pause panel allows it, its throttle time has
	/// passed since the last use, and input is fully allowed; AI is paused only offline.
	/// </summary>
	public static void ShowPausePanel() {
		if(Instance.CurrentPanel != null) return; // This stops us from opening the pause panel in the campaign info page, for example.
		if (!instance.pausePanel.canShow) { return; }
		if (Time.timeSinceLevelLoad - instance.pausePanel.throttleTimer < instance.pausePanel.throttle) { return;}
		if(PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll) return;
		instance.CurrentPanel = instance.pausePanel;
		// Read after the check above, so the stored access is always AllowAll.
		instance.pausePanel.previousInputAccess = PlayerManager.GetGlobalInputAccess ();

		if (!GameSync.instance) { GameManager.PauseAI (); }
		instance.pausePanel.ShowWindow ();
	}

	public static void ClosePausePanel() {
		Debug.Log("Closing pause panel");
		instance.CurrentPanel = null;

		if (!GameSync.instance) { GameManager.ResumeAI (); }
		instance.pausePanel.CloseWindow ();
	}

	/// <summary>
	/// The Graveyard scene uses its own options panel; HideOptionsPanel closes the same one and
	/// applies its changes.
	/// </summary>
	public static void ShowOptionsPanel() {
		if (GraveyardManager.Instance != null) {
			instance.pausePanel.graveyardOptionsPanel.ShowWindow ();
		} else {
			instance.pausePanel.optionsPanel.ShowWindow ();
		}
	}

	public static void HideOptionsPanel() {
		if (GraveyardManager.Instance != null) {
			instance.pausePanel.graveyardOptionsPanel.CloseWindowApplyChanges ();
		} else {
			instance.pausePanel.optionsPanel.CloseWindowApplyChanges ();
		}
	}

	/// <summary>
	/// Checks only the normal options panel, not the graveyard one.
	/// </summary>
	public static bool OptionsPanelOpen {
		get {
			return Instance.pausePanel.optionsPanel.gameObject.activeSelf;
		}
	}

	/// <summary>
	/// Online, the change goes through the local player object so all peers see it; offline the
	/// Internal method applies it directly.
	/// </summary>
	public static void SetBossHealthBarVisible(bool visible) {
		if(GameSync.instance != null) {
			GameSync.instance.localPlayerObj.NetworkSetBossHealthBarVisible(visible);
		} else {
			InternalSetBossHealthBarVisible(visible);
		}
	}

	public static void InternalSetBossHealthBarVisible(bool visible) {
		instance.bossHealthBar.SetVisible(visible);
	}

	/// <summary>
	/// Same routing as visibility, for the health ratio.
	/// </summary>
	public static void UpdateBossHealthBar(float ratio) {
		if(GameSync.instance != null) {
			GameSync.instance.localPlayerObj.NetworkSetBossHealthBarRatio(ratio);
		} else {
			InternalSetBossHealthBarRatio(ratio);
		}
	}

	public static void InternalSetBossHealthBarRatio(float ratio) {
		instance.bossHealthBar.UpdateHealthBar(ratio);
	}

	/// <summary>
	/// Starts the quit-game dialogue with the first player.
	/// </summary>
	public static void ShowResetMessage() {
		NewDialogueManager.InitializeDialogue (instance.quitGameDialogue, PlayerManager.Players[0], true, GameManager.Instance.gameObject);
	}

	public static void ShowMessagePanel(
		GameObject sender, string title, string description,
		Vector3 camPos, bool isTeamChoice = false, int dominantPlayer = 0, string choice1Name = "Yes", string choice2Name = "No"
	) {
		GameManager.PauseAI ();
		// Passes an empty callback name to the queueing method below; camPos is not forwarded.
		ShowMessagePanelCallback (sender, title, description, string.Empty, isTeamChoice, dominantPlayer, choice1Name, choice2Name);
	}

	/// <summary>
	/// Creates the message panel on first use, switches input to menu-only and queues the message;
	/// CheckMessages makes it the overlay.
	/// </summary>
	public static void ShowMessagePanelCallback(
		GameObject sender, string title, string description, string callBackFunction = "",
		bool isTeamChoice = false, int dominantPlayer = 0, string choice1Name = "Yes", string choice2Name = "No"
	) {
		if (Instance.messagePanel == null && Instance.messagePanelPrefab != null) {
			Instance.messagePanel = Instantiate (Instance.messagePanelPrefab).GetComponent<MessagePanel>();
			Instance.messagePanel.Initialize (Instance.transform);
		}

		PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);
		Instance.messagePanel.AddToQueue (sender, title, description, callBackFunction, isTeamChoice, dominantPlayer, choice1Name, choice2Name);
	}

	/// <summary>
	/// Clears the overlay only if the message panel holds it.
	/// </summary>
	public static void CloseMessagePanel() {
		GameManager.ResumeAI ();
		Instance.messagePanel.CloseWindow ();
		PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);

		Debug.LogWarning("Current panel " + (instance.OverlayPanel != null ? instance.OverlayPanel.name : "null") + " is being nulled");
		if(Instance.OverlayPanel != null && Instance.OverlayPanel == Instance.messagePanel) {
			Instance.OverlayPanel = null;
		}
		Debug.LogWarning("Closed window");
	}

	/// <summary>
	/// Makes the message panel the overlay when CheckQueue returns true.
	/// </summary>
	public static void CheckMessages() {
		if(Instance.messagePanel.CheckQueue()) {
			Instance.OverlayPanel = Instance.messagePanel;
		}
	}

	public static bool IsShowingMessages() {
		return Instance.messagePanel != null && Instance.messagePanel.gameObject.activeSelf;
	}

	/// <summary>
	/// The screen fade animator's "Fade" bool: false fades in, true fades out.
	/// </summary>
	public static void FadeIn() {
		instance.screenFadeAnimator.SetBool("Fade", false);
	}

	public static void FadeOut() {
		instance.screenFadeAnimator.SetBool("Fade", true);
	}
}
