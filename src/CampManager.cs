/*
 * Runs one camp phase: players pick camp activities, and once every occupied slot has a choice the
 * server or offline game rolls each player's result, picks dialogue events and plays the result
 * visuals. StartCamp and SelectActivity are static entry points that go through the Instance
 * singleton and pass choices over GameSync when networked. ProcessTurn fills followUpEvents,
 * generalEvent and trds; on the server it sends the events by RPC and the result qualities through
 * GameSync.campResults, which clients apply in NetSetCampFollowUpEvent, NetSetCampGeneralEvent and
 * OnResultSyncComplete. StartResultVisuals then hides the player sprites, waits on the cooking
 * panel and sync points, and shows results one player at a time through
 * AddCampResultsDialogueEvent. EndCampManagement restores the players and moves on to the world
 * map or the demo end.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using System;

public partial class CampManager : MonoBehaviour
{
    /// <summary>
    /// One entry per player result, appended by ProcessTurn and read by
    /// GetPlayerWithHighestPriority, OnResultSyncComplete, StartResultVisuals and
    /// AddCampResultsDialogueEvent.
    /// </summary>
    [SerializeField]
    private List<TribeResultData> trds = new List<TribeResultData>();

    /// <summary>
    /// Keyed by camp activity name; each list holds the loaded tribe events whose
    /// triggeringStructures include that activity's ts, built in Init.
    /// </summary>
    private Dictionary<string, List<TribeEvent>> tribeEventsDict = new Dictionary<string, List<TribeEvent>>();

    //This is the position of players and camera in the various locations
    public GameObject[] spawnPointOverrides;

    //The reference to the gameobject component of the manager, more convinient and less resource intesive than GetComponent on every call
    public static CampManager Instance = null;

    //Offset added to the camp camera position
    public Vector3 campCameraOffset;

    //The current selected activity atached with the ones of the players
    public string[] selectedActivities;

    //The list of camp activities we have.
    public List<CampActivity> campActivities;

    //The event selector picks the general camp dialogue for the player triggering the general event.
    public NewDialogueSelector generalEventSelector;
    public NewDialogueSelector enterCampMessage;
    /// <summary>
    /// Triggered on the server in EndCampManagement, with the first player's object as the
    /// interactor.
    /// </summary>
    public NewDialogueSelector exitCampMessage;

    /// <summary>
    /// Optional; if assigned, it is switched off when the camp starts.
    /// </summary>
    public GameObject bonfireAudio;

    //If no one has selected an activity, return false
    public bool ActivitiesInUse
    {
        get
        {
            // Returns true at the first slot holding a non-empty name. selectedActivities is
            // allocated in Init, so this needs Init to have run.
            for (int i = 0; i < selectedActivities.Length; i++)
            {
                if (!string.IsNullOrEmpty(selectedActivities[i]))
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Set when the cooking panel opens; StartResultVisuals polls it every 0.3 seconds until
    /// OnCookingPanelEnded clears it.
    /// </summary>
    private bool isCookingPanelActive;

    /// <summary>
    /// True from the sync point just before results are shown until all results have been shown.
    /// </summary>
    public bool isShowingResults;
    /// <summary>
    /// Number of results already queued by AddCampResultsDialogueEvent; reset to 0 before results
    /// start, and reaching trds.Count ends the current sync operation.
    /// </summary>
    private int showingResultsPlayerCount;

    /// <summary>
    /// Static, so the count outlives this instance; EndCampManagement increments it and the demo
    /// ends once it reaches 2.
    /// </summary>
    public static int campedTimes = 0;

    public List<DialogueNPC> leaders = new List<DialogueNPC>();
    /// <summary>
    /// Set by StartCamp; after that SelectActivity ignores all calls.
    /// </summary>
    bool campStarted = false;

    void Awake()
    {
        // The first instance becomes the shared Instance; any later one destroys its own
        // GameObject.
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);

        CameraManager.SetCameraDefaultMode(CameraMode.Locked, transform.position);
        CameraManager.SetCameraMode(CameraMode.Locked, Vector3.zero, null, 10f);
        // From date index 2 onward the camp always takes place at night.
        if (CalendarLogic.GetCurrentDateIndex() >= 2)
        {
            CalendarLogic.timeOfDay = TimeOfDay.Night;
        }
        // Timed events are checked here only when there is no GameSync, that is, in an offline
        // game.
        if (GameSync.instance == null)
        {
			CalendarLogic.instance.CheckForTimedEvents();
		}
    }

    void Start()
    {
        // Init is a coroutine because it must wait for the UI and player controls to exist.
        StartCoroutine("Init");
    }

    /// <summary>
    ///     Resets camera, places the players at their spawn points and collects the tribe events of each camp activity
    /// </summary>
    private IEnumerator Init()
    {
        // The camera goes to a fixed base point shifted by campCameraOffset, so each camp scene
        // can adjust the view from the inspector.
        CameraManager.SetCameraMode(CameraMode.Locked, new Vector3(6.25f, 15f, -100f) + campCameraOffset, null, 10f);
        // Yields once per frame until the UI manager, its camp panel and the first player's
        // controls are all ready; everything below depends on them.
        while (UIManager.Instance == null ||
            UIManager.Instance.campPanel == null ||
            PlayerManager.Players[0].controls == null)
        {
            yield return new WaitForEndOfFrame();
        }

        UIManager.ShowCampPanel();
        // One slot per player slot; a null or empty entry means that slot has not chosen yet.
        selectedActivities = new string[PlayerManager.PlayerSlotCount];
        List<PlayerData> players = PlayerManager.Players;
        // Players beyond the number of spawn points keep their current position.
        for (int i = 0; i < players.Count && i < spawnPointOverrides.Length; i++)
        {
            players[i].controls.transform.position = spawnPointOverrides[i].transform.position;
        }

        tribeEventsDict = new Dictionary<string, List<TribeEvent>>();
        foreach (CampActivity ca in campActivities)
        {
            List<TribeEvent> tribeEvents = new List<TribeEvent>();
            foreach (TribeEvent te in ResourceLoader.Instance.tribeEvents)
            {
                if (te == null)
                {
                    Debug.Log("TE is null!");
                }
                if (ca == null)
                {
                    Debug.Log("CA is null!");
                }
                if (ca.ts == null)
                {
                    Debug.Log("TS is null!");
                }
                // Matches by the activity's ts being listed among the event's triggering
                // structures.
                if (te.triggeringStructures.Contains(ca.ts))
                {
                    tribeEvents.Add(te);
                }
            }

            // Dictionary.Add throws on a repeated key, so activity names must be unique.
            tribeEventsDict.Add(ca.name, tribeEvents);
        }
    }

    public static void StartCamp(string[] campChoices, bool fromServer = false)
    {
        // A server receiving its own relayed call ignores it, so the camp is not started twice.
        if (GameSync.IsServer() && fromServer)
            return;

        if (GameSync.IsServer())
            GameSync.instance.localPlayerObj.CallCmdStartCamp(campChoices);

        // Copies by index; campChoices must be at least as long as selectedActivities.
        for (int c = 0; c < Instance.selectedActivities.Length; c++)
        {
            Instance.selectedActivities[c] = campChoices[c];
        }

        // Only the server, an offline game, or a relayed call goes on to process the turn.
        if (GameSync.IsServerOrOffline() || fromServer)
		{
			if(Instance.bonfireAudio)
			{
				Instance.bonfireAudio.SetActive(false);
			}
			Instance.campStarted = true;
            Instance.ProcessTurn();
		}
    }

    /// <summary>
    ///     Asks the selected player to use a specific campActivity
    ///     and starts the camp once every player has chosen
    /// </summary>
    /// <param name="playerNumber"> The player to instruct to execute the action</param>
    /// <param name="activityName"> Name of the corresponding action in the main activity dictionary</param>
    public static void SelectActivity(int playerNumber, string activityName, bool fromServer = false)
    {
        // Once the camp has started, further selections are ignored.
        if (Instance.campStarted)
            return;
        UIManager.ShowSpeechBubble(playerNumber, "Silent");

        // Clears dialogue events left from the previous turn before a new choice is made.
        for (int i = 0; i < 4; i++)
        {
            Instance.followUpEvents[i] = null;
        }

        Instance.generalEvent = null;

        CampActivity campActivity = Instance.campActivities.Find(c => c.name == activityName);

        // playerNumber is 1-based, so player 2 uses slot 1. Nothing happens if no activity has
        // this name or AddPlayer refuses the player.
        if (campActivity != null && campActivity.AddPlayer(PlayerManager.GetPlayerInSlot(playerNumber - 1).controls))
        {
            Instance.selectedActivities[playerNumber - 1] = activityName;
            // Only local calls are relayed, so a call that arrived from the server is not sent
            // back.
            if (GameSync.instance && !fromServer)
            {
                GameSync.instance.localPlayerObj.CallCmdSelectCampActivity(playerNumber, activityName);
            }
            PlayerManager.RefreshInteractables();

            //Single player? Don't wait for the rest
            for (int c = 0; c < Instance.selectedActivities.Length; c++)
            {
                if (PlayerManager.GetPlayerInSlot(c) != null && string.IsNullOrEmpty(Instance.selectedActivities[c]))
                    return;
            }
            if (GameSync.IsServerOrOffline())
                StartCamp(Instance.selectedActivities);
        }
    }

    public static void UnselectActivity(int playerNumber, string activityName, bool fromServer = false)
    {
        // The slot is cleared in every case. Offline, only the slot changes here; networked, a
        // local call is relayed, and a relayed call also removes the player from the activity if
        // still listed there.
        Instance.selectedActivities[playerNumber - 1] = string.Empty;
        if (GameSync.instance)
        {
            if(!fromServer)
            {
                GameSync.instance.localPlayerObj.CallCmdUnselectCampActivity(playerNumber, activityName);
            }
            else
            {
                CampActivity ca = Instance.campActivities.Find(c => c.name == activityName);
                PlayerControls pc = PlayerManager.GetPlayerControlsInSlot(playerNumber - 1);
                if (ca && ca.pcs.Contains(pc))
                {
                    ca.RemovePlayer(pc, fromServer);
                }
            }
        }
        PlayerManager.RefreshInteractables();
    }

    /// <summary>
    /// Indexed by 0-based slot, four slots; a null entry means no follow-up event for that slot.
    /// </summary>
    public NewDialogueGraphInfo[] followUpEvents = new NewDialogueGraphInfo[4];
    public NewDialogueGraphInfo generalEvent;
    /// <summary>
    /// 1-based player number, matching PlayerData.playerNumber.
    /// </summary>
    public int playerTriggeringGeneralEvent;

    /// <summary>
    /// Tries priority levels 1, 2 and 3 in that order and returns a random player among results at
    /// the first level that has any. If trds holds results for players 1 and 3 at priority 2 and
    /// none at priority 1, it returns 1 or 3. ProcessTurn calls it before this turn's results are
    /// appended.
    /// </summary>
    private int GetPlayerWithHighestPriority()
    {
        for (int i = 1; i <= 3; i++)
        {
            List<TribeResultData> prioritizedResults = trds.FindAll(trd => trd.ca.ts.followUpEventPriority == i);
            if (prioritizedResults.Count > 0)
                return prioritizedResults[UnityEngine.Random.Range(0, prioritizedResults.Count)].playerNumber;
        }

        Debug.Log("Default case");
        // Random.Range with ints excludes the upper bound, so this yields 1 to PlayerCount.
        return UnityEngine.Random.Range(1, PlayerManager.PlayerCount + 1);
    }

    /// <summary>
    ///     After all players are done with their actions, go through the camp activities.
    ///     Pick the dialogue events and determine the result of each player's activity
    /// </summary>
    public void ProcessTurn()
    {
        // Events are chosen only offline or on the server; clients receive them through
        // NetSetCampFollowUpEvent and NetSetCampGeneralEvent.
        if (GameSync.instance == null || GameSync.IsServer())
        {
            //General events and individual events
            playerTriggeringGeneralEvent = GetPlayerWithHighestPriority();
            Debug.LogError("General event!: " + playerTriggeringGeneralEvent);

            generalEvent = generalEventSelector.GetDialogue(PlayerManager.GetPlayerInSlot(playerTriggeringGeneralEvent - 1));
            foreach (PlayerData pd in PlayerManager.Players)
            {
                // The player who triggers the general event gets no follow-up event, unless no
                // general event was picked.
                if (pd.playerNumber != playerTriggeringGeneralEvent || generalEvent == null)
                {
                    int slot = pd.playerNumber - 1;
                    // Each player's selectedActivities entry must name an activity in
                    // campActivities, or ca is null here.
                    CampActivity ca = campActivities.Find(c => c.name == selectedActivities[slot]);
                    followUpEvents[slot] = ca.eventSelector.GetDialogue(pd);
                }
            }
        }
        if (GameSync.IsServer())
        {
            for (int i = 0; i < 4; i++)
            {
                // Follow-up events are not sent for slots whose activity is "Cook".
                if (followUpEvents[i] != null && selectedActivities[i] != "Cook")
                {
                    Debug.Log("Host: Sending follow up event for player in slot " + i);

                    GameSync.instance.CallRpcSetCampFollowUpEvent(followUpEvents[i].dialogueGraphId, i);
                }
            }

            if (generalEvent != null)
            {
                GameSync.instance.CallRpcSetCampGeneralEvent(generalEvent.dialogueGraphId, playerTriggeringGeneralEvent);
            }
        }
    
        if (GameSync.instance)
        {
            // OnResultSyncComplete runs when this sync operation completes, replacing locally
            // rolled results with the server's.
            GameSync.instance.StartSyncOperation(OnResultSyncComplete);
        }

		//Process all the player actions
		foreach (PlayerData pd in PlayerManager.Players)
		{
			int i = pd.playerNumber -1;
			
			TribeResultData trd = new TribeResultData();
			
			Debug.Log("Handling " + pd.playerName);
			
			//Get the reference to the camp activity
			CampActivity ca = campActivities.Find(c => c.name == selectedActivities[i]);
            
			//Find the specified TribeAction
			TribeAction ta = ca.ts.action;
			
			CampResult result;
			
			// Activities that allow several players always give the poor result, and the dialogue
			// camera takes the first position marker.
			if(ta.allowMultipleSelection)
			{
				trd.tar = ta.badResult;
				result = CampResult.Poor;
				
				//Set up dialogue camera target
				trd.cameraPos = ca.cameraPosMarkers[0].transform.position;
			}
			//Check the great result
			else if (CheckPlayerStatReqs(pd, ta.greatResult))
			{
				trd.tar = ta.greatResult;
				result = CampResult.Great;
			}
			//Then the average result
			else if (CheckPlayerStatReqs(pd, ta.avrgResult))
			{
				trd.tar = ta.avrgResult;
				result = CampResult.Average;
			}
			//Default to the poor result
			else
			{
				trd.tar = ta.badResult;
				result = CampResult.Poor;
			}
			// Only the z of the camera position is forced; x and y stay as set above, or default
			// when no marker was used.
			trd.cameraPos.z = -100;
			//Construct the TribeResultData to commemorate the result. (useful for dialogue callbacks etc)
			trd.ca = ca;
			trd.playerName = pd.playerName;
			trd.playerClass = pd.playerClass;
			trd.playerNumber = pd.playerNumber;
			trd.tribeAction = ta;
			trd.result = result;

			Instance.trds.Add(trd);

            // The server records each quality so clients can overwrite their own rolls in
            // OnResultSyncComplete.
            if (GameSync.IsServer())
            {
				GameSync.CampResultNetData result_netdata = new GameSync.CampResultNetData();
				result_netdata.activity = selectedActivities[i];
				result_netdata.resultQuality = trd.result;
				result_netdata.playerNumber = trd.playerNumber;
				GameSync.instance.campResults.Add(result_netdata);
            }
		}

        StartCoroutine(StartResultVisuals(Instance.trds));
    }

    public void NetSetCampFollowUpEvent(string eventGraphId, int playerSlot)
    {
        // Resolves the graph id sent by the server into the loaded dialogue graph for that 0-based
        // slot.
        followUpEvents[playerSlot] = ResourceLoader.Instance.GetDialogueGraph(eventGraphId);
        Debug.LogError("Received follow up event " + followUpEvents[playerSlot].dialogueGraphId);
    }

    public void NetSetCampGeneralEvent(string eventGraphId, int player)
    {
        generalEvent = ResourceLoader.Instance.GetDialogueGraph(eventGraphId);
        playerTriggeringGeneralEvent = player;
         Debug.LogError("Received general event " + generalEvent.dialogueGraphId);
    }

    void OnResultSyncComplete()
    {
        // Each server result is matched to a local result by activity name and player number.
        foreach (GameSync.CampResultNetData netResult in GameSync.instance.campResults)
        {
            TribeResultData trd = new TribeResultData();
            int i = 0;
            for (i = 0; i < Instance.trds.Count; i++)
            {
                if (Instance.trds[i].ca.name == netResult.activity && Instance.trds[i].playerNumber == netResult.playerNumber)
                {
                    trd = Instance.trds[i];
                    break;
                }
            }
            // Player numbers here are 1-based, so playerNumber 0 is taken to mean no local result
            // matched.
            if (trd.playerNumber == 0)
            {
                Debug.LogError("Could not find corresponding camp activity result!");
                continue;
            }

            TribeAction ta = trd.ca.ts.action;
            // Resets the action result to the quality the server rolled, so every machine shows
            // the same outcome.
            switch (netResult.resultQuality)
            {
                case CampResult.Poor:
                    trd.tar = ta.badResult;
                    break;
                case CampResult.Average:
                    trd.tar = ta.avrgResult;
                    break;
                case CampResult.Great:
                    trd.tar = ta.greatResult;
                    break;
            }
            trd.result = netResult.resultQuality;
            // Writes the updated entry back at the matched index.
            Instance.trds[i] = trd;
        }
    }

    /// <summary>
    /// -1 means no slot shown yet; a repeated call for the same slot is ignored.
    /// </summary>
    private int showingResultsLastPlayerSlot = -1;

    /// <summary>
    /// playerSlot is 0-based; the result shown is the one whose playerNumber is playerSlot + 1.
    /// </summary>
    public void AddCampResultsDialogueEvent(int playerSlot)
    {
        Debug.Log("AddCampResultsDialogueEvent was called with playerSlot: " + playerSlot + "/ old: " + showingResultsLastPlayerSlot);
        if (showingResultsLastPlayerSlot == playerSlot)
            return;
        else
            showingResultsLastPlayerSlot = playerSlot;

        if (showingResultsPlayerCount >= Instance.trds.Count)
        {
            Debug.LogError("Trying to show results for index " + showingResultsPlayerCount + " but index is too big");
            return;
        }

        if (showingResultsPlayerCount >= Instance.trds.Count)
        {
            Debug.LogError("Trying to show results for index " + showingResultsPlayerCount + " but index is too big");
            return;
        }

        TribeResultData trd = Instance.trds.Find(t => t.playerNumber == playerSlot + 1);
        // Queues the result animation for this player's action, class and quality.
        EventManager.AddEvent(new EventData(EventDataType.TribeManagementAnim, EventEndTrigger.Immediate, CameraMode.Locked,
            trd.tribeAction.actionName, Camera.main.transform, trd.playerClass, trd.result), -1);

        ++showingResultsPlayerCount;
        // After the last result is queued, the sync operation started in StartResultVisuals is
        // ended.
        if (showingResultsPlayerCount >= Instance.trds.Count)
        {
            if (GameSync.instance)
                GameSync.instance.EndSyncOperation();
        }
    }

    private IEnumerator StartResultVisuals(List<TribeResultData> trds)
    {
        if (GameSync.instance)
        {
            // Networked, waits for the sync operation started in ProcessTurn to finish first.
            while (GameManager.waitingForSync)
            {
                yield return null;
            }
        }

        // Player sprites, animators and shadows are hidden during results; EndCampManagement turns
        // them back on.
        foreach (PlayerData pd in PlayerManager.Players)
        {
            pd.controls.GetComponent<Animator>().enabled = false;
            pd.controls.GetComponent<SpriteRenderer>().enabled = false;
            pd.controls.shadow.enabled = false;
        }

        UIManager.CloseCampStatPanels();
        UIManager.ShowCampResultStart();
        // Shows the results banner for half a second.
        yield return new WaitForSeconds(.5f);
        UIManager.HideCampResultStart();

        foreach (CampActivity camp in campActivities)
        {
            camp.enabled = false;
        }

        // Player numbers start at 1, so -1 means nobody cooked; if several did, the last one found
        // is used.
        int cookingplayer = -1;
        //result panels.
        for (int i = 0; i < trds.Count; i++)
        {
            if (trds[i].ca.ts.action.actionName == "Cook")
            {
                cookingplayer = trds[i].playerNumber;
            }
        }

        if (cookingplayer > 0)
        {
            Debug.Log("Found cook activity for player " + cookingplayer + ", starting cooking panel.");
            isCookingPanelActive = true;
            UIManager.ShowCookingPanel(cookingplayer);
            UIManager.CloseCampStatPanels();

            // Held here until OnCookingPanelEnded clears the flag.
            while (isCookingPanelActive)
            {
                yield return new WaitForSeconds(.3f);
            }
            UIManager.CloseCookingPanel();
        }

        // A sync barrier: this machine starts and at once ends an operation, then waits until the
        // others have too.
        if (GameSync.instance)
        {
            GameSync.instance.StartSyncOperation(null);
            isShowingResults = true;
            GameSync.instance.EndSyncOperation();
            while (GameManager.waitingForSync)
            {
                yield return null;
            }
        }

        if (GameSync.instance)
        {
            // Opened here and ended by AddCampResultsDialogueEvent after the last result is shown.
            GameSync.instance.StartSyncOperation(null);
        }

        showingResultsPlayerCount = 0;
        showingResultsLastPlayerSlot = -1;
        // The server tells all machines by RPC to show results; offline calls ShowResults
        // directly.
        if (GameSync.IsServer())
        {
            GameSync.instance.CallRpcShowCampResults();
        }
        else if (GameSync.instance == null)
        {
            ShowResults();
        }

        while (GameManager.waitingForSync)
        {
            yield return null;
        }

        isShowingResults = false;
        // After every result has been shown, time of day advances and the end of tribe management
        // is queued.
        CameraManager.Instance.TeleportToTarget(null);
        CalendarLogic.IncreaseTimeOfDay();
        EventManager.AddEvent(new EventData(EventDataType.TribeManagementEnd, EventEndTrigger.Immediate, CameraMode.Locked, CameraManager.Instance.cameraPos), -1);
    }

    public void OnCookingPanelEnded()
    {
        Debug.Log("Received message OnCookingPanelEnded");
        // Lets StartResultVisuals leave its wait loop and close the cooking panel.
        isCookingPanelActive = false;
    }

    public void EndCampManagement()
    {
        // Counts completed camps; the demo check below reads it.
        campedTimes += 1;
        Debug.Log("Camped " + campedTimes + " times");
        for (int i = 0; i < 4; i++)
        {
            followUpEvents[i] = null;
        }
        generalEvent = null;

		// The camera locks on the current tracking target at z -10.
		Vector3 lockedCamPos = CameraManager.Instance.trackingTarget.transform.position;
		lockedCamPos.z = -10f;
		EventManager.AddEvent(new EventData(EventDataType.Camera, EventEndTrigger.Immediate,
			CameraMode.Locked, lockedCamPos), -1);
        //Make players visible again
        foreach (PlayerData pd in PlayerManager.Players)
        {
            pd.controls.GetComponent<SpriteRenderer>().enabled = true;
            pd.controls.shadow.enabled = true;
            pd.controls.GetComponent<Animator>().enabled = true;
            pd.controls.GetComponent<Animator>().Play("Idle");
        }

        // Only the server triggers the exit message, with the first player as the interactor.
        if (GameSync.IsServer())
        {
            exitCampMessage.OnInteractSuccessful(PlayerManager.Players[0].controls.gameObject);
        }

        UIManager.CloseCampPanel();

        //If in demo mode and if done once already, end demo.
        if (GameManager.Mode == GameMode.Demo && campedTimes >= 2)
        {
            Debug.Log("Demo is over!");
            EventManager.AddEvent(new EventData(EventDataType.DemoEnd), -1);
            return;
        }
        //Otherwise, resume regular gameplay
        else
        {
            // Networked, only the server asks for the world map; offline the world map event is
            // queued here.
            if (GameSync.instance)
            {
                if (GameSync.IsServer())
                {
					GameSync.instance.localPlayerObj.CallCmdShowWorldMap();
                }
            }
            else
            {
				EventManager.AddEvent(new EventData(EventDataType.WorldMap, EventEndTrigger.Immediate, CameraMode.Locked, CameraManager.Instance.cameraPos), -1);
            }
        }

		if(GameSync.instance)
		{
			// Clears the server results so the next camp starts with none.
			GameSync.instance.campResults.Clear();
		}
    }

    /// <summary>
    /// Passes when any one requirement passes; an empty list gives false. Each stat is compared
    /// against its required value plus a random offset from -5 to 5. Example: agility 12 against 10
    /// needs an offset of 2 or less, 8 of the 11 outcomes.
    /// </summary>
    private static bool CheckPlayerStatReqs(PlayerData pd, TribeActionResult tar)
    {
        int playerStat = 0, rngRange = 5;

        foreach (StatValuePair svp in tar.playerStatReqs)
        {
            switch (svp.stat)
            {
                case Stat.Agility:
                    playerStat = pd.stats.agility;
                    break;
                case Stat.Charm:
                    playerStat = pd.stats.charisma;
                    break;
                case Stat.Endurance:
                    playerStat = pd.stats.endurance;
                    break;
                case Stat.Faith:
                    playerStat = pd.stats.faith;
                    break;
                case Stat.Intellect:
                    playerStat = pd.stats.intellect;
                    break;
                case Stat.Spirit:
                    playerStat = pd.stats.spirit;
                    break;
                case Stat.Strength:
                    playerStat = pd.stats.strength;
                    break;
            }

            if (playerStat >= svp.value + UnityEngine.Random.Range(-rngRange,rngRange+1))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Adds each listed change to the matching stat; negative values lower it.
    /// </summary>
    private static void ApplyResults(PlayerData pd, TribeActionResult tar)
    {
        foreach (StatValuePair svp in tar.playerStatChanges)
        {
            switch (svp.stat)
            {
                case Stat.Agility:
                    pd.stats.agility += svp.value;
                    break;
                case Stat.Charm:
                    pd.stats.charisma += svp.value;
                    break;
                case Stat.Endurance:
                    pd.stats.endurance += svp.value;
                    break;
                case Stat.Faith:
                    pd.stats.faith += svp.value;
                    break;
                case Stat.Intellect:
                    pd.stats.intellect += svp.value;
                    break;
                case Stat.Spirit:
                    pd.stats.spirit += svp.value;
                    break;
                case Stat.Strength:
                    pd.stats.strength += svp.value;
                    break;
            }
        }
    }
}
