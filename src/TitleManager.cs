/*
 * Runs the title screen menu. The menu is a list of AnimatedButtons moved through with the system
 * player's up/down input or the mouse, and each press is dispatched on the highlighted button's
 * GameObject name. Start restores the highlighted entry from GraveyardManager.selectedMenuTarget
 * and then calls OnButtonPress on it at once, so the matching submenu reopens without a press.
 * Update handles input only while the title panel is active, resources have finished loading, no
 * movie plays and no options panel is open. After ClassSelectPanel calls StartGame, the opening
 * cutscene plays or is skipped. CutsceneComplete then starts the home town's biome resource load
 * and loads that town's intro level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using Multiplayer = UnityStandardAssets.Network;

public class TitleManager : MonoBehaviour
{

	/// <summary>
	/// Static handle to the instance; Awake overwrites it, so the last TitleManager to wake is the
	/// one reachable here.
	/// </summary>
	public static TitleManager currentTitleManager;
	/// <summary>
	/// Left empty in the inspector, it is filled from GameManager.Instance in Awake before its mode
	/// is read.
	/// </summary>
	[SerializeField]
	private GameManager gm;

	public GameObject titlePanel;
	public GameObject loadPanel;
    /// <summary>
    /// Start replaces this with the LobbyManager singleton's GameObject when one exists, which
    /// ShowOnlinePanel then needs to carry a LobbyManager.
    /// </summary>
    public GameObject lobbyPanel;			
    public GameObject homeSelectPanel;

	public Animator newGameButtonAnimator;

	/// <summary>
	/// Intro scene names, one per HomeTown; CutsceneComplete picks one from the party's home town.
	/// </summary>
	public string desertIntroLevel;
	public string mountainIntroLevel;
	public string forestIntroLevel;
	public string riverIntroLevel;
	public string snowIntroLevel;

	/// <summary>
	/// OnButtonPress matches these by GameObject name, so the names must equal its strings exactly;
	/// Awake also indexes entries 0 to 4 directly.
	/// </summary>
	public List<AnimatedButton> buttons;

	/// <summary>
	/// Used unless the localization language code is "fr-CA", which plays openingCutsceneFR
	/// instead.
	/// </summary>
	public string openingCutscene;
	public string openingCutsceneFR;

	public ClassSelectPanel csp;

	public GameObject devMode;

	private AudioBankManager abm;
	/// <summary>
	/// Position in buttons of the first highlighted entry; it starts at 1 and Start may change it
	/// to 0 or 2 from the graveyard target.
	/// </summary>
	private int index = 1;
	public AudioSource titleMusic;
	public AudioSource titleBG;

	public GameObject betaText;
	public GameObject betaMessage;

	/// <summary>
	/// The highlighted button; every change calls OnExit on the old one, then OnHighlight on the
	/// new one, always with player 1.
	/// </summary>
	private AnimatedButton curButton;

    /// <summary>
    /// In Demo mode, hides buttons 0, 2, 3 and 4 and the beta notices, and clears button 1's
    /// up/down links so navigation stays on it; buttons therefore needs at least five entries.
    /// </summary>
    private void Awake()
    {
        currentTitleManager = this;
		if (gm == null)
		{
			gm = GameManager.Instance;
		}
		if (gm.mode == GameMode.Demo)
		{
			if (betaMessage != null)
				betaMessage.SetActive(false);
			if (betaText != null)
				betaText.SetActive(false);
			buttons[0].gameObject.SetActive(false);
			buttons[2].gameObject.SetActive(false);
			buttons[3].gameObject.SetActive(false);
			buttons[4].gameObject.SetActive(false);
			buttons[1].downTarget = null;
			buttons[1].upTarget = null;
		}
        
		// The dev-mode object is shown only in Development mode and hidden in every other mode.
		devMode.SetActive(gm.mode == GameMode.Development);
	}

	// Use this for initialization
	void Start()
	{
        PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);

		// Highlights the default entry before the graveyard target is read; the block below moves
		// the highlight if that target picks another index.
		curButton = buttons[index];
		buttons[index].OnHighlight(1, false);
		newGameButtonAnimator.SetTrigger("Highlighted");
		abm = GetComponent<AudioBankManager>();
		ZLayerBasedOnY.objCount = 0;

		// During the initial network sync, hides the title panel and any ClassSelectPanel and
		// returns before any button is restored or pressed; Update then does nothing while the
		// title panel stays hidden.
		if (GameSync.gameState == GameSync.GameState.INITIAL_SYNCH)
		{
			titlePanel.SetActive (false);

			// This local shadows the csp field, so only the scene object found here is hidden.
			ClassSelectPanel csp = FindObjectOfType<ClassSelectPanel> ();
			if (csp) {
				csp.gameObject.SetActive (false);
			}

            return;
		}

        //keep track of lobby panel so we know to reset it during reset process
        if (Multiplayer.LobbyManager.s_Singleton != null)
        {
            lobbyPanel = Multiplayer.LobbyManager.s_Singleton.gameObject;
            
            // With no GameSync instance, the existing lobby manager is reset.
            if (GameSync.instance == null)
            {
                Multiplayer.LobbyManager.s_Singleton.ResetLobbyManager();
            }
        }

        // NewGame maps to 1, LoadGame to 0 and Online to 2; any other target keeps the current
        // index.
        switch (GraveyardManager.selectedMenuTarget)
		{
			case GraveyardManager.GraveyardMenuTarget.NewGame:
				index = 1;
				break;
			case GraveyardManager.GraveyardMenuTarget.LoadGame:
				index = 0;
				break;
			case GraveyardManager.GraveyardMenuTarget.Online:
				index = 2;
				break;
		}
		// OnExit runs only when the highlight actually moves to a different button.
		if (curButton != buttons[index])
			curButton.OnExit(1);

	    
		curButton = buttons[index];
		buttons[index].OnHighlight(1, false);

		// Acts on the restored entry right away. For example, an Online target highlights index 2,
		// and if that button is named "Online" the lobby panel opens.
		OnButtonPress();
	}

    /// <summary>
    /// Clones homeSelectPanel and destroys the original, then points the field at the clone. It
    /// hides the clone's network class panel, blocks manual closing, gives it this manager and
    /// shows it. Next it enables the AnimatedButton of every unlocked HomeTownButton found. It sets
    /// the game state to PLAYING, and in a networked game it copies the local player slot into the
    /// lobby manager and refreshes its buttons.
    /// </summary>
    public void ReplaceHomeSelectionPanel()
    {
        Debug.LogError("TitleManager: actually replacing Home Selection");

        // The clone is made before the Destroy call, because the source object must still exist to
        // be copied.
        GameObject hsp = GameObject.Instantiate(homeSelectPanel);
        hsp.SetActive(true);
        HomeSelectionPanel homeSelectPane = hsp.GetComponent<HomeSelectionPanel>();

        GameObject.Destroy(homeSelectPanel.gameObject);

        homeSelectPanel = homeSelectPane.gameObject;

        homeSelectPane.networkClassSelectPanel.gameObject.SetActive(false);
        homeSelectPane.allowManualWindowClose = false;

        homeSelectPane.tm = this;

        homeSelectPane.ShowWindow();

        // FindObjectsOfType returns only active objects, so unlocked buttons on inactive objects
        // stay disabled.
        foreach (var candidateBtn in GameObject.FindObjectsOfType<HomeTownButton>())
        {
            if (candidateBtn.unlocked)
            {
                candidateBtn.GetComponent<AnimatedButton>().enabled = true;
            }
        }

        if (GameSync.IsServer())
        {
			//all networked players are added and have this function call, so do nothing
        }

        // Set to PLAYING whether or not this instance is the server.
        GameSync.gameState = GameSync.GameState.PLAYING;

        if (GameSync.instance)
        {
            Multiplayer.LobbyManager.localPlayerSlot = GameSync.instance.localPlayerSlot;
            // The end-of-game button sprites follow whether the local player's slot has a
            // joystick.
            EndOfGameButtonSpriteSwapper.isLocalPlayerUsingJoystick = ControllerManager.PlayerSlotHasJoystick(GameSync.instance.localPlayerSlot);
            Multiplayer.LobbyManager.s_Singleton.updateButtonsSlot();
        }
    }

	// Update is called once per frame
	void Update()
	{
		if (CutscenePlayer.Instance && CutscenePlayer.Instance.moviePlaying)
			return;

		// Menu input is ignored until ResourceLoader exists and reports finished loading.
		if (!ResourceLoader.HasInstance || !ResourceLoader.Instance.FinishedLoading) return;

		if (!titlePanel.activeSelf)
			return;

        // While the options panel or its keybinding panel is open, the title menu ignores input so
        // both don't react to the same press.
        if (UIManager.Instance != null && UIManager.Instance.pausePanel.optionsPanel.gameObject.activeSelf)
        {
            return;
        }


        if (UIManager.Instance != null && UIManager.Instance.pausePanel.optionsPanel.keybindingPanel.gameObject.activeSelf)
        {
            return;
        }

		Player systemPlayer = ReInput.players.SystemPlayer;
		MenuInput systemMI = GameManager.GetSystemMenuInput();

		// While a constellation panel exists, it gets the system input and the title panel is made
		// invisible and non-interactive; otherwise it is restored to full alpha every frame.
		if (UIManager.constellationPanel != null)
        {
			UIManager.constellationPanel.UpdateSystemInput();

			CanvasGroup group = titlePanel.GetComponent<CanvasGroup>();
			group.alpha = 0f;
			group.interactable = false;
			group.blocksRaycasts = false;
        }
        else
        {
            CanvasGroup group = titlePanel.GetComponent<CanvasGroup>();
            group.alpha = 1f;
            group.interactable = true;
            group.blocksRaycasts = true;

            // Confirm is handled before navigation, so a confirm and a move in the same frame act
            // on the button highlighted before the move.
            if (systemMI.Confirm)
            {
                OnButtonPress();
            }
			if (systemPlayer.GetButtonDown("Reset"))
			{
				UIManager.showConstellationSky(false);
			}


            // Up and Down chain from one candidate, so if both are pressed the down move starts
            // from the button found above.
            AnimatedButton candidateButton = curButton;
            if (systemMI.Up)
            {
                candidateButton = candidateButton.FindNextButton(Vector2.up, null);
            }
            if (systemMI.Down)
            {
                candidateButton = candidateButton.FindNextButton(Vector2.down, null);
            }
            if (candidateButton != curButton)
            {
                curButton.OnExit(1);
                curButton = candidateButton;
                curButton.OnHighlight(1, false);
            }
        }
	}

	/// <summary>
	/// Dispatches on curButton's name; names that match none of the branches do nothing. New Game
	/// with all save slots full opens the load panel instead, without the confirm sound, and
	/// Options plays no sound.
	/// </summary>
	public void OnButtonPress()
	{
		if (curButton.name == "New Game")
		{
			if (SaveManager.SaveSlotsFull)
			{
				HideTitlePanel();
				ShowLoadPanel();
			}
			else
			{
				abm.Play("Confirm");
				ShowClassSelectPanel();
			}

		}
		else if (curButton.name == "Exit Game")
		{
			abm.Play("Confirm");
			Debug.Log("Quitting");
			Application.Quit();
		}
		else if (curButton.name == "Load Game")
		{
			abm.Play("Confirm");
			HideTitlePanel();
			ShowLoadPanel();
		}
		else if (curButton.name == "Options")
		{
            UIManager.ShowOptionsPanel();
		}
		else if (curButton.name == "Online")
		{
			abm.Play("Confirm");
			HideTitlePanel();
            // ShowOnlinePanel is an iterator, so it only runs when started as a coroutine.
            StartCoroutine(ShowOnlinePanel());
		}
		else if (curButton.name == "Feedback")
		{
			abm.Play("Confirm");
			Application.OpenURL("http://feedback.example/form");
		}
	}

	public void OnMouseButtonHover(AnimatedButton ab)
	{
		curButton.OnExit(1);
		curButton = ab;
		curButton.OnHighlight(1, false);
	}

	/// <summary>
	/// Acts on curButton rather than on the argument, which relies on OnMouseButtonHover having
	/// already moved the highlight to the clicked button.
	/// </summary>
	public void OnMouseClick(AnimatedButton ab)
	{
		OnButtonPress();
		curButton.OnPress(1, true);
	}

	public void ShowClassSelectPanel()
	{
		titlePanel.SetActive(false);
		csp.ShowWindow();
	}

	//called by ClassSelectPanel after player is done selecting classes
	public void StartGame()
	{
		// Clears the current UI panel and the used deeds, then starts world map generation
		// asynchronously before the cutscene or the level load begins.
		UIManager.Instance.CurrentPanel = null;

        GameManager gmInstance = GameManager.Instance;
        MythGenerationManager mmInstance = gmInstance.GetComponent<MythGenerationManager>();
        mmInstance.ClearUsedDeeds();

		WorldMapManager.instance.GenerateWorldMapAsync();

		// Play Opening Cutscene
		if (openingCutscene != null)
		{
			// Fades titleBG out over one second while the movie starts.
			StartCoroutine("FadeOut");

			if (I2.Loc.LocalizationManager.CurrentLanguageCode == "fr-CA")
			{
				// Hands over this object and the name of CutsceneComplete, the method the else
				// branch below calls directly.
				CutscenePlayer.PlayMovieTexture(openingCutsceneFR, gameObject, "CutsceneComplete", true);
			}
			else
			{
				CutscenePlayer.PlayMovieTexture(openingCutscene, gameObject, "CutsceneComplete", true);
			}

			// Only the cutscene branch hides the class select panel.
			csp.gameObject.SetActive(false);
		}
		else
		{
			CutsceneComplete();
		}


		// Runs after the cutscene or level load has been started, so in the no-cutscene branch the
		// level load is already requested by then.
		SaveManager.UpdateSaveIndex(GameSync.instance != null);
		
		CampManager.campedTimes = 0;
		GraveyardManager.allowPausePanel = true;

	}

	/// <summary>
	/// Each frame it subtracts that frame's delta time from titleBG volume until one second has
	/// passed, so a volume of 1 ends near 0. At 60 fps, for example, each step removes about
	/// 0.0167.
	/// </summary>
	IEnumerator FadeOut()
	{
		float timer = 0;
		float duration = 1.0f;

		while (duration > timer)
		{
			// Yields first, so the first decrement happens on the frame after the coroutine
			// starts.
			yield return null;
			titleBG.volume -= Time.deltaTime;
			timer += Time.deltaTime;
		}
	}

	public void ShowTitlePanel()
	{
		titlePanel.SetActive(true);
	}
    
	public void HideTitlePanel()
	{
		titlePanel.SetActive(false);
	}

	//called by load panel
	public void HideLoadPanel()
	{
		loadPanel.SetActive(false);
	}

	public void ShowLoadPanel()
	{
		loadPanel.SetActive(true);
	}

    //called by onlinePanel
    public IEnumerator ShowOnlinePanel()
    {
        // Activates the lobby panel, then switches its LobbyManager to the main menu panel; the
        // coroutine yields once and ends.
        lobbyPanel.SetActive(true);

        Multiplayer.LobbyManager lobbyMgr = lobbyPanel.GetComponent<Multiplayer.LobbyManager>();

        lobbyMgr.ChangeTo(lobbyMgr.mainMenuPanel);

        yield return null;
    }

	
    public void HideOnlinePanel()
    {

    }

	/// <summary>
	/// Starts the biome resource load before choosing the level. A home town outside the five cases
	/// leaves levelName empty, and that empty name is passed to LoadLevel.
	/// </summary>
	void CutsceneComplete()
	{
		StartResourceLoad();
		string levelName = string.Empty;
		switch (PlayerManager.Instance.partyData.homeTown)
		{
			case HomeTown.HomeDesert:
				levelName = desertIntroLevel;
				break;
			case HomeTown.HomeMountain:
				levelName = mountainIntroLevel;
				break;
			case HomeTown.HomeForest:
				levelName = forestIntroLevel;
				break;
			case HomeTown.HomeRiver:
				levelName = riverIntroLevel;
				break;
			case HomeTown.HomeSnow:
				levelName = snowIntroLevel;
				break;
		}
		GameManager.LoadLevel(levelName, string.Empty);
	}

	/// <summary>
	/// Starts loading overworld map objects based on which home town the player is from.
	/// </summary>
	void StartResourceLoad()
	{
		Debug.Log("Starting resource load");
		// Biome keys passed to LoadByBiome; HomeForest loads the "jungle" biome.
		switch (PlayerManager.Instance.partyData.homeTown)
		{
			case HomeTown.HomeDesert:
				ResourceLoader.Instance.LoadByBiome("desert");
				break;
			case HomeTown.HomeMountain:
				ResourceLoader.Instance.LoadByBiome("mountain");
				break;
			case HomeTown.HomeForest:
				ResourceLoader.Instance.LoadByBiome("jungle");
				break;
			case HomeTown.HomeRiver:
				ResourceLoader.Instance.LoadByBiome("river");
				break;
			case HomeTown.HomeSnow:
				ResourceLoader.Instance.LoadByBiome("snow");
				break;
				
		}
        // Networked sessions also register the network prefabs after the biome load has started.
        if (GameSync.instance != null)
        {
            ResourceLoader.Instance.RegisterNetworkPrefabs();
        }
        
	}
}
