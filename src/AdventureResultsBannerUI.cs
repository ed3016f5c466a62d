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
		{
			// The party's world-map hex is the location just played; without a world map, the scene's name.
			WorldMapHexInfo hex = WorldMapManager.instance != null ? WorldMapManager.instance.GetCurrentLocation() : null;
			locationText.text = hex != null && !string.IsNullOrEmpty(hex.locationName) ? hex.locationName : GameManager.lastLoadedLevel;
		}
		if (dayText != null)
			dayText.text = CalendarLogic.GetDate().ToString();
		if (animator == null)
			animator = GetComponent<Animator>();
		if (animator != null)
			animator.SetTrigger("Show");
	}
}
