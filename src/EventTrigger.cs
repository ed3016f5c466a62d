/*
 * When a collider on the Player layer enters this 2D trigger, SendMessage passes eventID to each
 * listener's OnTriggerAllEvents if triggerAll is set, and to OnTriggerEvent otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventTrigger : MonoBehaviour {

	public string eventID;
	public List<GameObject> listeners = new List<GameObject>();
	public bool triggerOnlyOnce = false;
    public bool triggerAll = false;

	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.transform.gameObject.layer == LayerMask.NameToLayer ("Player")) {
            Debug.Log(other.transform.name);
            foreach(GameObject listener in listeners)
            {
                if(triggerAll)
                {
                    listener.SendMessage("OnTriggerAllEvents", eventID);
                }
                else
                {
                    listener.SendMessage("OnTriggerEvent", eventID);
                }
            }
			// Disabling this GameObject stops any later entry from firing the trigger again.
			if (triggerOnlyOnce) {
				gameObject.SetActive (false);
			}
		}
	}
}
