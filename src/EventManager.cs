/*
 * Runs queued EventData entries one at a time to drive scripted game sequences. Each frame, Update
 * takes the head of the events list when nothing is active, makes it the current event, starts it
 * through OnEventStarted, and removes it from the list. OnEventStarted is a switch on the event
 * type that hands work to camera, UI, dialogue, save and level code. An event ends at once
 * (Immediate), when its timer runs out (WaitSetTime), or when other code calls one of the finished
 * callbacks. Those callbacks clear the current event only if its type matches. The static members
 * work through the singleton, so Start must have run before AddEvent or IsProcessingEvents are
 * used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventManager : MonoBehaviour
{
	#region Singleton
	/// <summary>
	/// Set by the first Start to run; stays null until then.
	/// </summary>
	private static EventManager instance;
	public static EventManager Instance { get { return instance; } }
	#endregion

	public Transform cameraTransform;
	public DialogueManager dialogueManager;
	public List<EventData> events;

	private EventData currentEvent;
	public EventData CurrentEvent { get { return currentEvent; } }

	private bool processingEvent;

	// Use this for initialization
	IEnumerator Start ()
	{
		if (instance == null) instance = this;
		// A second manager destroys its whole GameObject, so only the first instance handles the
		// queue.
		if (instance != this) Destroy(this.gameObject);

		cameraTransform = Camera.main.transform;
		// Adds this GameObject to the camera's CameraManager listener list.
		cameraTransform.GetComponent<CameraManager>().listeners.Add(gameObject);

		currentEvent = null;

		yield return new WaitForSeconds(2);
	}

	/// <summary>
	/// Returns the type name, plus the graph id for dialogue events that have graph info, or "null"
	/// when there is no event.
	/// </summary>
	private static string EventToString(EventData eventData) {
		if (eventData == null) return "null";
		string result = "" + eventData.eventDataType;

		if (eventData.eventDataType == EventDataType.Dialogue && eventData.newDialogueGraphInfo != null)
			result += " " + eventData.newDialogueGraphInfo.dialogueGraphId;

		return result;
	}
	/// <summary>
	/// Builds one warning: the current event, then each queued event with its index, for example
	/// "0: Dialogue &lt;id&gt;".
	/// </summary>
	private static void LogCurrentEvents() {
		string combinedLog = "EventManager queue:\n";
		combinedLog += "current: " + EventToString(Instance.CurrentEvent) + "\n";
		for (int i = 0; i < Instance.events.Count; i++) {
			combinedLog += i + ": " + EventToString(Instance.events[i]) + "\n";
		}

		Debug.LogWarning(combinedLog);
	}

	/// <summary>
	/// An index of -1, or one at or past the end, appends. For example, with 3 queued events, index
	/// 5 appends at position 3 and index 1 inserts before the old second entry.
	/// </summary>
	public static void AddEvent(EventData eventData, int index = -1)
	{
		BugReporting.LogLive("EventManager AddEvent " + eventData.eventDataType.ToString() + " " + index);
		if(index == -1 || index >= instance.events.Count)
			instance.events.Add(eventData);
		else
			instance.events.Insert(index, eventData);

		// Should always process World Map last
		for (int i = 0; i < instance.events.Count - 1; i++) {
			if(instance.events[i].eventDataType == EventDataType.WorldMap) {
				Debug.Log("Moving World Map Event to last");
				EventData data = instance.events[i];
				instance.events.RemoveAt(i);
				instance.events.Add(data);
				break;
			}
		}

		LogCurrentEvents();
	}
	/// <summary>
	/// True while an event is active, one is current, or any are still waiting in the queue.
	/// </summary>
	public static bool IsProcessingEvents { get { 
			return Instance.processingEvent || Instance.currentEvent != null || Instance.events.Count > 0; } }

	void Update()
	{
		// While an event is active, only WaitSetTime events are advanced here. Other events wait
		// for a finished callback. The return keeps a second event from starting in the same
		// frame.
		if (processingEvent)
		{
			if(currentEvent != null) {
				if(currentEvent.eventEndTrigger == EventEndTrigger.WaitSetTime) {
					currentEvent.UpdateTimer();
					if(currentEvent.CheckTimer()) {
						OnEventFinished(currentEvent.eventDataType);
						LogCurrentEvents();
					}
				}
			}
			return;
		}

		if(!processingEvent) {
			if(events.Count > 0) {
				// The event must be current before OnEventStarted, which reads currentEvent.
				currentEvent = events[0];
				OnEventStarted();
				// For Immediate events, OnEventFinished just below resets this flag and clears the
				// current event, so the next event can start on the next frame.
				processingEvent = true;
				switch(currentEvent.eventEndTrigger) {
				case EventEndTrigger.Immediate:
					OnEventFinished(currentEvent.eventDataType);
					break;

				case EventEndTrigger.WaitSetTime:
					// Do nothing
					break;
				
				case EventEndTrigger.WaitForFinishEvent:
					// Do nothing
					break;
				}
				// The started event stays at the head of the list until its start logic has run.
				events.Remove(events[0]);

				LogCurrentEvents();
			}
		}
	}

	private void OnEventStarted()
	{
		if (currentEvent == null)
		{
			Debug.LogError("EventManager: No current event assigned!");
			return;
		}
		BugReporting.LogLive("EventManager OnEventStarted " + currentEvent.eventDataType.ToString());

		switch (currentEvent.eventDataType)
		{
		case EventDataType.Camera:
			// Cinematic plays a clip. Locked keeps the camera's existing target and uses only x
			// and y of cameraPos, with z fixed at -100. Other modes pass a zero position and the
			// event's own target.
			if (currentEvent.mode == CameraMode.Cinematic) {
				CameraManager.UseCameraAnimation(currentEvent.animClip);
			} else if(currentEvent.mode == CameraMode.Locked) {
				CameraManager.SetCameraMode(CameraMode.Locked, new Vector3(currentEvent.cameraPos.x, currentEvent.cameraPos.y, -100), CameraManager.Instance.target, currentEvent.speed);
			} else {
				CameraManager.SetCameraMode(currentEvent.mode, Vector3.zero, currentEvent.eventTarget, currentEvent.speed);
			}
			break;
		case EventDataType.Animation:
			AnimationListener listener = currentEvent.eventTarget.GetComponent<AnimationListener>();
			// The Contains check keeps the manager from being added to the listener list twice.
			// The event ends through OnAnimationFinished unless it is timed.
			if(listener != null && !listener.listeners.Contains(Instance.gameObject)) {
				listener.listeners.Add(Instance.gameObject);
			}

			currentEvent.eventTarget.GetComponent<Animator>().Play(currentEvent.animStateName);
			break;

		case EventDataType.Dialogue:
			// Unlike the Camera case, this passes cameraPos as is, including its z value.
			CameraManager.SetCameraMode(CameraMode.Locked, currentEvent.cameraPos, CameraManager.Instance.target, currentEvent.speed);
			if(currentEvent.newDialogueGraphInfo != null) {
				// dominantPlayer is turned into a slot index by subtracting one, so player 1 maps
				// to slot 0.
				NewDialogueManager.ShowFromEventInfo(
					currentEvent.newDialogueGraphInfo, 
					PlayerManager.GetPlayerInSlot(currentEvent.dominantPlayer - 1), 
					currentEvent.dialogueSourceTarget);
				Debug.Log("Processing Dialogue event from queue: " + currentEvent.newDialogueGraphInfo.name);
			} else {
				DialogueManager.ShowFirstNode();
			}
			break;

		case EventDataType.LegacyAnimation:
			// The clip is added to this object's Animation component under its own name, then
			// played by that name.
			GetComponent<Animation>().AddClip(currentEvent.animClip, currentEvent.animClip.name);
			GetComponent<Animation>().Play(currentEvent.animClip.name);
			break;

		case EventDataType.Message:
			UIManager.CheckMessages();
			CameraManager.SetCameraMode(CameraMode.Locked, currentEvent.cameraPos, CameraManager.Instance.target, currentEvent.speed);
			break;

		case EventDataType.TribeManagementAnim:
			UIManager.CloseCampStatPanels();
			UIManager.ShowCampActivityPanel(currentEvent.refID, currentEvent.playerClass, currentEvent.campResult);
			break;

		case EventDataType.TribeManagementEnd:
			CampManager.Instance.EndCampManagement();
			break;

		case EventDataType.WorldMap:
			UIManager.ShowWorldMap();
			break;

		case EventDataType.LoadLevel:
			GameManager.LoadLevel(currentEvent.refID, "");
			break;

		case EventDataType.UpgradeShop:
			UIManager.ShowUpgradeShopPanel(currentEvent.shopkeeperData);
			break;

		case EventDataType.CheckNewLeader:
			// Just in case when this event is added on the level.
			if (Application.loadedLevelName != "Graveyard" && 
				(GameSync.instance == null || GameSync.IsServer())) {
				if(PlayerManager.isNewLeader()) {
					// The integer Random.Range excludes its upper bound, so with 3 dialogues the
					// index is 0, 1 or 2.
					int randomIndex = Random.Range(0, PlayerManager.Instance.newLeaderDialogues.Count);
					NewDialogueGraphInfo dialogue = PlayerManager.Instance.newLeaderDialogues[randomIndex];
					NewDialogueManager.InitializeDialogue(dialogue, PlayerManager.Players[0], true, null);
				}
			}
			break;

		case EventDataType.DemoEnd:
			UIManager.Instance.ShowEndOfDemoPanel();
			break;

		case EventDataType.FinalMyth:
			UIManager.ShowFinalMyths(currentEvent.dominantPlayer, currentEvent.constellationData, currentEvent.dialogueText);
			break;

		case EventDataType.Credits:
			UIManager.ShowGameCredits();
			break;

		case EventDataType.ConstellationUnlock:
			UIManager.ShowUnlocks(currentEvent.dominantPlayer, currentEvent.constellationData);
			break;

		case EventDataType.GameEnd:
			ConstellationPanel.EndGameMode = false;
			SaveManager.EndGameSaveMetaData();
			// The deleted key is the prefix plus the slot number; slot 2 gives "gameSaveData2", or
			// "onlineGameSaveData2" after an online game.
			if(GameManager.Instance.isOnlineGameOver) {
				SaveManager.DeleteSave("onlineGameSaveData" + SaveManager.Instance.currentSaveSlot);
			} else {
				SaveManager.DeleteSave("gameSaveData" + SaveManager.Instance.currentSaveSlot);
			}
			GameManager.levelToLoad = "";
			break;
		
		case EventDataType.ShowStatChange:
			UIManager.ShowCampStatResult(currentEvent.dominantPlayer, currentEvent.statToChange, currentEvent.statAmount);
			break;
		case EventDataType.StartUpMessage:
			UIManager.ShowStartUpMessage();
			break;
		case EventDataType.ShowGameEndNightSky:
			UIManager.showConstellationSky(true);
			// The coroutine keeps running after this method returns.
			StartCoroutine(WaitAndCenterOnRoa());
			break;
		case EventDataType.ShowGameEndDialogue:
			GraveyardManager.Instance.ShowGameEndDialogue();
			break;
		case EventDataType.CameraPanToPosition:
			CameraManager.CameraPanToPosition(currentEvent.eventTarget.position, true);
			break;

        case EventDataType.ResetGraveyard:
            StartCoroutine(HesitateAndResetGraveyard());
            break;

		case EventDataType.SendMessage:
			// Returning early leaves the event current, so only a finished callback can clear it.
			if(currentEvent.eventTarget == null) {
				Debug.LogError("SendMessage event failed: target is null.");
				return;
			}
			// Calls methodName on the target with stepNumber as its argument. DontRequireReceiver
			// means no error is raised if nothing handles it.
			currentEvent.eventTarget.SendMessage(currentEvent.methodName, currentEvent.stepNumber, SendMessageOptions.DontRequireReceiver);
			break;

		case EventDataType.ShowRelaunchDialog:
			UnityStandardAssets.Network.LobbyManager lobbyManager = UnityStandardAssets.Network.LobbyManager.s_Singleton;
			// With no lobby singleton, nothing is shown.
			if(lobbyManager != null) {
				lobbyManager.showRelaunchConfirmationDialogue();
			}
			break;

		}
	}

    /// <summary>
    /// Stops music and shows the arena only if the PLAYED_IN_SNOW meta flag is above zero. It then
    /// waits one second, pans the camera to the start position, and waits for the graveyard reset
    /// to finish. It does not end the event itself.
    /// </summary>
    private IEnumerator HesitateAndResetGraveyard()
    {
        MusicManager.StopAllMusic();
        if (GraveyardArena.currentGraveyardArena != null && EventFlagManager.GetMetaFlag(MetaFlag.PLAYED_IN_SNOW.ToString()) > 0) {
            GraveyardArena.currentGraveyardArena.gameObject.SetActive(true);
        }
        yield return new WaitForSeconds(1);
        CameraManager.CameraPanToPosition(GraveyardManager.Instance.startPosition.position, false);
        yield return StartCoroutine(GraveyardManager.Instance.ResetGraveyard(true));
        yield return new WaitForSeconds(0.1f); // give some wait time after the reset, too
    }

	/// <summary>
	/// Polls once per frame until GraveyardManager exists. It then stops the tracking target from
	/// following players, moves it onto the roa object and snaps the camera there. If there is no
	/// tracking target, the camera is left as it was.
	/// </summary>
	private IEnumerator WaitAndCenterOnRoa() {
		while(GraveyardManager.Instance == null) {
			yield return null;	
		}

		Vector3 targetPosition = GraveyardManager.Instance.roaObject.transform.position;
		Transform trackingTarget = CameraManager.Instance.trackingTarget;

		if(trackingTarget != null) {
			TrackingCameraTarget tct = trackingTarget.GetComponent<TrackingCameraTarget>();
			if(tct != null) {
				tct.trackPlayers = false;	
			}

			trackingTarget.position = targetPosition;
			CameraManager.Instance.TeleportToTarget(CameraManager.Instance.trackingTarget);
		}
	}

	/// <summary>
	/// Calls whose type differs from the current event are ignored; for example, OnMessageFinished
	/// during a Dialogue event does nothing. Clearing both fields lets Update start the next queued
	/// event.
	/// </summary>
	private void OnEventFinished(EventDataType type)
	{
		if (currentEvent != null)
		if (type == currentEvent.eventDataType)
		{
			BugReporting.LogLive("EventManager OnEventFinished " + currentEvent.eventDataType.ToString());
			if(currentEvent.eventDataType == EventDataType.Dialogue && currentEvent.eventTarget != null) {
				currentEvent.eventTarget.SendMessage("StopTalkAnim", SendMessageOptions.DontRequireReceiver);
			}
            currentEvent = null;
			processingEvent = false;
		}
	}

	/// <summary>
	/// Timed events ignore this, so an animation ending cannot cut their timer short.
	/// </summary>
	private void OnAnimationFinished()
	{
		// This function is called when the main animation is finished. It assumes there is only one animation event at a time, and won't accept multiple animation events at once.
		if (currentEvent != null)
			if (currentEvent.eventEndTrigger != EventEndTrigger.WaitSetTime)
				OnEventFinished(EventDataType.Animation);
	}

	/// <summary>
	/// Same guard as OnAnimationFinished, for camera events.
	/// </summary>
	private void OnCameraLerpFinished()
	{
		// This function is called when the camera lerp is finished. It assumes there is only one camera event at a time, and won't accept multiple camera events at once.
		if (currentEvent != null)
			if (currentEvent.eventEndTrigger != EventEndTrigger.WaitSetTime)
				OnEventFinished(EventDataType.Camera);
	}

	/// <summary>
	/// Same guard, for dialogue events.
	/// </summary>
	public void OnDialogueFinished()
	{
		// This function is called when the main dialogue is finished. It assumes there is only one dialogue event at a time, and won't accept multiple dialogue events at once.
		if (currentEvent != null)
			if (currentEvent.eventEndTrigger != EventEndTrigger.WaitSetTime)
				OnEventFinished(EventDataType.Dialogue);
	}

	public static void OnMessageFinished()
	{
		Instance.OnEventFinished(EventDataType.Message);
	}
	
	public static void OnUpgradeFinished()
	{
		Instance.OnEventFinished(EventDataType.UpgradeShop);
	}
	
	/// <summary>
	/// Ends the current event of any given type, with no check on its end trigger.
	/// </summary>
	public static void OnNormalEventFinished(EventDataType eventType)
	{
		Instance.OnEventFinished(eventType);
	}
}
