/*
 * Tracks game time as a day index plus a day or night phase, kept in a static instance and a
 * static field. IncreaseTimeOfDay flips the phase and advances the index on night to day. It then
 * refreshes long-term buffs and runs CheckForTimedEvents, which starts dialogue for set index and
 * phase pairs. Awake must run before the static calls, since they all read instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class CalendarLogic : MonoBehaviour {
	public static CalendarLogic instance;
	/// <summary>
	/// Starts at Night, so the first IncreaseTimeOfDay moves to Day and index 1.
	/// </summary>
	public static TimeOfDay timeOfDay = TimeOfDay.Night;
	public int currentDateIndex = 0;
	public List<CalendarDay> days = new List<CalendarDay>();
	private int startDays = 7;

	//events
	public NewDialogueGraphInfo day2Message_NoCultist;
	public NewDialogueGraphInfo day2Message_SunCultist;

	public NewDialogueGraphInfo[] forestsBurnedMessage;

	public NewDialogueGraphInfo[] finalNightMessage_solo;
	public NewDialogueGraphInfo[] finalNightMessage_multi;

	public NewDialogueGraphInfo[] finalMorningMessage_solo;
	public NewDialogueGraphInfo[] finalMorningMessage_multi;

	// Functions
	void Awake () {
		// Only the first instance becomes the shared one, yet every instance still builds its own
		// day list.
		if( instance == null ) {
			instance = this;
		}
		SetupStartingCalendar();
	}

	public static void Reset() {
		timeOfDay = TimeOfDay.Night;
		instance.currentDateIndex = 0;
	}

	public static int GetDate() {
		// Index 0 gives the placeholder 28 and index 1 gives 1; index 7 or more throws.
		return instance.days[instance.currentDateIndex].day;
	}

	public static int GetCurrentDateIndex() {
		// Clamps the stored index to 5, so this getter also writes it back.
		if(instance.currentDateIndex > 5) {
			instance.currentDateIndex = 5;
		}

		return instance.currentDateIndex;
	}

	public static int GetCurrentHalfDays() {
		// Two half days per index plus one at night: index 2 gives 4 by day and 5 at night.
		int result = instance.currentDateIndex * 2;

		if(timeOfDay == TimeOfDay.Night) {
			result++;
		}

		return result;
	}

	public static void IncreaseTimeOfDay() {
		// update the calendar
		switch(timeOfDay) {
		case TimeOfDay.Day:
			timeOfDay = TimeOfDay.Night;
			break;
		case TimeOfDay.Night:
			timeOfDay = TimeOfDay.Day;
			instance.currentDateIndex++;
			break;
		}
		
		Debug.Log("Day " + instance.currentDateIndex + ": " + timeOfDay.ToString() );

		PlayerManager.Instance.UpdateLongTermBuffs();

		// check for events
		instance.CheckForTimedEvents();
	}

	public void CheckForTimedEvents() {
		// if this is a networked game, check which player is the game host
		if(GameSync.instance && !GameSync.IsServer()) {
			// Clients return here; events run only when there is no GameSync or this is the
			// server.
			return;
		}

		// check calendar for events
		if(instance.currentDateIndex == 2 && timeOfDay == TimeOfDay.Day) {
			if(PlayerManager.Players.Find(p => p.playerClass == PlayerClass.SunCultist) != null) {
				NewDialogueManager.InitializeDialogue(day2Message_SunCultist, PlayerManager.currentLeader, true);
			}
			else {
				Debug.Log("triggering day 2 msg");
				NewDialogueManager.InitializeDialogue(day2Message_NoCultist, PlayerManager.currentLeader, true);
			}
		} else if(instance.currentDateIndex == 4 && timeOfDay == TimeOfDay.Day) {
			// Random.Range with int bounds excludes the upper bound, so any element of the array
			// can be picked.
			NewDialogueManager.InitializeDialogue(forestsBurnedMessage[Random.Range(0, forestsBurnedMessage.Length)], PlayerManager.currentLeader, false);
		} else if(instance.currentDateIndex == 4 && timeOfDay == TimeOfDay.Night) {
			if(PlayerManager.PlayerCount > 1) {
				NewDialogueManager.InitializeDialogue(finalNightMessage_multi[Random.Range(0, finalNightMessage_multi.Length)], PlayerManager.currentLeader, false);
			}
			else {
				NewDialogueManager.InitializeDialogue(finalNightMessage_solo[Random.Range(0, finalNightMessage_solo.Length)], PlayerManager.currentLeader, false);
			}
		} else if(instance.currentDateIndex == 5 && timeOfDay == TimeOfDay.Day) {
			if(PlayerManager.PlayerCount > 1) {
				NewDialogueManager.InitializeDialogue(finalMorningMessage_multi[Random.Range(0, finalMorningMessage_multi.Length)], PlayerManager.currentLeader, true);
			}
			else {
				NewDialogueManager.InitializeDialogue(finalMorningMessage_solo[Random.Range(0, finalMorningMessage_solo.Length)], PlayerManager.currentLeader, true);
			}
		}
	}

	public static void CheckForFinalDay() {
		// The >= makes any index of 5 or more in the day phase trigger final day setup.
		if(instance.currentDateIndex >= 5 && timeOfDay == TimeOfDay.Day) {
			GameManager.SetUpFinalDayEvents();
		}
	}

	void SetupStartingCalendar() {
		// create dummy day
		days.Add ( new CalendarDay(28) );

		// With startDays 7 this adds days 1 to 6 after the placeholder, seven entries in all.
		for( int i=0; i<startDays-1; i++) { // -1 because there is a dummy day
			days.Add ( new CalendarDay(i + 1) );
		}
	}
}

public class CalendarDay {
	// variables
	public int day;
	public List<CalendarEvent> calendarEvents = new List<CalendarEvent>();

	// Functions
	public CalendarDay() {
		this.day = 0;
	}

	public CalendarDay(int _day) {
		this.day = _day;
	}

	public void AddCalendarEvent(CalendarEvent _newEvent) {
		calendarEvents.Add( _newEvent );
	}
}
