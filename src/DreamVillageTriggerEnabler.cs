/*
 * When enabled, turns itself off unless the ASHUR_DEFEATED meta flag is above zero. Each frame it
 * enables the wisp dialogue selector if any player's class default name contains "Wisp", and the
 * hero selector otherwise. It also passes teleport calls on to GraveyardManager.
 */
using System;
using UnityEngine;

public class DreamVillageTriggerEnabler : MonoBehaviour {

    public NewDialogueSelector wispSelector;
    public NewDialogueSelector heroSelector;

    void Start()
    {
        
    }


    void OnEnable()
    {
        Debug.Log("DreamVillageTrigger enabled");
        // With no EventFlagManager instance the flag is not checked and the object stays active.
        if (EventFlagManager.Instance)
        {
            gameObject.SetActive((EventFlagManager.GetMetaFlag(MetaFlag.ASHUR_DEFEATED.ToString()) > 0));
        }
    }

    void Update()
    {
        bool userWisp = false;

        var players = PlayerManager.Players;
        // The first match is enough, so one wisp in the party switches the selectors for everyone.
        for (int i = 0; i < players.Count; i++){
            if(players[i].playerClassData.defaultName.Contains("Wisp")){
                userWisp = true;
                break;
            }
        }

        heroSelector.enabled = !userWisp;
        wispSelector.enabled = userWisp;
    }

    public void TeleportToDreamVillage()
    {
        GraveyardManager.Instance.TeleportToDreamVillage();
    }

    public void TeleportBackFromDreamVillage()
    {
        GraveyardManager.Instance.TeleportBackFromDreamVillage();
    }


}
