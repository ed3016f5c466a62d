/*
 * Draws the tribe's food, wealth, health and faith as horizontally scaled, colour-blended bars,
 * and respect as up to ten shown images.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TribeResourcePanel : MonoBehaviour
{
	public Color barStart;
	public Color barEnd;
	public Image foodBar;
	public Image prosperityBar;
	public Image healthBar;
	public Image faithBar;
	public List<Image> respectImages = new List<Image>();
	public GameObject buttonPrefab;

	public void UpdateWindow(TribeData td)
	{
		UpdateBar(foodBar, td.food);
		UpdateBar(prosperityBar, td.wealth);
		UpdateBar(healthBar, td.health);
		UpdateBar(faithBar, td.faith);

		// Image i shows when i is at most respect, so respect 0 shows one image and 9 or more
		// shows all ten; the list needs ten entries.
		for (int i = 0; i < 10; i++)
		{
			respectImages[i].gameObject.SetActive(i <= td.respect);
		}
	}

	private void UpdateBar(Image image, int value)
	{
		// Full width is 20. For example, food 10 gives scale 0.5 and a colour halfway between
		// barStart and barEnd; values above 20 stay at 1.
		float scale = Mathf.Min(new float[]{value / 20f, 1f });

		image.transform.localScale = new Vector3(scale, 1, 1);
		image.color = Color.Lerp(barStart, barEnd, scale);
	}


	private void OnGUI()
	{
		GUILayout.Label("Tribe resource panel on");
	}
}
