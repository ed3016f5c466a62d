/*
 * Wraps two inspector-assigned UnityEvents in public parameterless methods, so anything that can
 * call a method by name on this object can fire them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DayBoxesTriggers : MonoBehaviour
{
    public UnityEvent currentDayEvent;
    public UnityEvent futureDaysEvent;

    public void UpdateCurrentDay()
    {
        currentDayEvent.Invoke();
    }

    public void UpdateFutureDays()
    {
        futureDaysEvent.Invoke();
    }
}
