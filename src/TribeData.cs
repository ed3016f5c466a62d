/*
 * Holds a tribe's stats, building plots and stat-gated upgrade choices as an editable asset.
 * TribeManager reads the plots to place buildings, calls UpgradePlot to switch a plot's structure,
 * and calls CheckChoiceEventReq to queue choices whose stat threshold is met.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class TribePlot
{
    public string label;
    public List<TribeStructure> structures = new List<TribeStructure>();
    public Vector3 pos;
    public bool mutuallyExclusive;
    /// <summary>
    /// Index into structures of the building currently placed on this plot.
    /// </summary>
    public int chosenStructure = 0;
    [HideInInspector]
    public GameObject structureInstance;
    public bool isEnabledAtStart = true;

    [HideInInspector]
    public bool isAvailable
    {
        get
        {
            // A plot enabled at start is available only if every structure has a non-empty action
            // name. An empty structures list therefore counts as available.
            if (isEnabledAtStart) {
                foreach (TribeStructure ts in structures) {
                    if (ts.action.actionName == string.Empty) {
                        return false;
                    }
                }
                return true;
            } else {
                return false;
            }
        }
    }
}

[System.Serializable]
public class TribeChoice
{
    public string title;
    public string description;
    public TribeStat reqStat;
    public int reqValue;
    public TribeStructure choice1;
    public TribeStructure choice2;
    public bool choiceMade = false;
}

[System.Serializable]
public class TribeData : ScriptableObject {
    public List<TribeStructure> structures = new List<TribeStructure> ();
	public int respect;
	public int wealth;
	public int health;
	public int food;
	public int faith;
    public List<TribePlot> plots;
    public List<TribeChoice> choiceEvents;


    [HideInInspector]
    public GameObject tribeMap;

    public List<TribePlot> GetAvailablePlots ()
	{
        // Adds a requirement of at least one structure to isAvailable, so plots with no structures
        // are excluded.
        return plots.FindAll(p => p.isAvailable == true && p.structures.Count > 0 && p.structures[0].action.actionName != string.Empty);
    }


	public TribePlot UpgradePlot (TribeStructure ts)
	{
		// Finds the first plot whose list holds this structure, enables that plot and selects the
		// structure. Returns null when no plot holds it.
		TribePlot tp = plots.Find (p => p.structures.Contains (ts));

		if (tp != null) {
            tp.isEnabledAtStart = true;
            tp.chosenStructure = tp.structures.IndexOf(ts);
		}
		return tp;
	}

	public Queue<TribeChoice> CheckChoiceEventReq()
	{
		Queue<TribeChoice> choice = new Queue<TribeChoice> ();
		
		// Choices already made are skipped. Others are not marked here, so a met choice is queued
		// again on each call until a button handler marks it. A stat outside the switch leaves val
		// at 0. Example: food 12 with reqValue 10 queues the choice and opens its panel.
		foreach (TribeChoice tc in choiceEvents) {
			if (tc.choiceMade)
				continue;
			int val = 0;
			switch (tc.reqStat) {
				case TribeStat.Faith:
					val = faith;
					break;
				case TribeStat.Food:
					val = food;
					break;
				case TribeStat.Health:
					val = health;
					break;
				case TribeStat.Respect:
					val = respect;
					break;
				case TribeStat.Wealth:
					val = wealth;
					break;
			}
			if (val >= tc.reqValue) {
                Debug.Log("Upgrade triggered");
                choice.Enqueue(tc);
                UIManager.ShowMessagePanel(TribeManager.Instance.gameObject, "Choose an Upgrade:", tc.description, Vector3.zero, true, 0, tc.choice1.structureName, tc.choice2.structureName);
			}
		}

        return choice;
	}
}
