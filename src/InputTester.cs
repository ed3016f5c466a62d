/*
 * Queues releases of the Attack, Skill and Defend buttons on Rewired player 0 as ActionData
 * entries. It plays each entry as the Animator state of the same name. Each frame Update reads
 * input, starts the next queued action if it differs from the current one, and clears the current
 * one once its 0.25 s timer runs out.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rewired;

//Sample input testing

[System.Serializable]
public class ActionData{

	public string actionName;
	public float timeActivated;
	public float duration;
	public ActivationType type;
	private float timer;
	public ActionData(string actionName){
		this.actionName = actionName;
		timeActivated = Time.time;
		duration = 0.25f;
		timer = duration;
	}

	/// <summary>
	/// Counts down by frame time and reports true once 0.25 s have passed since the action started
	/// running.
	/// </summary>
	public bool CheckTimer(){
		timer -= Time.deltaTime;
		if (timer <= 0)
			return true;
		return false;
	}
}
public class InputTester : MonoBehaviour {

	// Use this for initialization
	Player p;
	public List<ActionData> actionList;
	ActionData curAction;
	void Start () {
		//Create the player.
		p = ReInput.players.GetPlayer(0);

		Debug.Log("initializing");
	}
	
	// Update is called once per frame
	void Update () {
		CheckInput ();
		ExecuteAction ();

		if (curAction != null && curAction.CheckTimer ()) {
			curAction = null;
		}
	}

	void CheckInput(){
		if (p.GetButtonUp ("Attack")) {
			ActivateSkill ("Attack");
		}
		if (p.GetButtonUp ("Skill")) {
			ActivateSkill ("Skill");
		}
		if (p.GetButtonUp ("Defend")) {
			ActivateSkill ("Defend");
		}
	}

	void ExecuteAction(){
		if (actionList.Count > 0) {
			// A same-named action waits until the current one is cleared: two Attack presses play
			// the second only after the first's timer expires.
			if (curAction == null || actionList [0].actionName != curAction.actionName) {
				curAction = actionList [0];
				actionList.Remove (curAction);
				Debug.Log ("Executing " + curAction.actionName);
				GetComponent<Animator> ().Play (curAction.actionName);
			}
		}
	}

	void ActivateSkill(string skillType){
		Debug.Log ("Adding " + skillType);
		actionList.Add (new ActionData (skillType));
	}
}
