/*
 * Shows the visuals for the chosen camp activity and the background that matches the current map
 * theme. Initialize turns on every activity entry whose name equals the action name and passes the
 * class and result to it. All other entries are turned off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class CampActivityPair
{
    public string activityName;
    /// <summary>
    /// Visuals shown when activityName matches the action passed to Initialize.
    /// </summary>
    public CampActivityVisualsController cavc;
}

public class CampActivityPanel : MonoBehaviour
{
    public NamedBackground[] Backgrounds;
    public List<CampActivityPair> campActivities;
    
    public void Initialize(string actionName, PlayerClass playerClass, CampResult result)
    {
        foreach (CampActivityPair camp in campActivities)
        {
            // Name matching is exact and case-sensitive. If several entries share a name, they are
            // all shown, and if none match, every entry is hidden.
            if (camp.activityName == actionName)
            {
                camp.cavc.gameObject.SetActive(true);
                camp.cavc.Initialize(actionName, playerClass, result);
            }
            else
            {
                camp.cavc.gameObject.SetActive(false);
            }
        }
    }

    public void Start()
    {
        MapGenerator mapGen = GameObject.FindObjectOfType<MapGenerator>();
        if (mapGen)
        {
            MapInfo mapInfo = mapGen.mapInfo;
            foreach (NamedBackground g in Backgrounds)
            {
                // Exactly those backgrounds whose name equals the map's theme tag stay active.
                // With no match, all backgrounds are hidden.
                g.image.SetActive(g.name == mapInfo.chunkThemeTag);
            }
        }
        else
        {
            Debug.LogError("MapGenerator is not present! Defaulting to desert background");
            foreach (NamedBackground g in Backgrounds)
            {
                // Without a MapGenerator in the scene, only a background named "desert" is shown.
                g.image.SetActive(g.name == "desert");
            }
        }
    }
}
