using UnityEngine;

/// <summary>
/// Script for invoking UnityEvents that can then be setup in the Inspector.
/// </summary>
public class UnityEventTrigger : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent eventToTrigger;

    public void TriggerUnityEvent()
    {
        eventToTrigger.Invoke();
    }
}
