/*
 * Runs one dialogue at a time through a singleton. An Initialize call loads a DialogueString and
 * the NPC data: it parses them from JSON, or for barks wraps a single line in a one-node string.
 * ShowFirstNode and then ShowNextNode step through the nodes. Each shown node first has its stat,
 * event-flag, scene and particle effects applied, then its text, portrait and first two choice
 * labels go to UIManager. Traits come only from the node that is current when the dialogue closes.
 * dialogueString, npcData, pData and dominantPlayer are shared static-reachable state, so
 * ShowFirstNode must follow an Initialize call before ShowNextNode or CloseDialogueInternal can
 * run.
 */
using UnityEngine;
using System.IO;

public class DialogueManager : MonoBehaviour
{

    /* singleton instance */
    private static DialogueManager instance = null;
    private DialogueString dialogueString;
    [HideInInspector]
    public DialogueNPC npc;
    public NPCData npcData;
    /// <summary>
    /// Stored on every ShowNextNode so CutSceneCompleted can advance again with the same choice
    /// index.
    /// </summary>
    private int choice;
	/// <summary>
	/// A 1-based player slot where 0 means none: slot index is dominantPlayer - 1, and
	/// ShowFirstNode clamps it, so 0 and 1 both resolve to slot 0.
	/// </summary>
	private int dominantPlayer;
    private PlayerData pData;

    /// <summary>
    /// Overwritten by every node that ApplyNodeResults handles, including with null or empty, so
    /// only the most recently shown node decides the scene EndOfCutscene loads.
    /// </summary>
    public string loadNewSceneAfterCutscene = string.Empty;

