/*
 * Runs the weekly tribe turn. A single manager clones the default TribeData, spawns each enabled
 * plot's chosen building under the scene's Buildings object, and links matching events to that
 * building's action. StartTribeManagement seeds the random source and opens the panel. ProcessTurn
 * takes one plot index per player, picks a result tier from stats, may roll an event, applies stat
 * changes and sends the results to the UI. EndTribeManagement restores the camera and advances the
 * week. The yes and no handlers resolve queued upgrade choices.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class TribeAction
{
    public string actionName;
    public bool allowMultipleSelection;
    /// <summary>
    /// Cleared and refilled in InitializeTribeStructures for the chosen structure of each enabled
    /// plot.
    /// </summary>
    public List<TribeEvent> tribeEvents = new List<TribeEvent>();
    public TribeActionResult badResult;
    public TribeActionResult avrgResult;
    public TribeActionResult greatResult;
}

[System.Serializable]
public class TribeStructure : ScriptableObject
{
    public string structureName;
    public Sprite sprite;
    public TribeAction action;
    public GameObject prefab;
    /// <summary>
    /// A zero vector makes ProcessTurn centre the camera on the spawned building at z = -10
    /// instead.
    /// </summary>
    public Vector3 cameraPosition;
    [Range(1, 3)]
    public int followUpEventPriority = 1;
}

public class TribeManager : MonoBehaviour
{

    /// <summary>
    /// Seeded anew in StartTribeManagement, so all event rolls in a session follow from one seed.
    /// </summary>
    public System.Random tribeRandom;

    public TribeData tribeDefaultData;
    public TribeData tribeData;
    private List<GameObject> structures = new List<GameObject>();

    public int week = 1;
    private static TribeManager instance;
    private Transform parent;
    private int seed;
    /// <summary>
    /// Per-player results from the last ProcessTurn; EndTribeManagement uses them to stop the work
    /// animations.
    /// </summary>
    private List<TribeResultData> trds = new List<TribeResultData>();

    /// <summary>
    /// Upgrade choices waiting for a yes or no answer. Each button click resolves the oldest one.
    /// </summary>
    public Queue<TribeChoice> choicesToCheck;

    public static TribeManager Instance
    {
        get
        {
            // Reading Instance before any manager has awoken creates one on a new empty
            // GameObject.
            if (instance == null)
            {
                instance = new GameObject().AddComponent<TribeManager>();
            }
            return instance;
        }
    }

    void Awake()
    {
        // The first manager to wake becomes the singleton, and later ones destroy their own
        // GameObject. Runtime data is a copy of tribeDefaultData made with Instantiate, so play
        // does not alter the default asset.
        if (instance == null)
        {
            instance = this;
        }

        if (instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            if (tribeData == null)
            {
                tribeData = Instantiate(tribeDefaultData);
            }
            InitializeTribeStructures();
        }
    }

    void OnEnable()
    {
    }

    void OnLevelWasLoaded(int level)
    {
        InitializeTribeStructures();
    }

    void InitializeTribeStructures()
    {       
        // Earlier spawned buildings are destroyed first so reruns do not stack duplicates. Scenes
        // without an object named Buildings get nothing spawned.
        foreach (GameObject g in structures)
        {
            Destroy(g);
        }
        structures.Clear();

        if (GameObject.Find("Buildings") == null) return;

        parent = GameObject.Find("Buildings").transform;

        if (tribeData != null)
        {
            foreach (TribePlot tp in tribeData.plots)
            {
                if (tp.isEnabledAtStart == false)
                {
                    continue;
                }

                InstantiateTribeStructure(tp);
                // The chosen structure's event list is emptied and refilled from ResourceLoader
                // with every event that names this structure as a trigger, so repeated
                // initialization does not duplicate entries.
                tp.structures[tp.chosenStructure].action.tribeEvents.Clear();
                foreach (TribeEvent te in ResourceLoader.Instance.tribeEvents)
                {
                    if (te.triggeringStructures.Contains(tp.structures[tp.chosenStructure]))
                    {
                        tp.structures[tp.chosenStructure].action.tribeEvents.Add(te);
                    }
                }
            }
        }
    }

    void ReplaceTribeStructure(TribeStructure ts)
    {
        // Switches the plot to ts, removes its old building from both the scene and the spawned
        // list, then spawns the new one.
        TribePlot tp = tribeData.UpgradePlot(ts);
        if (tp.structureInstance)
        {
            structures.Remove(tp.structureInstance);
            Destroy(tp.structureInstance);
        }

        InstantiateTribeStructure(tp);
    }

    void InstantiateTribeStructure(TribePlot tp)
    {
        // The chosen structure's prefab is placed under Buildings at the plot's local position and
        // recorded on the plot. SetLayerThenDestroy is then broadcast to it and its children, with
        // no error if nothing handles it.
        GameObject g = Instantiate(tp.structures[tp.chosenStructure].prefab);
        g.transform.parent = parent;
        g.transform.localPosition = tp.pos;
        tp.structureInstance = g;
        structures.Add(g);
        //Add layer changes on assets in prefabs as well.
        g.BroadcastMessage("SetLayerThenDestroy", SendMessageOptions.DontRequireReceiver);
    }

    public static void StartTribeManagement()
    {
        // Random.Range with int bounds excludes the maximum, giving a seed from 0 to 999,999 for
        // the System.Random used by event rolls.
        instance.seed = UnityEngine.Random.Range(0, 1000000);
        instance.tribeRandom = new System.Random(instance.seed);

        UIManager.ShowTribePanel(Instance.tribeData, Instance.week);
    }

    public static void ProcessTurn(List<int> playerChoices)
    {
        instance.trds.Clear();
        foreach (PlayerData player in PlayerManager.Players)
        {
            TribeResultData trd;
            trd = new TribeResultData();
            List<TribePlot> plots = instance.tribeData.plots;
            // Each player's entry is read at playerNumber - 1, so player 2 uses playerChoices[1]
            // as an index into plots.
            TribePlot tp = plots[playerChoices[player.playerNumber - 1]];
            TribeAction action = tp.structures[tp.chosenStructure].action;

            Vector3 cameraPos = tp.structures[tp.chosenStructure].cameraPosition;
            if (cameraPos == Vector3.zero)
            {
                trd.cameraPos = new Vector3(tp.structureInstance.transform.position.x, tp.structureInstance.transform.position.y, -10);
            }
            else
            {
                trd.cameraPos = cameraPos;
            }

            TribeActionResult tr;
            tr = new TribeActionResult();

            CampResult result;


            // Tiers are tried best first: great if any of its stat requirements is met, then
            // average, otherwise poor. Example: strength 5 fails a great requirement of strength 6
            // but passes an average requirement of strength 4, giving Average.
            if (CheckPlayerStatReqs(player, action.greatResult) == true)
            {
                tr = action.greatResult;
                result = CampResult.Great;
            }
            else if (CheckPlayerStatReqs(player, action.avrgResult) == true)
            {

                tr = action.avrgResult;
                result = CampResult.Average;
            }
            else
            {
                tr = action.badResult;
                result = CampResult.Poor;
            }

            if (action.tribeEvents.Count > 0)
            {
                // A rarity is rolled first, and NeverSpawns means no event. Otherwise the
                // candidates are this action's events triggered by the chosen structure, filtered
                // to the rolled rarity.
                RarityLevel rarity = Util.GetRarity(instance.tribeRandom);
                if (rarity == RarityLevel.NeverSpawns)
                {
                    trd.eventNumber = -1;
                }
                else
                {
                    List<IRarity> objectsOfThisRarity = new List<IRarity>();
                    foreach (TribeEvent te in action.tribeEvents)
                    {
                        if (te.triggeringStructures.Contains(tp.structures[tp.chosenStructure]))
                        {
                            objectsOfThisRarity.Add(te);
                        }
                    }

                    objectsOfThisRarity = Util.GetObjectsOfRarity(rarity, objectsOfThisRarity);
                    TribeEvent tribeEvent = null;
                    // maxCount is fixed before the loop. Each failed pick is removed, so after
                    // maxCount tries every candidate has been tested once. An empty candidate list
                    // skips the loop with i = 0 = maxCount, giving no event.
                    int maxCount = objectsOfThisRarity.Count;
                    int i;
                    for (i = 0; i < maxCount; ++i)
                    {
                        tribeEvent = objectsOfThisRarity[instance.tribeRandom.Next(0, objectsOfThisRarity.Count)] as TribeEvent;
                        Debug.Log("Received " + tribeEvent.name);
                        bool conditionsMet = true;
                        // An event is rejected if its flag is already set, if its condition fails
                        // for this player, or if its required work result ranks above this turn's
                        // result by enum order.
                        if (Convert.ToBoolean(EventFlagManager.GetEventFlag(tribeEvent.name)))
                        {
                            conditionsMet = false;
                        }

                        if (conditionsMet && !tribeEvent.condition.CheckCondition(player))
                        {
                            conditionsMet = false;
                        }

                        if (result < tribeEvent.condition.workResult)
                        {
                            conditionsMet = false;
                        }

                        Debug.Log(tribeEvent.condition.name + ": Checking condition? " + conditionsMet);
                        if (conditionsMet)
                        {
                            Debug.Log("Using " + tribeEvent.name);
                            // eventNumber is the event's index in the action's event list. Setting
                            // its flag to 1 makes later rolls reject it while the flag stays set.
                            trd.eventNumber = action.tribeEvents.IndexOf(tribeEvent);
                            EventFlagManager.SetEventFlag(tribeEvent.name, 1);
                            break;
                        }
                        Debug.Log("Removing " + tribeEvent.name);
                        objectsOfThisRarity.Remove(tribeEvent);
                    }
                    if (i == maxCount)
                    {
                        tribeEvent = null;
                        trd.eventNumber = -1;
                        Debug.Log("No Event triggered! ");
                    }
                }
            }
            else
            {
                trd.eventNumber = -1;
                Debug.Log("No Event triggered! ");
            }

            // Stat changes are applied after the event check, so the event condition sees the
            // player's stats from before this turn.
            ApplyResults(player, tr);
            trd.playerName = player.playerName;
            trd.playerClass = player.playerClass;
            trd.tribeAction = tp.structures[tp.chosenStructure].action;
            trd.result = result;
            if (tp.structureInstance == null)
            {
                Debug.Log("structure instance");
            }
            if (tp.structureInstance.transform.Find("TribeWorkAnim") == null)
            {
                Debug.Log("TribeWorkAnim == null");
            }
            // The building prefab must have a direct child named TribeWorkAnim; its object is
            // handed to the results panel.
            trd.workAnimObj = tp.structureInstance.transform.Find("TribeWorkAnim").gameObject;
            Instance.trds.Add(trd);
        }
        UIManager.ShowTribePanelResults(Instance.trds);
    }

    public void EndTribeManagement()
    {
        Debug.Log("End tribe management");
        // Hides each player's work animation, then queues a locked camera at the tracking target's
        // position followed by a return to tracking. Finally it closes the panel and advances the
        // week.
        foreach (TribeResultData trd in trds)
        {
            trd.workAnimObj.GetComponent<TribeWorkAnimController>().Deactivate();
        }
        EventManager.AddEvent(new EventData(EventDataType.Camera, EventEndTrigger.Immediate, CameraMode.Locked, CameraManager.Instance.trackingTarget.transform.position), -1);
        EventManager.AddEvent(new EventData(EventDataType.Camera, CameraMode.Tracking), -1);
        UIManager.CloseTribePanel();
        week++;
    }

    void YesButtonClicked()
    {
        // Yes takes the oldest pending choice and marks it made so CheckChoiceEventReq skips it.
        // It then swaps in choice1's building on that plot.
        if (choicesToCheck != null)
        {
            if (choicesToCheck.Count > 0)
            {
                TribeChoice choice = choicesToCheck.Dequeue();
                choice.choiceMade = true;
                ReplaceTribeStructure(choice.choice1);
            }
        }
    }

    void NoButtonClicked()
    {
        if (choicesToCheck != null)
        {
            if (choicesToCheck.Count > 0)
            {
                // No marks the choice made and switches its plot to choice2. It then rebuilds
                // every building, not only that plot's.
                TribeChoice choice = choicesToCheck.Dequeue();
                choice.choiceMade = true;

                tribeData.UpgradePlot(choice.choice2);
                InitializeTribeStructures();
            }
        }
    }

    static bool CheckPlayerStatReqs(PlayerData pd, TribeActionResult tar)
    {
        // Returns true as soon as any one requirement is met, and false for an empty requirement
        // list. Example: with requirements agility 3 and faith 8, a player with agility 4 passes
        // on the first entry.
        int val = 0;
        foreach (StatValuePair req in tar.playerStatReqs)
        {
            switch (req.stat)
            {
                case Stat.Agility:
                    val = pd.stats.agility;
                    break;
                case Stat.Charm:
                    val = pd.stats.charisma;
                    break;
                case Stat.Endurance:
                    val = pd.stats.endurance;
                    break;
                case Stat.Faith:
                    val = pd.stats.faith;
                    break;
                case Stat.Intellect:
                    val = pd.stats.intellect;
                    break;
                case Stat.Spirit:
                    val = pd.stats.spirit;
                    break;
                case Stat.Strength:
                    val = pd.stats.strength;
                    break;
            }
            if (val >= req.value)
            {
                return true;
            }
        }
        return false;
    }

    static void ApplyResults(PlayerData pd, TribeActionResult tar)
    {
        // Adds each signed change to the matching stat. Stats not named in the switch are left
        // alone.
        foreach (StatValuePair change in tar.playerStatChanges)
        {
            switch (change.stat)
            {
                case Stat.Agility:
                    pd.stats.agility += change.value;
                    break;
                case Stat.Charm:
                    pd.stats.charisma += change.value;
                    break;
                case Stat.Endurance:
                    pd.stats.endurance += change.value;
                    break;
                case Stat.Faith:
                    pd.stats.faith += change.value;
                    break;
                case Stat.Intellect:
                    pd.stats.intellect += change.value;
                    break;
                case Stat.Spirit:
                    pd.stats.spirit += change.value;
                    break;
                case Stat.Strength:
                    pd.stats.strength += change.value;
                    break;
            }
        }
    }
}
