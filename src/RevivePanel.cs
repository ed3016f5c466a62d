// The revive prompt over a fallen hero's totem: living players standing at it hold Confirm to fill the bar, and when it
// is full the fallen hero is revived by the last one holding.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RevivePanel : MonoBehaviour
{
	public List<int> inputPlayerNumbers = new List<int>();
	public Image fillImage;

	float reviveTime = 1f;
	float progress;
	GameObject deadPlayer;
	int lastFrameHeld = -1;

	public void SetupRevive(float time, GameObject deadPlayerObject, int playerNumber, GameObject healer)
	{
		if (deadPlayer != deadPlayerObject)
			progress = 0f;
		reviveTime = Mathf.Max(0.01f, time);
		deadPlayer = deadPlayerObject;
		if (!inputPlayerNumbers.Contains(playerNumber))
			inputPlayerNumbers.Add(playerNumber);
		gameObject.SetActive(true);
		UpdateFill();
	}

	public void RemoveInputPlayer(int playerNumber)
	{
		inputPlayerNumbers.Remove(playerNumber);
		if (inputPlayerNumbers.Count == 0)
		{
			progress = 0f;
			UpdateFill();
		}
	}

	public void UpdateInput(int playerNumber, Rewired.Player player)
	{
		if (deadPlayer == null || !inputPlayerNumbers.Contains(playerNumber))
			return;
		if (!GameManager.playerInput[playerNumber - 1].ConfirmHeld)
			return;
		// Several helpers holding at once fill the bar no faster than one.
		if (lastFrameHeld == Time.frameCount)
			return;
		lastFrameHeld = Time.frameCount;
		progress += Time.deltaTime / reviveTime;
		UpdateFill();
		if (progress >= 1f)
		{
			progress = 0f;
			PlayerControls pc = deadPlayer.GetComponent<PlayerControls>();
			if (pc != null)
				pc.RevivedByPlayer(playerNumber);
		}
	}

	void UpdateFill()
	{
		if (fillImage != null)
			fillImage.fillAmount = progress;
	}
}
