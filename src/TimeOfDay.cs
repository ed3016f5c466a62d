// Half of a calendar day.
public enum TimeOfDay { Day, Night }