    public static DialogueManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Creates the manager on first access when none exists, so Instance never returns
                // null.
                instance = new GameObject("DialogueManager").AddComponent<DialogueManager>();
            }
            return instance;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// Builds a one-node DialogueString in code instead of parsing JSON. The node has no choices,
    /// so the UI gets two empty choice labels. It also skips the null checks that
    /// InitializeDialogue does.
    /// </summary>
    public static void InitializeBark(string dialogueText, DialogueNPC npc, int dominantPlayer = 0, bool restoreCameraModeOnFinished = true)
    {
        Debug.Log("Dominant player: " + dominantPlayer);

        Instance.npc = npc;
        Instance.npcData = npc.npcData;
        Debug.Log("NPC name is " + Instance.npcData.npcName);
        Instance.dialogueString = new DialogueString();

        Instance.dialogueString.firstNode = new DialogueNode();
        Instance.dialogueString.firstNode.description = dialogueText;

        Instance.dominantPlayer = dominantPlayer;

        // pause artefacts
        EventManager.AddEvent(new EventData(EventDataType.Dialogue, EventEndTrigger.WaitForFinishEvent), -1);

        // The camera event is queued after the dialogue event, so the tracking mode is requested
        // behind it.
        if (restoreCameraModeOnFinished)
        {
            EventManager.AddEvent(new EventData(EventDataType.Camera, CameraMode.Tracking), -1);
        }
    }

    public static void InitializeDialogue(string dialogueText, DialogueNPC npc, int dominantPlayer = 0, bool restoreCameraModeOnFinished = true)
    {
        if (string.IsNullOrEmpty(dialogueText))
        {
            Debug.LogError("The dialogue asset is null");
            return;
        }

        if (npc == null)
        {
            Debug.LogError("NPC is null!");
            return;
        }

        Debug.Log("Dominant player: " + dominantPlayer);

        Instance.npc = npc;
        // The lowercase field is already set here because the Instance access on the line above
        // created the manager if needed.
        instance.npcData = Instance.npc.npcData;
        Debug.Log("NPC name is " + Instance.npcData.npcName);
        // A placeholder NPC named "heroName" takes the name and portrait of a player. With
        // dominantPlayer 2 it reads slot 1; with 0 no player is picked and the placeholder stays.
        if (Instance.npcData.npcName == "heroName" && dominantPlayer > 0)
        {
            Instance.npcData.npcName = PlayerManager.GetPlayerInSlot(dominantPlayer - 1).playerName;
            Instance.npcData.moods[0].spriteName = PlayerManager.GetPlayerInSlot(dominantPlayer - 1).portrait.name;
        }
        Instance.dialogueString = JSONParser.LoadJSONString<DialogueString>(dialogueText);

        Instance.dominantPlayer = dominantPlayer;

        // pause artefacts
        EventManager.AddEvent(new EventData(EventDataType.Dialogue, EventEndTrigger.WaitForFinishEvent), -1);

        if (restoreCameraModeOnFinished)
        {
            EventManager.AddEvent(new EventData(EventDataType.Camera, CameraMode.Tracking), -1);
        }
    }

    /// <summary>
    /// Takes the NPC data as JSON and does not set npc or queue any EventManager events.
    /// </summary>
    public static void InitializeDialogueViaEventManager(string dialogueText, string npcText, int dominantPlayer)
    {
        Instance.npcData = JSONParser.LoadJSONString<NPCData>(npcText);
        Debug.Log("NPC name is " + Instance.npcData.npcName);
        if (Instance.npcData.npcName == "heroName" && dominantPlayer > 0)
        {
            Instance.npcData.npcName = PlayerManager.GetPlayerInSlot(dominantPlayer - 1).playerName;
            Instance.npcData.moods[0].spriteName = PlayerManager.GetPlayerInSlot(dominantPlayer - 1).portrait.name;
        }
        Instance.dialogueString = JSONParser.LoadJSONString<DialogueString>(dialogueText);

        Instance.dominantPlayer = dominantPlayer;
    }

    public static void ShowFirstNode()
    {
        // GetFirstNode resets currentNode to the start, so calling ShowFirstNode again restarts
        // the dialogue.
        DialogueNode node = Instance.dialogueString.GetFirstNode();
        ApplyNodeResults(node);

        string name = Instance.npcData != null ? Instance.npcData.npcName : string.Empty;
        string portrait = Instance.npcData != null ? Instance.npcData.GetPortraitSpriteName(node.mood) : string.Empty;

        // pData is chosen only here, and ShowNextNode returns early while it is null, so
        // ShowFirstNode must run first.
        Instance.pData = PlayerManager.GetPlayerInSlot(Mathf.Max(0, Instance.dominantPlayer - 1));

        // Only the first two choices reach the UI. Each label can switch to its alternate text
        // depending on the chosen player's traits, flags or stats.
        string choice1 = node.choices.Count > 0 ? node.choices[0].GetChoiceName(Instance.pData) : string.Empty;
        string choice2 = node.choices.Count > 1 ? node.choices[1].GetChoiceName(Instance.pData) : string.Empty;

        Debug.Log("Node is democratic? " + node.isDemocratic);

        UIManager.ShowDialogue(node.description, name, portrait, node.mood.ToString(), choice1, choice2, node.isDemocratic, Instance.dominantPlayer);
    }

    public static void ShowNextNode(int choice)
    {
        Debug.Log("ShowNextNode");
        Instance.choice = choice;

        if (Instance == null)
        {
            Debug.Log("Dialogue instance is null");
        }

        if (Instance.dialogueString == null)
        {
            Debug.Log("Dialogue string is null");
            return;
        }

        if (Instance.pData == null)
        {
            Debug.Log("pData is null");
            return;
        }

        if (Instance.npcData == null)
        {
            Debug.Log("npcData is null");
            return;
        }

        // GetNextNode moves currentNode along the chosen branch, picking the alternate node when
        // pData meets that choice's requirements.
        DialogueNode node = Instance.dialogueString.GetNextNode(choice, Instance.pData);
        ApplyNodeResults(node);

        string name = Instance.npcData.npcName;
        string portrait1 = Instance.npcData.GetPortraitSpriteName(node.mood);
        string choice1 = node.choices.Count > 0 ? node.choices[0].GetChoiceName(Instance.pData) : string.Empty;
        string choice2 = node.choices.Count > 1 ? node.choices[1].GetChoiceName(Instance.pData) : string.Empty;

        UIManager.ShowDialogue(node.description, name, portrait1, node.mood.ToString(), choice1, choice2, node.isDemocratic, instance.dominantPlayer);
    }

    private void CutSceneCompleted()
    {
        // Advances from whatever node is current, using the last choice index, not the one that
        // led there.
        ShowNextNode(instance.choice);
    }

    /// <summary>
    /// Applies a node's immediate effects in order: a stat change, the pending scene name, event
    /// flags, then a particle effect.
    /// </summary>
    private static void ApplyNodeResults(DialogueNode node)
    {
        if (node == null)
        {
            Debug.LogError("Node is null!");
            return;
        }

        // resultStat
        if (node.resultStatValue != 0)
        {
            switch (node.resultStat)
            {
                case Stat.Agility:
                    Instance.npc.pData.stats.agility += node.resultStatValue;
                    break;

                case Stat.Charm:
                    Instance.npc.pData.stats.charisma += node.resultStatValue;
                    break;

                case Stat.Endurance:
                    Instance.npc.pData.stats.endurance += node.resultStatValue;
                    break;

                case Stat.Faith:
                    Instance.npc.pData.stats.faith += node.resultStatValue;
                    break;

                case Stat.Intellect:
                    Instance.npc.pData.stats.intellect += node.resultStatValue;
                    break;

                case Stat.Spirit:
                    Instance.npc.pData.stats.spirit += node.resultStatValue;
                    break;

                case Stat.Strength:
                    Instance.npc.pData.stats.strength += node.resultStatValue;
                    break;
            }
        }

        instance.loadNewSceneAfterCutscene = node.loadNewSceneAfterCutscene;

        if (!string.IsNullOrEmpty(node.eventFlagKey))
        {
            if (node.eventFlagValue != 0)
            {
                EventFlagManager.SetEventFlag(node.eventFlagKey, node.eventFlagValue);
            }

            if (node.eventFlagIncrement != 0)
            {
                EventFlagManager.ModifyEventFlag(node.eventFlagKey, node.eventFlagIncrement);
            }

        }

        if (!string.IsNullOrEmpty(node.particlePrefabName))
        {
            // Spawns the effect at the camera's x and y, with z flattened to 0.
            Vector3 pos = Camera.main.transform.position;
            pos.z = 0;
            // The prefab is loaded by name from a Resources "FX" folder.
            Instantiate(Resources.Load("FX/" + node.particlePrefabName), pos, Quaternion.identity);
        }
    }

    public void EndOfCutscene()
    {
        // Only a non-empty scene name triggers a load. The dialogue is closed first, so its end
        // type and trait are applied before GameManager changes level.
        if (instance.loadNewSceneAfterCutscene != null && instance.loadNewSceneAfterCutscene != string.Empty)
        {
            Debug.Log("LOADING SCENE: " + instance.loadNewSceneAfterCutscene);
            CloseDialogue();
            GameManager.LoadLevel(instance.loadNewSceneAfterCutscene, string.Empty);
        }
    }

    /// <summary>
    /// Loads the trait from Application.dataPath/ModData/Traits/&lt;id&gt;.txt when that file
    /// exists, and otherwise from a Resources "Traits" text asset.
    /// </summary>
    public static void ApplyTrait(DialogueNode node)
    {
        if (!string.IsNullOrEmpty(node.resultTraitID))
        {
            Debug.Log("Trait ID: " + node.resultTraitID);

            Trait resultTrait;

            if (File.Exists(Application.dataPath + "/ModData/Traits/" + node.resultTraitID + ".txt"))
            {
                resultTrait = JSONParser.LoadJSONFile<Trait>(Application.dataPath + "/ModData/Traits/" + node.resultTraitID + ".txt");
            }
            else
            {
                resultTrait = JSONParser.LoadJSONTextAsset<Trait>(Resources.Load("Traits/" + node.resultTraitID) as TextAsset);
            }

            if (resultTrait != null)
            {
                if (resultTrait.traitCancel != null)
                {
                    // Each trait listed in traitCancel is removed from the NPC's pData before any
                    // combining is checked.
                    for (int i = 0; i < resultTrait.traitCancel.Count; ++i)
                    {
                        if (instance.npc.pData.RemoveTrait(resultTrait.traitCancel[i].cancelTrait, 10))
                        {
                            Debug.Log("Cancelled trait: " + resultTrait.traitCancel[i].cancelTrait);
                        }
                    }
                }

                bool combined = false;

                if (resultTrait.traitCombine != null)
                {
                    for (int i = 0; i < resultTrait.traitCombine.Count; ++i)
                    {
                        // Each combine entry whose trait could be removed from the NPC's pData
                        // loads its result trait the same way and inserts it there. Any such
                        // combine stops the original trait from being added.
                        if (instance.npc.pData.RemoveTrait(resultTrait.traitCombine[i].combineTrait, 10))
                        {
                            combined = true;

                            Trait combinedTrait;

                            if (File.Exists(Application.dataPath + "/ModData/Traits/" + resultTrait.traitCombine[i].resultTrait + ".txt"))
                            {
                                combinedTrait = JSONParser.LoadJSONFile<Trait>(Application.dataPath + "/ModData/Traits/" + resultTrait.traitCombine[i].resultTrait + ".txt");
                            }
                            else
                            {
                                combinedTrait = JSONParser.LoadJSONTextAsset<Trait>(Resources.Load("Traits/" + resultTrait.traitCombine[i].resultTrait) as TextAsset);
                            }

                            if (combinedTrait != null)
                            {
                                instance.npc.pData.InsertTrait(combinedTrait, true);
                            }
                        }
                    }
                }

                if (!combined)
                {
                    // Fills the "[tribeName]" placeholder in the flourish. With no tribe the
                    // flourish is cleared instead. The uncombined trait goes to the dominant
                    // player's pData.
                    string tribeName = instance.npcData.GetTribeAsString();
                    if (string.IsNullOrEmpty(tribeName))
                    {
                        resultTrait.flourish = string.Empty;
                    }
                    else
                    {
                        resultTrait.flourish = resultTrait.flourish.Replace("[tribeName]", instance.npc.npcData.GetTribeAsString());
                    }

                    instance.pData.InsertTrait(resultTrait, true);
                }
            }
        }
    }

    public static void CloseDialogue()
    {
        // Does nothing while a GameSync instance exists; otherwise it closes at once through
        // CloseDialogueInternal.
        if (!GameSync.instance)
        {
            CloseDialogueInternal();
        }
    }

    public static void CloseDialogueInternal()
    {
        UIManager.CloseDialogue();
        // The end type comes from the node the dialogue finished on: Deactivate calls the NPC's
        // Deactivate, and Disappear hides its GameObject.
        switch (instance.dialogueString.currentNode.endType)
        {
            case DialogueEndType.Deactivate:
                instance.npc.Deactivate();
                break;

            case DialogueEndType.Disappear:
                instance.npc.gameObject.SetActive(false);
                break;
        }

        // The trait is applied last, after the UI is closed and the NPC handled, from the same
        // final node.
        ApplyTrait(instance.dialogueString.currentNode);
    }
}
