/*
 * Decides what an NPC says when a player interacts with it, or as soon as the scene's UI and first
 * player are ready. DialogueNPC loads an NPCData record, from JSON when npcAsset is set. On each
 * interaction it walks the dialogue conditions in list order and passes the first one whose
 * CheckCondition succeeds to DialogueManager. That is either a full dialogue, loaded from a mod
 * file or Resources, or a one-line bark from inline text. NPCData and NPCMoodPair also supply
 * portrait sprite names and tribe display text. The three data classes share a Validate pattern
 * that logs each problem when Util.Debug is on and returns false instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// One candidate line of dialogue for an NPC. Its type picks which of stat/statValue, traitID or
/// eventFlagKey/eventFlagValue CheckCondition reads. dialogueAssetName decides between a loaded
/// dialogue file and showing dialogueText as a bark.
/// </summary>
[System.Serializable]
public class DialogueCondition : IValidator
{
    public string name = "Default Dialogue";
    public string dialogueAssetName;
	public TextAsset dialogueAsset;
	public string dialogueText;
	public int priority;
	public ConditionType type;
	public Stat stat;
	public int statValue;
	public string traitID;
	public string eventFlagKey;
	public int eventFlagValue;

    /// <summary>
    /// Checks every rule before returning, so one call logs all problems, and name is prepended to
    /// each message as a context prefix such as "Guard - ". The condition fails when its own name
    /// is empty, when dialogueAssetName is empty or missing from ResourceLoader's dialogues, or
    /// when its type-specific field is missing. For that last check, statValue must be above zero,
    /// traitID must name a loaded trait and eventFlagKey must be set.
    /// </summary>
    public bool Validate(string name = "")
    {
        bool isValid = true;
        if (this.name == string.Empty)
        {
            if (Util.Debug)
                Debug.LogError(name + this.name + ": Dialogue condition has no name!");
            isValid = false;
        }
        if (string.IsNullOrEmpty(dialogueAssetName))
        {
            if (Util.Debug)
                Debug.LogError(name + this.name + ": dialogueAssetName is empty!");
            isValid = false;
        }
        else if (ResourceLoader.Instance.dialogues.Exists(d => d.id == dialogueAssetName) == false)
        {
            if (Util.Debug)
                Debug.LogError(name + this.name + ": could not find dialogue asset called " + dialogueAssetName);
            isValid = false;
        }
        switch (type)
        {
            case ConditionType.Stat:
                if (statValue <= 0)
                {
                    if (Util.Debug)
                        Debug.LogError(name + this.name + ": Stat change value is less than or equal to zero!");
                    isValid = false;
                }
                break;
            case ConditionType.Trait:
                if (string.IsNullOrEmpty(traitID))
                {
                    if (Util.Debug)
                        Debug.LogError(name + this.name + ": traitID is empty!");
                    isValid = false;
                }
                else if (ResourceLoader.Instance.traits.Exists(t => t.id == traitID) == false)
                {
                    if (Util.Debug)
                        Debug.LogError(name + this.name + ": could not find trait with id " + traitID);
                    isValid = false;
                }
                break;
            case ConditionType.Event:
                if (string.IsNullOrEmpty(eventFlagKey))
                {
                    if (Util.Debug)
                        Debug.LogError(name + this.name + ": EventFlagKey is empty!");
                    isValid = false;
                }
                break;
        }
        if (Util.Debug)
            if (isValid)
                Debug.Log(name + this.name + ": Validation successful!");
            else
                Debug.LogError(name + this.name + ": Validation failed!");
        return isValid;
    }

	/// <summary>
	/// Returns whether this dialogue may play for the given player. None passes even with no
	/// player, Stat and Trait fail when data is null, and Event ignores data and reads the global
	/// flag store instead.
	/// </summary>
	public bool CheckCondition(PlayerData data = null)
	{
        switch (type)
        {
            case ConditionType.None:
                return true;
            case ConditionType.Stat:
                if (data == null)
                    return false;

                return data.CheckStatCondition(stat, statValue);
            case ConditionType.Trait:
                if (data == null)
                    return false;

                // Passes when any of the player's traits has exactly this traitID; with no match
                // the case breaks out to the final false.
                foreach(Trait trait in data.traits)
                {
                    if(trait.id == traitID)
                    {
                        return true;
                    }
                }
                break;
            case ConditionType.Event:
				// An Event condition without a key counts as always satisfied.
				if (string.IsNullOrEmpty (eventFlagKey)) {
					return true;
				}
				// A flag that is unset or zero never passes, even when eventFlagValue is zero or
				// negative; otherwise the flag passes at or above the threshold. With
				// eventFlagValue 2, a flag of 3 passes and a flag of 1 fails.
				if (EventFlagManager.GetEventFlag (eventFlagKey) != 0 && EventFlagManager.GetEventFlag (eventFlagKey) >= eventFlagValue) {
					Debug.Log("Event flag value is high enough");
					return true;
				} else {
					Debug.Log("Event flag value too low");
				}
                break;
        }
        return false;
	}
}

/// <summary>
/// Links a Mood to a portrait sprite name. Validate stops at the first failure: spriteName must be
/// non-empty and must match a portrait loaded by ResourceLoader.
/// </summary>
[System.Serializable]
public class NPCMoodPair : IValidator
{
    public Mood mood;
    public string spriteName;

	public bool Validate(string name = "")
	{
		if (string.IsNullOrEmpty (spriteName)) {
			if (Util.Debug)
				Debug.LogError (name + mood.ToString () + ": Sprite name is null!");
			return false;
		}
		if (ResourceLoader.Instance.portraits.Exists (p => p.name == spriteName) == false) {
			if (Util.Debug)
				Debug.LogError (name + mood.ToString () + ": Could not find portrait named " + spriteName);
			return false;
		}
		return true;
	}
}

/// <summary>
/// NPC record, filled from JSON by DialogueNPC.ImportNPCAsset or set in the inspector. The order of
/// dialogueConditions acts as the priority order, because ShowDialogue uses the first entry that
/// passes.
/// </summary>
[System.Serializable]
public class NPCData : IValidator
{
	public string npcName;
	public bool loadFromModData;
	public string spriteSheetName;
    public Vector2 spawnCoords;
    public Tribe tribe;
	public List<DialogueCondition> dialogueConditions;
    public List<NPCMoodPair> moods;

    /// <summary>
    /// Falls back step by step: the requested mood, then Idle, then the first entry, and an empty
    /// string when moods is empty. Asking for a mood that has no entry, on an NPC that has Idle,
    /// returns the Idle sprite name.
    /// </summary>
    public string GetPortraitSpriteName(Mood mood)
    {
        NPCMoodPair moodPair = moods.Find(m => m.mood == mood);
        if(moodPair == null)
        {
            moodPair = moods.Find(m => m.mood == Mood.Idle);
        }
        if(moodPair == null && moods.Count > 0)
        {
            moodPair = moods[0];
        }
        if(moodPair != null)
        {
            return moodPair.spriteName;
        }
        return string.Empty;
    }

    /// <summary>
    /// Maps the tribe to its display text; None and any unlisted value give an empty string.
    /// </summary>
    public string GetTribeAsString()
    {
        switch(tribe)
        {
            case Tribe.Dustfolk:
                return "Dustfolk";
            case Tribe.HighTribe:
                return "High Tribe";
            case Tribe.WolfClan:
                return "Wolf Clan";
            case Tribe.Celestins:
                return "Celestins";
            case Tribe.Silkhood:
                return "Silk Hood";
            case Tribe.None:
            default:
                return string.Empty;
        }
    }
	
	/// <summary>
	/// Collects failures instead of returning early, so every problem is logged. An empty
	/// spriteSheetName is only reported and never fails validation.
	/// </summary>
	public bool Validate(string name = "")
    {
		bool isValid = true;
		if (string.IsNullOrEmpty (npcName)) {
			if (Util.Debug)
				Debug.LogError (name + "npc is empty!");
			isValid = false;
		}
		if (Util.Debug)
			Debug.Log (npcName + ": Starting Validation!");
		if (string.IsNullOrEmpty(spriteSheetName) && Util.Debug)
			Debug.Log (npcName + ": spriteSheetName is empty!");
		if (dialogueConditions == null) {
            if (Util.Debug)
                Debug.LogError(npcName + ": dialogueConditions is null!");
            isValid = false;
        }
        else if(dialogueConditions.Count == 0)
        {
            if (Util.Debug)
                Debug.LogError(npcName + ": dialogueConditions count is 0!");
            isValid = false;
        }
        else if(dialogueConditions.Count > 1 && dialogueConditions[0].type == ConditionType.None)
        {
            if (Util.Debug)
                Debug.LogError(npcName + ": default dialogue has the highest priority! None of the other dialogues will trigger.");
            isValid = false;
        }
        if(moods.Count == 0)
        {
            if (Util.Debug)
                Debug.LogError(npcName + ": moods count is 0!");
            isValid = false;
        }
        foreach (NPCMoodPair moodPair in moods)
        {
            // Calling Validate before && keeps every child validating and logging even after
            // isValid is already false.
            isValid = moodPair.Validate(npcName + " - ") && isValid;
        }
        if (dialogueConditions != null)
        {
            foreach (DialogueCondition condition in dialogueConditions)
            {
                isValid = condition.Validate(npcName + " - ") && isValid;
            }
        }
        if (Util.Debug)
            if (isValid)
                Debug.Log(npcName + ": Validation successful!");
            else
                Debug.LogError(npcName + ": Validation failed!");
		return isValid;
	}
}

/// <summary>
/// Places an NPC, applies its sprite sheet and starts its dialogue through DialogueManager. pData
/// holds the player from the latest ShowDialogue call.
/// </summary>
public class DialogueNPC : InteractableObject
{

	public TextAsset npcAsset;
	public NPCData npcData;
	public string eventRefID;
	public LocalEventManager localEventManager;
	public PlayerData pData;
	private SpriteSheetOverrider spriteSheetOverrider;

    public bool triggerOnStartUp = false;

    public bool restoreCameraTrackingOnFinished = true;

    // Use this for initialization
    IEnumerator Start()
    {
        while (UIManager.Instance == null || UIManager.Instance.gameObject.activeSelf == false || PlayerManager.Players[0].controls == null)
        {
            yield return new WaitForEndOfFrame();
        }
        // Import runs before the sprite sheet and position steps because it may replace npcData
        // entirely.
        ImportNPCAsset();
        spriteSheetOverrider = GetComponent<SpriteSheetOverrider>();
        if (string.IsNullOrEmpty(npcData.spriteSheetName) == false && spriteSheetOverrider != null)
        {
            spriteSheetOverrider.spriteSheetName = npcData.spriteSheetName;
            spriteSheetOverrider.Load();
        }
        // A zero spawnCoords keeps the scene position; otherwise only x and y change and z is
        // kept.
        if (npcData.spawnCoords != Vector2.zero)
        {
            transform.position = new Vector3(npcData.spawnCoords.x, npcData.spawnCoords.y, transform.position.z);
        }
        if(triggerOnStartUp)
        {
            Debug.Log("WHAT: " + (UIManager.Instance.gameObject == null));
            // A startup dialogue goes to player 0. When the base class's deactivateOnFinished is
            // set, the NPC object is disabled right after the dialogue is started.
            ShowDialogue(PlayerManager.Players[0].controls.gameObject);
            Debug.Log("Deactivate On Finish: " + deactivateOnFinished);
            if (deactivateOnFinished == true)
                gameObject.SetActive(false);
        }
    }

    public override void OnInteractSuccessful(GameObject interactor)
    {
        base.OnInteractSuccessful(interactor);
        Debug.Log("Triggering dialogue");
        ShowDialogue(interactor);
    }

    /// <summary>
    /// Reads PlayerData from the interactor's PlayerControls and starts the first condition, in
    /// list order, whose CheckCondition passes. The loop breaks after that, so each call starts at
    /// most one dialogue or bark. The Talk animator flag is set afterwards whether or not anything
    /// started, except when a dialogue's text could not be found.
    /// </summary>
    public void ShowDialogue(GameObject interactor)
    {
        pData = interactor.GetComponent<PlayerControls>().pData;
        List<DialogueCondition> validConditions = new List<DialogueCondition>();
        foreach (DialogueCondition dialogueCondition in npcData.dialogueConditions)
        {
            // Here Validate only produces its Util.Debug logging; the loop does not branch on it.
            dialogueCondition.Validate();
            if (pData != null && dialogueCondition.CheckCondition(pData))
            {
                validConditions.Add(dialogueCondition);
                // A named asset means a full dialogue; an empty name means the inline dialogueText
                // is shown as a bark.
                if (string.IsNullOrEmpty(dialogueCondition.dialogueAssetName) == false)
                {
                    // With no cached TextAsset, the file ModData/Dialogues/<name>.txt under the
                    // game's data folder is read first. Resources/Dialogues/<name> is tried only
                    // if dialogueText is still empty after that.
                    if (dialogueCondition.dialogueAsset == null)
                    {
                        string filePath = Application.dataPath + "/ModData/Dialogues/" + dialogueCondition.dialogueAssetName + ".txt";
                        if (File.Exists(filePath))
                        {
                            dialogueCondition.dialogueText = File.ReadAllText(filePath);
                        }
                        if (string.IsNullOrEmpty(dialogueCondition.dialogueText))
                        {
                            dialogueCondition.dialogueAsset = (Resources.Load("Dialogues/" + dialogueCondition.dialogueAssetName) as TextAsset);
                            if (dialogueCondition.dialogueAsset != null)
                            {
                                dialogueCondition.dialogueText = dialogueCondition.dialogueAsset.text;
                            }
                        }
                        // If neither source gave any text, the whole method returns: later
                        // conditions are not tried and the Talk flag is not set.
                        if (string.IsNullOrEmpty(dialogueCondition.dialogueText))
                        {
                            return;
                        }
                    }
                    else
                    {
                        dialogueCondition.dialogueText = dialogueCondition.dialogueAsset.text;
                    }
                    // The text is stored on the condition object, so it stays cached for later
                    // calls.
                    DialogueManager.InitializeDialogue(dialogueCondition.dialogueText, this, pData.playerNumber, restoreCameraTrackingOnFinished);
                }
                else
                {
                    Debug.Log(dialogueCondition.dialogueText);
                    DialogueManager.InitializeBark(dialogueCondition.dialogueText, this, pData.playerNumber, restoreCameraTrackingOnFinished);
                }
                break;
            }
        }
        if (GetComponent<Animator>() != null)
            GetComponent<Animator>().SetBool("Talk", true);
    }

    /// <summary>
    /// Clears the Talk animator flag set by ShowDialogue; does nothing when there is no Animator.
    /// </summary>
    public void StopTalkAnim()
    {
        if (GetComponent<Animator>() != null)
            GetComponent<Animator>().SetBool("Talk", false);
    }

    /// <summary>
    /// Replaces npcData with the JSON in npcAsset when one is assigned, then caches each named
    /// condition's TextAsset from Resources/Dialogues. A condition whose asset is found here
    /// therefore uses the Resources text in ShowDialogue and never reads the ModData file.
    /// </summary>
    public void ImportNPCAsset()
    {
        if (npcAsset != null)
        {
            npcData = JSONParser.LoadJSONTextAsset<NPCData>(npcAsset);
        }
        foreach (DialogueCondition dCondition in npcData.dialogueConditions)
        {
            if (dCondition.dialogueAssetName != string.Empty)
            {
                dCondition.dialogueAsset = (Resources.Load("Dialogues/" + dCondition.dialogueAssetName) as TextAsset);
            }
        }
    }
}
