/*
 * Queues this object's EventData entries with EventManager when it receives messages such as those
 * EventTrigger sends.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalEventManager : MonoBehaviour {


    public List<EventData> events;
    public List<string> testString;

	/// <summary>
	/// An empty refID queues the first event; otherwise the first event with a matching refID is
	/// queued. Nothing is queued when none matches or the list is empty.
	/// </summary>
	public void OnTriggerEvent(string refID = "")
	{
		Debug.Log (this.name + ": Attempting to trigger " + refID);
		if (events.Count > 0) {
			if (refID == string.Empty) {
				EventManager.AddEvent (events [0]);
			} else {
				EventData temp = events.Find (e => e.refID == refID);
				if (temp != null) {
					EventManager.AddEvent (temp);
				}
			}
		}
	}

    /// <summary>
    /// Queues every event in list order.
    /// </summary>
    public void OnTriggerAllEvents()
    {
        Debug.Log(this.name + ": Attempting to trigger ALL localevents");
        foreach (EventData data in events)
        {
            EventManager.AddEvent(data);
        }
    }
}
