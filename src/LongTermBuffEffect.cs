/*
 * Keeps a buff alive over in-game half-days instead of seconds. The length comes from the data's
 * duration and the start from the calendar, and CheckTimer holds it active while half-days remain
 * or forever when it is permanent.
 */
using UnityEngine;

[System.Serializable]
public class LongTermBuffEffect : BuffEffect {
	public int totalHalfDays;

	public int startHalfDays;

	public bool isCookingBuff;

	public bool isPermanentBuff;

	public LongTermBuffEffect(BuffData data, bool isCookingBuff = false) : this(data, CalendarLogic.GetCurrentHalfDays(), isCookingBuff) {
	}

	public LongTermBuffEffect(BuffData data, int startHalfDays, bool isCookingBuff = false, bool isPermanentBuff = false) {
		if(data == null) return;
		Init(data);
		totalHalfDays = (int)data.duration;
		this.startHalfDays = startHalfDays;
		this.isCookingBuff = isCookingBuff;
		this.isPermanentBuff = isPermanentBuff;
	}

	/// <summary>
	/// With a total of 6 starting at 100, the value at 103 is 3; at 106 it reaches 0 and CheckTimer
	/// returns false.
	/// </summary>
	public int RemainingHalfDays {
		get {
			return totalHalfDays-(CalendarLogic.GetCurrentHalfDays()-startHalfDays);
		}
	}
	
	public override bool CheckTimer(BaseMovementManager bmm) {
		return (this.isPermanentBuff || this.RemainingHalfDays > 0);
	}
}
