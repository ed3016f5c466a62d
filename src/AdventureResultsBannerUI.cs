// The "adventure cleared" banner on the results screen: names the location just cleared and the day it was cleared on.
using UnityEngine;
using UnityEngine.UI;

public class AdventureResultsBannerUI : MonoBehaviour
{
	public Text locationText;
	public Text dayText;
	public Animator animator;

	public void UpdateInfo()
	{
		if (locationText != null)
			locationText.text = GameManager.lastLoadedLevel;
		if (dayText != null)
			dayText.text = CalendarLogic.GetDate().ToString();
		if (animator == null)
			animator = GetComponent<Animator>();
		if (animator != null)
			animator.SetTrigger("Show");
	}
}
