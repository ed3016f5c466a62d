// Runs dialogue graphs: a dialogue is queued on the EventManager, shown node by node in the DialoguePanel, and its
// node actions are carried out; online the host starts dialogues and moves them on for every peer.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NewDialogueManager : MonoBehaviour
{
	public static NewDialogueManager instance;
	public static bool showingDialogue;
	public static NewDialogueSelector CurrentSelector;
	public static NewDialogueGraphInfo CurrentDialogueGraph;
	public static NewDialogueNode CurrentDialogueNode;

	public NewDialogueGraphInfo graphInfo;
	public PlayerData pData;
	public NewDialogueNode currentNode;
	public GameObject sourceObject;

	// Subjects of the dialogues waiting in the EventManager queue, in queue order.
	readonly List<KeyValuePair<NewDialogueGraphInfo, PlayerData>> pending = new List<KeyValuePair<NewDialogueGraphInfo, PlayerData>>();
	string sceneAfterCutscene = string.Empty;

	/// <summary>
	/// The manager is created on first use on a new GameObject that survives scene loads. Its Awake
	/// runs inside AddComponent, so instance is already set by the time the assignment completes.
	/// </summary>
	static NewDialogueManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("NewDialogueManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<NewDialogueManager>();
			}
			return instance;
		}
	}

	void Awake()
	{
		if (instance != null && instance != this)
		{
			// A second manager destroys its whole GameObject, not just the component.
			Destroy(gameObject);
			return;
		}
		instance = this;
	}

	public static void InitializeDialogue(NewDialogueGraphInfo graph, PlayerData pData, bool jumpToEnd, GameObject source = null)
	{
		if (graph == null)
		{
			Debug.LogError("NewDialogueManager: no dialogue graph given");
			return;
		}
		// Online, nothing is queued here; the request goes through the local player object with
		// the graph id, a zero-based slot (-1 with no player) and the source's asset id.
		// InitializeNetworkDialogue turns these back into a local queue entry.
		if (GameSync.instance != null && GameSync.instance.localPlayerObj != null)
		{
			NetworkIdentity id = source != null ? source.GetComponent<NetworkIdentity>() : null;
			int slot = pData != null ? pData.playerNumber - 1 : -1;
			// A source without a NetworkIdentity sends an empty hash, and the receiving side then
			// finds no object by it.
			GameSync.instance.localPlayerObj.InitializeServerDialogue(graph.dialogueGraphId, jumpToEnd, slot, source, id != null ? id.assetId : new NetworkHash128());
			return;
		}
		InitializeDialogueInternal(graph, pData, jumpToEnd, source);
	}

	// jumpToEnd: once the dialogue ends, the camera goes back to tracking the players.
	public static void InitializeDialogueInternal(NewDialogueGraphInfo graph, PlayerData pData, bool jumpToEnd, GameObject source = null)
	{
		if (graph == null || EventManager.Instance == null)
		{
			Debug.LogError("NewDialogueManager: cannot queue dialogue " + (graph == null ? "null" : graph.name));
			return;
		}
		// The subject is recorded before the event is queued, so ShowFromEventInfo can recover it
		// when the event comes up. The event itself uses player 1 when no subject is given.
		Instance.pending.Add(new KeyValuePair<NewDialogueGraphInfo, PlayerData>(graph, pData));
		int playerNumber = pData != null && pData.playerNumber > 0 ? pData.playerNumber : 1;
		EventManager.AddEvent(new EventData(EventDataType.Dialogue, EventEndTrigger.WaitForFinishEvent, graph, playerNumber, source), -1);
		// The camera event is queued after the dialogue event, and that event waits for its finish
		// event.
		if (jumpToEnd)
			EventManager.AddEvent(new EventData(EventDataType.Camera, CameraMode.Tracking), -1);
	}

	public static void InitializeNetworkDialogue(string dialogueID, bool restoreCamera, int playerSlot, GameObject sourceObject, NetworkHash128 netHash)
	{
		NewDialogueGraphInfo graph = ResourceLoader.Instance.GetDialogueGraph(dialogueID);
		if (graph == null)
			return;
		// A missing source object is looked up by its hash; a slot of -1 falls back to the party
		// leader.
		if (sourceObject == null)
			sourceObject = GameSync.FindNetworkedObject(netHash);
		PlayerData subject = playerSlot >= 0 ? PlayerManager.GetPlayerInSlot(playerSlot) : null;
		InitializeDialogueInternal(graph, subject ?? PlayerManager.GetLeader(), restoreCamera, sourceObject);
	}

	// Called by the EventManager when a queued dialogue comes up.
	public static void ShowFromEventInfo(NewDialogueGraphInfo graph, PlayerData pData, GameObject source)
	{
		NewDialogueManager m = Instance;
		// The first pending entry with the same graph is taken, so if the same graph is queued
		// twice the earlier subject is used first. A pending subject replaces pData only when it
		// has class data; otherwise the leader is the last fallback.
		int index = m.pending.FindIndex(p => p.Key == graph);
		if (index >= 0)
		{
			if (m.pending[index].Value != null && m.pending[index].Value.playerClassData != null)
				pData = m.pending[index].Value;
			m.pending.RemoveAt(index);
		}
		if (pData == null)
			pData = PlayerManager.GetLeader();

		// The root is the node whose ID matches rootDialogueID, then any node flagged isRoot, then
		// the first node.
		NewDialogueNode root = graph.nodes.Find(n => n.newDialogueInfo.ID == graph.rootDialogueID);
		if (root == null)
			root = graph.nodes.Find(n => n.isRoot);
		if (root == null && graph.nodes.Count > 0)
			root = graph.nodes[0];
		if (root == null)
		{
			Debug.LogError("Dialogue " + graph.name + " has no nodes");
			// With no nodes, the dialogue is reported finished to the EventManager at once instead
			// of being shown.
			EventManager.Instance.OnDialogueFinished();
			return;
		}

		m.graphInfo = graph;
		m.pData = pData;
		m.sourceObject = source;
		CurrentDialogueGraph = graph;
		CurrentSelector = source != null ? source.GetComponent<NewDialogueSelector>() : null;
		showingDialogue = true;
		// A one-time dialogue sets a flag named after its graph to 1 as soon as it is shown,
		// before any node action runs.
		if (graph.oneTimeOnly)
			EventFlagManager.SetEventFlag(graph.name, 1);
		m.ShowNode(root);
	}

	void ShowNode(NewDialogueNode node)
	{
		currentNode = node;
		CurrentDialogueNode = node;
		// Start actions run before the panel shows the node, so their effects are already in place
		// when it appears.
		RunActions(node.newDialogueInfo.startActionsList);
		UIManager.ShowNewDialogue(node, graphInfo);
	}

	// Online only the host moves the dialogue on, for every peer at once.
	public static void ShowNextNode(string nodeID)
	{
		if (GameSync.instance != null)
		{
			// Clients return without changing the node; they move on only when the host's call
			// reaches them.
			if (GameSync.IsServer())
				GameSync.instance.localPlayerObj.NetDialogueShowNextNode(nodeID);
			return;
		}
		ShowNextNodeInternal(nodeID);
	}

	public static void ShowNextNodeInternal(string nodeID)
	{
		NewDialogueManager m = Instance;
		if (m.graphInfo == null)
			return;
		// The current node's end actions run before the next node is found, so they run even when
		// the target ID is missing.
		if (m.currentNode != null)
			m.RunActions(m.currentNode.newDialogueInfo.endActionsList);
		NewDialogueNode next = m.graphInfo.nodes.Find(n => n.newDialogueInfo.ID == nodeID);
		if (next == null)
		{
			Debug.LogError("Dialogue " + m.graphInfo.name + " has no node " + nodeID);
			// Clearing currentNode first means CloseDialogue finds no node, so the end actions
			// just run are not repeated.
			m.currentNode = null;
			CloseDialogue();
			return;
		}
		m.ShowNode(next);
	}

	// The panel's close animation ends in UIManager.OnDialogueCloseAnimationFinished, which runs DoEndActions.
	public static void CloseDialogue()
	{
		if (UIManager.Instance != null && UIManager.Instance.dialoguePanel != null && UIManager.Instance.dialoguePanel.gameObject.activeInHierarchy)
		{
			UIManager.CloseDialogue();
			return;
		}
		// With no open panel there is no close animation, so end actions run and the EventManager
		// is told at once.
		DoEndActions(Instance.currentNode);
		if (EventManager.Instance != null)
			EventManager.Instance.OnDialogueFinished();
	}

	public static void DoEndActions(NewDialogueNode node)
	{
		NewDialogueManager m = Instance;
		if (node != null)
			m.RunActions(node.newDialogueInfo.endActionsList);
		if (CurrentSelector != null)
			CurrentSelector.IsBeingUsed = false;
		showingDialogue = false;
		CurrentSelector = null;
		CurrentDialogueGraph = null;
		CurrentDialogueNode = null;
		m.currentNode = null;
	}

	public static bool IsAnyDialogueOpenOrQueued()
	{
		// True while a dialogue is shown or while any dialogue event is current or waiting in the
		// EventManager.
		return showingDialogue || FindDialogueEvent(null);
	}

	public static bool IsDialogueOpenOrQueued(string dialogueID)
	{
		if (showingDialogue && CurrentDialogueGraph != null && CurrentDialogueGraph.dialogueGraphId == dialogueID)
			return true;
		return FindDialogueEvent(dialogueID);
	}

	// Looks for a dialogue event (of the given graph id, or any when null) current or queued in the EventManager.
	static bool FindDialogueEvent(string dialogueID)
	{
		EventManager em = EventManager.Instance;
		if (em == null)
			return false;
		// The queue is copied into a new list so the current event can be checked alongside the
		// waiting ones.
		List<EventData> all = new List<EventData>(em.events);
		if (em.CurrentEvent != null)
			all.Add(em.CurrentEvent);
		return all.Exists(e => e.eventDataType == EventDataType.Dialogue && e.newDialogueGraphInfo != null
			&& (dialogueID == null || e.newDialogueGraphInfo.dialogueGraphId == dialogueID));
	}

	List<PlayerData> Targets(ActionTarget target)
	{
		// WholeParty hands back the PlayerManager list itself, or an empty list when it is null.
		// AnyoneInParty picks one member at random, and an empty party gives an empty list. Any
		// other target means this dialogue's subject. Leader or subject can be null, so each
		// action skips nulls.
		List<PlayerData> all = PlayerManager.Players ?? new List<PlayerData>();
		switch (target)
		{
		case ActionTarget.WholeParty:
			return all;
		case ActionTarget.Leader:
			return new List<PlayerData> { PlayerManager.GetLeader() };
		case ActionTarget.AnyoneInParty:
			return all.Count > 0 ? new List<PlayerData> { all[Random.Range(0, all.Count)] } : all;
		case ActionTarget.NoneInParty:
			return new List<PlayerData>();
		default:
			return new List<PlayerData> { pData };
		}
	}

	void RunActions(List<NewDialogueAction> actions)
	{
		if (actions == null)
			return;
		foreach (NewDialogueAction action in actions)
		{
			// Each action has its own try block, so one that throws is logged and the actions
			// after it still run.
			try
			{
				RunAction(action);
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	void RunAction(NewDialogueAction a)
	{
		Debug.Log("Dialogue action " + a.actionType);
		switch (a.actionType)
		{
		case ActionTypes.AddTrait:
			foreach (PlayerData p in Targets(a.actionTarget))
				if (p != null && a.traitData != null)
					p.traitQueue.Add(new TraitQueueInfo(a.traitData, a.useDefaultTraitAmount ? Trait.defaultAddAmount : a.amountToChange));
			break;
		case ActionTypes.RemoveTrait:
			foreach (PlayerData p in Targets(a.actionTarget))
				if (p != null)
					p.RemoveTrait(a.traitData != null ? a.traitData.id : a.traitName, a.useDefaultTraitAmount ? 0 : a.amountToChange);
			break;
		case ActionTypes.ChangeStat:
		case ActionTypes.ShowCampStatResult:
			foreach (PlayerData p in Targets(a.actionTarget))
			{
				if (p == null)
					continue;
				if (a.actionType == ActionTypes.ChangeStat)
					ChangeStat(p, a.statToChange, a.amountToChange);
				// ShowCampStatResult only displays the amount without changing the stat, while
				// ChangeStat displays it only when showStatChange is set.
				if (a.showStatChange || a.actionType == ActionTypes.ShowCampStatResult)
					UIManager.ShowCampStatResult(p.playerNumber, a.statToChange, a.amountToChange);
			}
			break;
		case ActionTypes.HideCampStatResult:
			foreach (PlayerData p in Targets(a.actionTarget))
				if (p != null)
					UIManager.HideCampStatResult(p.playerNumber);
			break;
		case ActionTypes.AddBuff:
			foreach (PlayerData p in Targets(a.actionTarget))
				if (p != null && a.buff != null)
					p.AddLongTermBuff(new LongTermBuffEffect(a.buff));
			break;
		case ActionTypes.RemoveBuff:
			foreach (PlayerData p in Targets(a.actionTarget))
				if (p != null && a.buff != null)
					foreach (LongTermBuffEffect b in p.longTermBuffs.FindAll(b => b.id == a.buff.name))
						p.RemoveLongTermBuff(b);
			break;
		case ActionTypes.DamagePlayer:
			foreach (PlayerData p in Targets(a.actionTarget))
				if (p != null)
					p.stats.health = Mathf.Max(1, p.stats.health - a.amountToChange);
			break;
		case ActionTypes.DepleteEnergy:
			foreach (PlayerData p in Targets(a.actionTarget))
				if (p != null)
					p.stats.Energy -= a.amountToChange > 0 ? a.amountToChange : p.stats.Energy;
			break;
		case ActionTypes.SetFlag:
			// Increment changes the flag by flagSetValue, PlayerNumber stores the subject's number
			// (0 with no subject), and any other option sets the flag to flagSetValue.
			if (a.flagSetOption == FlagSetOption.Increment)
				EventFlagManager.ModifyEventFlag(a.flagToSet, a.flagSetValue);
			else if (a.flagSetOption == FlagSetOption.PlayerNumber)
				EventFlagManager.SetEventFlag(a.flagToSet, pData != null ? pData.playerNumber : 0);
			else
				EventFlagManager.SetEventFlag(a.flagToSet, a.flagSetValue);
			break;
		case ActionTypes.SetMetaFlag:
			EventFlagManager.SetMetaFlag(a.metaFlag.ToString(), a.flagSetValue);
			break;
		case ActionTypes.UnlockHomeTown:
			EventFlagManager.SetMetaFlag(EventFlagManager.GetHomeTownFlagName(a.homeTown).ToString(), 1);
			break;
		case ActionTypes.GiveItem:
		case ActionTypes.SpawnObject:
			// When the language is fr-CA and an alternate prefab is set, that prefab is spawned
			// instead.
			GameObject prefab = I2.Loc.LocalizationManager.CurrentLanguageCode == "fr-CA" && a.spawnObjectFR != null ? a.spawnObjectFR : a.spawnObject;
			if (prefab != null)
			{
				// GiveItem spawns at the subject's controls; otherwise the spawn point is the
				// source object, or the world origin when neither exists. The offset is added in
				// every case.
				Transform at = a.actionType == ActionTypes.GiveItem && pData != null && pData.controls != null ? pData.controls.transform
					: sourceObject != null ? sourceObject.transform : null;
				Vector3 pos = (at != null ? at.position : Vector3.zero) + (Vector3)a.offSet;
				Instantiate(prefab, pos, Quaternion.identity);
			}
			break;
		case ActionTypes.RunScript:
			(sourceObject != null ? sourceObject : GameManager.Instance.gameObject).SendMessage(a.scriptName, SendMessageOptions.DontRequireReceiver);
			break;
		case ActionTypes.SendMessageToSource:
			if (sourceObject != null)
				sourceObject.SendMessage(a.scriptName, SendMessageOptions.DontRequireReceiver);
			break;
		case ActionTypes.TriggerSourceAnimation:
			Animator anim = sourceObject != null ? sourceObject.GetComponentInChildren<Animator>() : null;
			if (anim != null)
				anim.SetTrigger(a.scriptName);
			break;
		case ActionTypes.TriggerArena:
			if (sourceObject != null)
				sourceObject.SendMessage("TriggerArena", SendMessageOptions.DontRequireReceiver);
			break;
		case ActionTypes.NPCDeactivate:
			InteractableObject io = sourceObject != null ? sourceObject.GetComponent<InteractableObject>() : null;
			if (io != null)
				io.Deactivate();
			break;
		case ActionTypes.NPCDisappear:
			if (sourceObject != null)
				sourceObject.SetActive(false);
			break;
		case ActionTypes.LoadScene:
			GameManager.LoadLevel(a.sceneToLoad, a.spawnPointName);
			break;
		case ActionTypes.PlayCutscene:
			sceneAfterCutscene = a.sceneToLoad;
			// The scene is stored so the cutscene player can call OnCutsceneFinished on this
			// object by name, and that method then loads it.
			CutscenePlayer.PlayMovieTexture(a.scriptName, gameObject, "OnCutsceneFinished", true);
			break;
		case ActionTypes.ScreenShake:
			CameraManager.ShakeCamera(a.shakeAmount, a.shakeTime);
			break;
		case ActionTypes.CameraPan:
			// GameObject.Find searches by name; if nothing has that name, the pan does nothing.
			GameObject camTarget = GameObject.Find(a.cameraTargetName);
			if (camTarget != null)
				CameraManager.SetCameraMode(CameraMode.Locked, camTarget.transform.position, camTarget.transform, a.cameraSpeed);
			break;
		case ActionTypes.ScreenFade:
			if (a.fadeType == FadeType.In)
				UIManager.FadeIn();
			else
				UIManager.FadeOut();
			break;
		case ActionTypes.PlayMusic:
			if (a.songType == SongType.Combat)
				MusicManager.PlayCombat(a.songToPlay);
			else if (a.songType == SongType.Exploration)
				MusicManager.PlayExploration(a.songToPlay);
			else
				MusicManager.PlayBGSound(a.songToPlay);
			break;
		case ActionTypes.PlaySFX:
			Transform sfx = GameManager.Instance != null ? GameManager.Instance.transform.Find("SFXManager") : null;
			AudioBankManager abm = sfx != null ? sfx.GetComponent<AudioBankManager>() : null;
			if (abm != null)
			{
				if (a.soundToPlay != null)
					abm.Play(a.soundToPlay);
				else
					abm.Play(a.sfxToPlay);
			}
			break;
		case ActionTypes.ShowUpgradeShopPanel:
			// The shop is queued as its own event rather than opened here.
			EventManager.AddEvent(new EventData(EventDataType.UpgradeShop, a.shopkeeperData, EventEndTrigger.WaitForFinishEvent), -1);
			break;
		case ActionTypes.CampAndResults:
			UIManager.ShowResultsScreen(sourceObject);
			break;
		case ActionTypes.IncreaseTime:
			// At least one time step always runs: an amount of 3 gives 3 steps, and 0 or a
			// negative amount gives 1.
			for (int i = 0; i < Mathf.Max(1, a.amountToChange); i++)
				CalendarLogic.IncreaseTimeOfDay();
			break;
		case ActionTypes.BeginEndGameSequence:
			GameManager.BeginEndSequence(a.endingType);
			break;
		case ActionTypes.EndGameStart:
			GameManager.Instance.EndGameManager.BeginEndGameSequence();
			break;
		case ActionTypes.EndGameOnDeath:
			GameManager.Instance.endGameOnDeath = a.endGameOnDeath;
			break;
		case ActionTypes.UnlockIngredient:
			if (a.ingredient != null)
				CookingManager.Instance.unlockIngredient(a.ingredient);
			break;
		case ActionTypes.CloseCookingPanel:
			UIManager.CloseCookingPanel();
			break;
		case ActionTypes.AcquireFamiliar:
			FamiliarManager.Instance.acquireFamiliar(a.familiar);
			break;
		case ActionTypes.ReleaseFamiliar:
			FamiliarManager.Instance.releaseFamiliar();
			break;
		case ActionTypes.ReplaceFamiliar:
			FamiliarManager.Instance.setNewFamiliar();
			break;
		case ActionTypes.DeathPanelClosed:
			PlayerManager.Instance.DeathPanelClosed();
			break;
		case ActionTypes.InteriorEnter:
			MusicManager.ApplyInteriorEffect(true, 1f);
			break;
		case ActionTypes.StopAllAI:
			GameManager.PauseAI();
			break;
		case ActionTypes.ResetGame:
			GameManager.Instance.Reset_Internal(false);
			break;
		}
	}

	static void ChangeStat(PlayerData p, StatNames stat, int amount)
	{
		// Money changes opals; a stat not listed in the switch is left unchanged.
		BaseStatData s = p.stats;
		switch (stat)
		{
		case StatNames.Agility: s.agility += amount; break;
		case StatNames.Charisma: s.charisma += amount; break;
		case StatNames.Endurance: s.endurance += amount; break;
		case StatNames.Faith: s.faith += amount; break;
		case StatNames.Intellect: s.intellect += amount; break;
		case StatNames.MaxHealth: s.maxHealth += amount; break;
		case StatNames.Spirit: s.spirit += amount; break;
		case StatNames.Strength: s.strength += amount; break;
		case StatNames.Money: s.opals += amount; break;
		}
	}

	void OnCutsceneFinished()
	{
		// The scene loads with an empty spawn point name, and the field is cleared afterwards
		// whether or not a scene was set.
		if (!string.IsNullOrEmpty(sceneAfterCutscene))
			GameManager.LoadLevel(sceneAfterCutscene, string.Empty);
		sceneAfterCutscene = string.Empty;
	}
}
