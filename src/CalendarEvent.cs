/*
 * Asset holding an icon, event type and title for a calendar entry.
 */
using UnityEngine;

public class CalendarEvent : ScriptableObject {
	// Settings
	public Sprite icon;
	public CalendarEventType calendarEventType;
	public string title;
}
