/*
 * Drives the calendar widget, which has a day or night ring, the current day's box and a row of
 * future day boxes. One slot in that row swaps its number for an image marking date index 5. A
 * static singleton set in Start serves the static UpdateCalendarUI, which may first show the
 * day-change overlay. It then waits for that overlay to close before playing the calendar's show
 * animation. lastDayIndex records the last date index already animated, so the day boxes advance
 * only once per new date.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICalendarManager : MonoBehaviour
{
    public Animator timeOfDayRingAnimator;
    public Animator dayBoxesAnimator;
    public Animator calendarAnimator;
    public DayChangePanel dayChangePanel;

    public Text currentDayText;
    public List<Text> futureDaysText;

    /// <summary>
    /// Set in Start, so UpdateCalendarUI must not be called before this object has started.
    /// </summary>
    public static UICalendarManager instance;
    /// <summary>
    /// Highest date index already animated. Both UpdateCalendarUI and UpdateDayOfWeek compare it
    /// with the current index.
    /// </summary>
    public int lastDayIndex;

    AudioBankManager abm;

    // Use this for initialization
    void Start ()
    {
        instance = this;
        // Finds the sound bank by child name under the GameManager, which must have a child named
        // "SFXManager".
        abm = GameManager.Instance.transform.Find("SFXManager").GetComponent<AudioBankManager>();
    }

    public static void UpdateCalendarUI()
    {
        instance.gameObject.SetActive(true);

        // Moving to the last sibling draws the calendar over its sibling UI.
        instance.transform.SetAsLastSibling();

        if (CalendarLogic.GetCurrentDateIndex() >= 2)
        {
            if (CalendarLogic.instance.currentDateIndex > instance.lastDayIndex)
            {
                for (int i = 0; i < instance.futureDaysText.Count; i++)
                {
                    // Here the marked slot is 5 minus the date index. For example, at index 3,
                    // slot 2 shows the image and all other slots show their numbers.
                    if(i == (5 - CalendarLogic.GetCurrentDateIndex()))
                    {
                        instance.ShowDoomsday(i);
                    }
                    else
                    {
                        instance.HideDoomsday(i);
                    }
                }
            }
        }

        // The overlay is set first, so the coroutine below waits for it to close before the
        // calendar animates in.
        if (CalendarLogic.timeOfDay == TimeOfDay.Day)
        {
            UIManager.Instance.OverlayPanel = instance.dayChangePanel;
            instance.dayChangePanel.ShowWindow();
        }

        instance.StartCoroutine(instance.WaitUntilOverlayCleared());
    }

    private IEnumerator WaitUntilOverlayCleared()
    {
        // Polls once per frame. If the panel is already inactive, the calendar shows at once.
        while(dayChangePanel.gameObject.activeSelf)
        {
            yield return null;
        }

        instance.calendarAnimator.enabled = true;
        instance.calendarAnimator.SetTrigger("Show");
    }

    private void ChangeTimeOfDay()
    {
        // The day-change sound plays only while the world map is active in the hierarchy.
        if (WorldMapManager.instance.gameObject.activeInHierarchy)
            abm.Play("DayChange");



        switch (CalendarLogic.timeOfDay)
        {
            case TimeOfDay.Day:
                timeOfDayRingAnimator.SetTrigger("SetDay");
                // Each case fires its own trigger and clears the opposite bool, so the ring does
                // not stay in the previous state.
                timeOfDayRingAnimator.SetBool("SetNight", false);
                break;
            case TimeOfDay.Night:
                timeOfDayRingAnimator.SetTrigger("SetNight");
                timeOfDayRingAnimator.SetBool("SetDay", false);
                break;
        }
    }

    public void UpdateCurrentDate()
    {
        // Index past the end of the day list leaves the current-day box unchanged.
        if (CalendarLogic.instance.currentDateIndex >= CalendarLogic.instance.days.Count)
            return;

        if (CalendarLogic.GetCurrentDateIndex() == 5)
        {
            instance.currentDayText.enabled = false;
            // At date index 5, the number is replaced by the marker image in the same parent.
            instance.currentDayText.transform.parent.Find("SunCult_Image").GetComponent<Image>().enabled = true;
        }
        else
        {
            currentDayText.text = CalendarLogic.instance.days[CalendarLogic.instance.currentDateIndex].day.ToString();
        }
        
    }
    public void UpdateFutureDates()
    {
        if (CalendarLogic.instance.currentDateIndex >= CalendarLogic.instance.days.Count)
            return;

        for (int i = 0; i < futureDaysText.Count; i++)
        {
            // Slot i shows the day after the current one plus i. For example, at index 2, slot 0
            // shows days[3].
            int targetIndex = CalendarLogic.instance.currentDateIndex + 1 + i;

            if(CalendarLogic.GetCurrentDateIndex() >= 2)
            {
                int curDoomsday = 5 - CalendarLogic.GetCurrentDateIndex();

                // In this method the marked slot is one less than the days remaining. For example,
                // at index 3 the marker goes on slot 1.
                if (i != (curDoomsday - 1))
                {
                    Debug.Log("Hiding slot " + i);
                    instance.HideDoomsday(i);
                }
                else
                {
                    Debug.Log("Showing slot " + i);
                    instance.ShowDoomsday(i);
                }
            }

            if (CalendarLogic.instance.days.Count > targetIndex)
            {
                futureDaysText[i].text = CalendarLogic.instance.days[targetIndex].day.ToString();
            }
            else
            {
                // Future days past the end of the list have their box, two parents up from the
                // text, hidden. They are never re-shown here.
                futureDaysText[i].transform.parent.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    private void UpdateDayOfWeek()
    {
        // Advances the day boxes only when the date index has moved past the last animated one,
        // then records it. This keeps the animation from repeating for the same date.
        if(CalendarLogic.instance.currentDateIndex > lastDayIndex)
        {
            dayBoxesAnimator.SetTrigger("DaysAdvance");
            lastDayIndex = CalendarLogic.instance.currentDateIndex;
        }
    }

    private void HideDoomsday(int index)
    {
        futureDaysText[index].enabled = true;
        futureDaysText[index].transform.parent.Find("SunCult_Image").GetComponent<Image>().enabled = false;
    }

    private void ShowDoomsday(int index)
    {
        Debug.Log("Doomsday is " + index);
        
        futureDaysText[index].enabled = false;
        futureDaysText[index].transform.parent.Find("SunCult_Image").GetComponent<Image>().enabled = true;
    }

    public void UpdateCalendar()
    {
        // The coroutine is started by name, so it can also be stopped by that name.
        instance.StartCoroutine("UpdateCal");
    }

    public IEnumerator UpdateCal()
    {
        ChangeTimeOfDay();
        // The half-second gap lets the time-of-day ring start before the day boxes advance.
        yield return new WaitForSeconds(0.5f);
        UpdateDayOfWeek();
    }
}
