/*
 * Holds the parameters of one queued game event: its type, when it ends, and optional fields for
 * camera moves, animations, dialogue, camp results, shops, constellations and stat changes that
 * only some event types read. Each constructor fills the fields one kind of event needs. The timer
 * methods let a handler count elapsed time against waitTime.
 */
using UnityEngine;

[System.Serializable]
public class EventData {

    public EventDataType eventDataType;
    public EventEndTrigger eventEndTrigger;
    public Transform eventTarget; // Should only be set if the eventDataType is ChangeCameraView or a cutscene.

    public float waitTime; // For any time holds / moving camera. Duration.
    /// <summary>
    /// Starts at zero for each new object; only UpdateTimer and ResetTimer change it.
    /// </summary>
    private float timer; // Any custom timers other than player death or solution.

    public CameraMode mode;
    public Vector3 cameraPos; // When moving camera
    public float speed = 2f; // When moving camera
    public string refID = "event_refID"; // Animation IDs, other IDs
    public PlayerClass playerClass; // player to show portrait of
    public AnimationClip animClip; // for animation events
    public string animStateName; // for animation events
    public string dialogueRefID; // for dialogue events
    public string dialogueText; // for quick dialogue events
    public string npcText; // for fully specified npc dialogue
    public string methodName; // method to call
    public int dominantPlayer;

    public NewDialogueGraphInfo newDialogueGraphInfo; // for dialogueDynamic event
    public int stepNumber;

    public GameObject dialogueSourceTarget;

    public CampResult campResult;

    public UpgradeShopkeeperData shopkeeperData;

    public ConstellationData constellationData;

    public StatNames statToChange;
    public int statAmount;

    /// <summary>
    /// Events built without an end trigger end immediately; constructors that take a trigger use it
    /// as given.
    /// </summary>
    public EventData(EventDataType ed)
    {
        eventDataType = ed;
        eventEndTrigger = EventEndTrigger.Immediate;
    }

    public EventData(EventDataType ed, CameraMode camMode)
    {
        eventDataType = ed;
        mode = camMode;
        eventEndTrigger = EventEndTrigger.Immediate;
    }

    public EventData(EventDataType ed, EventEndTrigger end)
    {
        eventDataType = ed;
        eventEndTrigger = end;
    }

    public EventData(EventDataType ed, EventEndTrigger end, CameraMode camMode, Vector3 camPos)
    {
        eventDataType = ed;
        eventEndTrigger = end;
        mode = camMode;
        cameraPos = camPos;
    }

    public EventData (EventDataType ed, EventEndTrigger end, NewDialogueGraphInfo _graphInfo, int _playerNumber, GameObject sourceTarget)
    {
        eventDataType = ed;
        eventEndTrigger = end;
        newDialogueGraphInfo = _graphInfo;
        dominantPlayer = _playerNumber;
        dialogueSourceTarget = sourceTarget;
    }

    /// <summary>
    /// Animation events store the id as the animator state name; every other type, Dialogue
    /// included, stores it as refID.
    /// </summary>
    public EventData(EventDataType ed, EventEndTrigger end, string refID)
    {
        eventDataType = ed;
        eventEndTrigger = end;
        switch (ed)
        {
            case EventDataType.Dialogue:
                this.refID = refID;
                break;
            case EventDataType.Animation:
                animStateName = refID;
                break;
            default:
                this.refID = refID;
                break;
        }
    }

    /// <summary>
    /// Only TribeManagementAnim events keep the id (as both refID and state name), the player class
    /// and the camp result; other types ignore those arguments. The camera position is set to zero
    /// and the target is stored for any type.
    /// </summary>
    public EventData(EventDataType ed, EventEndTrigger end, CameraMode camMode, string refID, Transform eventTarget, PlayerClass playerClass, CampResult result)
    {
        eventDataType = ed;
        eventEndTrigger = end;
        mode = camMode;
        cameraPos = Vector3.zero;
        
        switch (ed)
        {
            case EventDataType.TribeManagementAnim:
                this.refID = animStateName = refID;
                this.playerClass = playerClass;
                this.campResult = result;
                break;
            default:
                break;
        }
        this.eventTarget = eventTarget;
        
    }

    public EventData(EventDataType ed, UpgradeShopkeeperData shopkeeperData, EventEndTrigger end)
    {
        this.eventDataType = ed;
        this.eventEndTrigger = end;
        this.shopkeeperData = shopkeeperData;
    }

    /// <summary>
    /// Adds this frame's Time.deltaTime, so CheckTimer measures seconds only if this runs once per
    /// frame.
    /// </summary>
    public void UpdateTimer()
    {
        timer += Time.deltaTime;
    }

    private void ResetTimer()
    {
        timer = 0;
    }

    /// <summary>
    /// True once the accumulated time reaches waitTime; with a waitTime of 0 it is true before any
    /// update. Example: a waitTime of 1.5 at 60 frames per second needs about 90 updates.
    /// </summary>
    public bool CheckTimer()
    {
        if (timer >= waitTime)
        {
            return true;
        }
        else { return false; }
    }
}
