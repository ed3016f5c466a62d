/*
 * Picks and opens a dialogue graph for a player who interacts with this object, or on start when
 * triggerOnStart is set. Each NewDialogueOption groups graphs behind conditions. GetDialogue keeps
 * the options whose conditions all pass and that still have an unused graph, then returns the
 * first or a random one. IsBeingUsed blocks re-entry once an interaction begins. In networked play
 * only the server fires start-triggered dialogue, and only the machine whose local player
 * interacted opens it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[System.Serializable]
[RequireComponent(typeof(NetworkedObject))]
public class NewDialogueSelector : InteractableObject
{
	[HideInInspector]
	public bool OverrideNPCTitle;
	[HideInInspector]
	public string NPCTitleOverride = "";
	[HideInInspector]
	public Tribe tribe;

    public bool triggerOnStart;

    [HideInInspector]
    public bool skipDialogueInSinglePlayer;
    [HideInInspector]
    public string triggerFunctionInSinglePlayer = "";

    /// <summary>
    /// Holds the player the dialogue is for. ShowDialogue sets it and WaitAndOpenDialogue reads it
    /// after its wait.
    /// </summary>
    [HideInInspector]
    PlayerData pData;

    public List<NewDialogueOption> dialogueOptions = new List<NewDialogueOption>();

    /// <summary>
    /// When false, option order acts as priority and the first qualifying option wins.
    /// </summary>
    [HideInInspector]
    public bool randomSelect = false;

    public bool restoreCameraTrackingOnFinished = true;

    /// <summary>
    /// Set when an interaction begins. While it is true, both trigger entry and
    /// OnInteractSuccessful return at once.
    /// </summary>
    public Boolean IsBeingUsed { get; set; }

    /// <summary>
    /// Checks at the end of each frame until the UI is active, at least one player has controls and
    /// no level is loading, because the start trigger acts as player 0.
    /// </summary>
    IEnumerator Start()
    {
        while (UIManager.Instance == null ||
               !UIManager.Instance.gameObject.activeSelf ||
               PlayerManager.Players.Count == 0 ||
               PlayerManager.Players[0].controls == null ||
               GameManager.LevelIsLoading)
        {
            yield return new WaitForEndOfFrame();
        }

        if (triggerOnStart)
        {
            if(GameSync.instance != null)
            { 
                // Networked play also waits until every player has spawned before deciding who
                // fires.
                while (!GameSync.instance.allPlayersSpawned)
                {
                    yield return null;
                }

                // Only the server starts the dialogue. A client just deactivates, and only when
                // deactivateOnFinished is set.
                if(GameSync.IsServer())
                {
                    OnInteractSuccessful(PlayerManager.Players[0].controls.gameObject);
                }
                else if(deactivateOnFinished)
                {
                    Deactivate();
                }
            }
            else
            {
                OnInteractSuccessful(PlayerManager.Players[0].controls.gameObject);
            }
        }

    }

    protected override bool CheckAvailability(PlayerControls pc)
    {
        // While camp activities are in use, the selector cannot be interacted with.
        if (GameManager.IsInCamp && CampManager.Instance.ActivitiesInUse)
        {
            return false;
        }

        return base.CheckAvailability(pc);
    }

	protected override void OnTriggerEnter2D(Collider2D collide)
	{
		// Don't do anything if an external interaction is already in progress.
        if (IsBeingUsed)
            return;

		if (UIManager.Instance == null)
			return; // This is just in case some object special cases their Awake

		// Don't do interactions if some panel is blocking us.
		if (UIManager.Instance.OverlayPanel != null || UIManager.Instance.CurrentPanel != null)
			return;

		// Get the player component from the calling object
		PlayerControls player = collide.GetComponent<PlayerControls>();

        // Passes entry on to the base class only for a player whose input is not menu-only or
        // fully blocked and for whom some dialogue currently qualifies.
        if (player != null)
        {
            if (player.inputAccess != InputAccess.OnlyMenu && player.inputAccess != InputAccess.BlockAll)
            {
                if (GetDialogue(player.pData) != null)
                {
                    base.OnTriggerEnter2D(collide);
                }
            }
        }
	}

	public override void OnInteractSuccessful(GameObject interactor)
	{
        // Does nothing if the selector is already in use, the world map is open, or another
        // dialogue is open or queued.
        if (IsBeingUsed ||
            UIManager.IsWorldMapShown() ||
            NewDialogueManager.IsAnyDialogueOpenOrQueued())
            return;

        // Marked as in use before anything else, so later calls are ignored until the flag is
        // cleared.
        IsBeingUsed = true;
		base.OnInteractSuccessful(interactor);

		// In single player with skipping enabled, no dialogue opens. The named method is sent to
		// this object's components, and the selector is freed again at once.
		if (skipDialogueInSinglePlayer && PlayerManager.PlayerCount == 1)
		{
			if (triggerFunctionInSinglePlayer != string.Empty)
            {
				SendMessage(triggerFunctionInSinglePlayer, SendMessageOptions.DontRequireReceiver);
			}
            IsBeingUsed = false;
            if (showInteractPanel)
            {
                UIManager.CloseInteractPanel(interactor.GetComponent<PlayerControls>().playerNumber);
            }
		}
		else if (GameSync.instance == null || GameSync.instance.localPlayerObj == interactor.GetComponent<PlayerControls>())
        {
            ShowDialogue(interactor.GetComponent<PlayerControls>().pData);
		}
	}

	public override void Deactivate()
	{
		base.Deactivate ();
	}

    /// <summary>
    /// Collects at most one graph per qualifying option, then returns the first or, with
    /// randomSelect, a random one, and null when none qualify. For example, if option A fails and B
    /// and C pass, it returns B's graph, or B's or C's at random.
    /// </summary>
    public NewDialogueGraphInfo GetDialogue(PlayerData _pData)
    {
        List<NewDialogueGraphInfo> allGraphs = new List<NewDialogueGraphInfo>();

        // Grab all the dialogues that can be used
        for (int i = 0; i < dialogueOptions.Count; i++)
        {
            NewDialogueGraphInfo graph = GetValidDialogue(dialogueOptions[i], _pData);

            // If it isn't null, add it to the list of available dialogues
            if (graph)
                allGraphs.Add(graph);
        }

        if (allGraphs.Count > 0)
        {
            // Now if that was successfull, use those, else return zero
            if (randomSelect == true)
            {
                int randomKey = UnityEngine.Random.Range(0, allGraphs.Count);
                return allGraphs[randomKey];
            }
            else
            {
                //Return first option if false
                return allGraphs[0];
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// An option qualifies only when every condition holds for the player, and an empty condition
    /// list always passes.
    /// </summary>
    NewDialogueGraphInfo GetValidDialogue(NewDialogueOption option, PlayerData _pData)
    {
        bool allConditionsMet = true;

        // Check if the dialogue is in a valid state.
        for (int i = 0; i < option.dialogueConditions.Count; i++)
        {
            if (!option.dialogueConditions[i].ConditionMet(_pData))
            {
                allConditionsMet = false;
                break;
            }
        }

        // Pool the dialogue into a list for possible LIST
        if(allConditionsMet)
        {
            switch(option.selectionType)
            {
                // Single mode looks only at the first graph, which must exist and not be a
                // one-time graph already used.
                case NewDialogueSelectionType.Single:
                    if (option.dialogueGraphs[0] != null && CheckIfDialogueUsed(option.dialogueGraphs[0]) == false)
                        return option.dialogueGraphs[0];
                    break;
                case NewDialogueSelectionType.RandomList:
                    // RandomList mode picks uniformly among non-null graphs that are not yet used.
                    List<NewDialogueGraphInfo> validGraphs = option.dialogueGraphs.FindAll(g => g != null && CheckIfDialogueUsed(g) == false);

                    if (validGraphs.Count > 0)
                            return validGraphs[UnityEngine.Random.Range(0, validGraphs.Count)];
                    break;
            }
        }

        // If we didn't have a successfull dialogue to hand out, surfice null
        return null;
    }

    /// <summary>
    /// A graph counts as used only when it is one-time and the event flag named after it equals 1.
    /// </summary>
    bool CheckIfDialogueUsed(NewDialogueGraphInfo graph)
    {
        if(graph.oneTimeOnly && EventFlagManager.GetEventFlag(graph.name) == 1)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Stores the player, picks a graph and opens it through a coroutine, and does nothing if no
    /// graph qualifies.
    /// </summary>
    public void ShowDialogue(PlayerData _pData)
    {
        pData = _pData;
        NewDialogueGraphInfo graph = GetDialogue(pData);
        if (graph != null)
        {
            StartCoroutine(WaitAndOpenDialogue(graph));
        }
    }

    IEnumerator WaitAndOpenDialogue(NewDialogueGraphInfo graph)
    {
        // Offline this loop is skipped and the dialogue opens in the same frame.
        while (GameSync.instance != null && !GameSync.instance.allPlayersSpawned)
        {
            yield return null;
        }

        NewDialogueManager.InitializeDialogue(graph, pData, restoreCameraTrackingOnFinished, gameObject);

        // Deactivation runs as soon as InitializeDialogue returns.
        if (deactivateOnFinished)
        {
            Deactivate();
        }
    }

    /// <summary>
    /// Uses the same selection as ShowDialogue but opens at once through
    /// InitializeDialogueInternal, with no spawn wait and no deactivation.
    /// </summary>
    public void ShowDialogueInternal(PlayerData _pData)
    {
        pData = _pData;
        NewDialogueGraphInfo graph = GetDialogue(pData);
        if (graph != null)
        {
            NewDialogueManager.InitializeDialogueInternal(graph, pData, restoreCameraTrackingOnFinished, gameObject);
        }
    }
}

/// <summary>
/// One group of dialogue graphs plus the conditions that gate it. The constructor gives each new
/// option empty lists and a firstEncounterCondition of type FlagSet.
/// </summary>
[System.Serializable]
public class NewDialogueOption
{
    public List<NewDialogueGraphInfo> dialogueGraphs = null;

    public List<MHCondition> dialogueConditions = null;

    MHCondition firstEncounterCondition = null;

    public NewDialogueSelectionType selectionType;

    public int loopIndex = 0;

    public bool showInUI = false;

    public string optionName = "New";

    public NewDialogueOption()
    {
        dialogueGraphs = new List<NewDialogueGraphInfo>();
        dialogueConditions = new List<MHCondition>();
        firstEncounterCondition = new MHCondition();
        firstEncounterCondition.conditionType = ResponseConditionType.FlagSet;
        loopIndex = 0;
        optionName = "New";
    }
}
