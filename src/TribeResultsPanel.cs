/*
 * Shows the start of the turn results: one walking hero image per present player slot and a
 * message that names the player when only one plays.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TribeResultsPanel : MonoBehaviour
{
	public Text text;

	public RectTransform heroImagesParent;
	public List<Image> heroImages = new List<Image>();

	public GameObject resultStartWindow;

	public void ShowWindow()
	{
		// Show the correct number of images based on the player count

		int playerCount = PlayerManager.PlayerCount;
		// Moves the image row 50 units left per extra player; for example, 3 players give x =
		// -100.
		float x = (playerCount - 1) * -50;

		heroImagesParent.anchoredPosition = new Vector2(x, heroImagesParent.anchoredPosition.y);

		for (int i = 0; i < heroImages.Count; i++)
		{
			// Image i belongs to player slot i; empty slots hide their image.
			PlayerData data = PlayerManager.GetPlayerInSlot(i);

			if (data != null)
			{
				heroImages[i].gameObject.SetActive(true);

				Animator anim = heroImages[i].GetComponent<Animator>();
				anim.runtimeAnimatorController = data.uiAnimator;
				heroImages[i].SetNativeSize();
				anim.SetTrigger("TribeManagementWalk");
			}
			else
			{
				heroImages[i].gameObject.SetActive(false);
			}
		}
		heroImagesParent.gameObject.SetActive(true);

		resultStartWindow.SetActive(true);

		if (playerCount == 1)
		{
			// With one player, the message names the first entry in PlayerManager.Players.
			text.text = PlayerManager.Players[0].playerName + " started working...";
		}
		else
		{
			text.text = "Let's get to work!";
		}
	}
}
