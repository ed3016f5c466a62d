// CampManager's results part: run on every peer once the host announces the camp results (offline directly).
using UnityEngine;

public partial class CampManager
{
    // Applies each player's stat changes, queues the activity visuals of each result (which ends the sync
    // operation after the last one) and, on the host or offline, the follow-up dialogues and the general event.
    public void ShowResults()
    {
        bool startsDialogues = GameSync.instance == null || GameSync.IsServer();
        foreach (TribeResultData trd in trds.ToArray())
        {
            int slot = trd.playerNumber - 1;
            PlayerData pd = PlayerManager.GetPlayerInSlot(slot);
            if (pd != null && trd.tar != null)
                ApplyResults(pd, trd.tar);
            AddCampResultsDialogueEvent(slot);
            if (startsDialogues && followUpEvents[slot] != null)
                NewDialogueManager.InitializeDialogue(followUpEvents[slot], pd, false, gameObject);
        }
        if (trds.Count == 0 && GameSync.instance)
            GameSync.instance.EndSyncOperation();
        if (startsDialogues && generalEvent != null)
            NewDialogueManager.InitializeDialogue(generalEvent, PlayerManager.GetPlayerInSlot(playerTriggeringGeneralEvent - 1), false, gameObject);
    }
}
