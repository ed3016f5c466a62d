/*
 * Drives the camp screen's activity pop-ups, which are looked up by the name of their GameObject.
 * It also handles the UI fade around showing results, and turns a pop-up click into a menu confirm
 * for the mouse player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CampPanel : MonoBehaviour
{
    public TribeResultsPanel resultPanel;
    public CampActivityPanel caPanel;

    public List<TribeUIPopup> popUps = new List<TribeUIPopup>();

    public void ShowWindow()
    {
        // The panel is activated before each pop-up's ShowPopup is called.
        gameObject.SetActive(true);
        foreach(TribeUIPopup pu in popUps)
        {
            pu.ShowPopup();
        }
    }

    public void ShowPopUp(string activityName)
    {
        // Takes the first pop-up whose GameObject name equals the activity name. An unknown name
        // does nothing.
        TribeUIPopup popUp = popUps.Find(pu => pu.gameObject.name == activityName);
        if (popUp)
        {
            popUp.gameObject.SetActive(true);
        }
    }

    public void HidePopUp(string activityName)
    {
        TribeUIPopup popUp = popUps.Find(pu => pu.gameObject.name == activityName);
        if(popUp)
        {
            popUp.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides every pop-up before the UI fades out, so none stays over the results.
    /// </summary>
    public void ShowResultStart()
    {
        foreach (TribeUIPopup pu in popUps)
        {
            pu.gameObject.SetActive(false);
        }
        UIManager.FadeOut();
    }

    public void HideResultStart()
    {
        UIManager.FadeIn();
    }

    public void OnCampPopupClick(string activityName)
    {
        Debug.Log("Camp pop up click: " + activityName);
        // Only the player using the mouse can confirm from a click. If there is none, the click is
        // ignored.
        PlayerData pData = PlayerManager.MousePlayer;
        
        if (pData != null)
        {
            // Player numbers start at 1 and slots start at 0, hence the minus one.
            GameManager.ForceMenuConfirmForPlayerSlot(pData.playerNumber - 1);
            pData.controls.CheckInteractableObjects();
        }
    }
}
