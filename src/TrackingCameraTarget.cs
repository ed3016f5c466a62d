// The point the camera tracks: while trackPlayers is on it sits at the middle of the living players (all players once everyone is down).
using System.Collections.Generic;
using UnityEngine;

public class TrackingCameraTarget : MonoBehaviour
{
	public bool trackPlayers = true;

	void LateUpdate()
	{
		if (!trackPlayers || PlayerManager.Instance == null)
			return;
		List<PlayerData> players = PlayerManager.LivePlayers;
		if (players == null || players.Count == 0)
			players = PlayerManager.Players;
		Vector2 sum = Vector2.zero;
		int count = 0;
		foreach (PlayerData pData in players)
		{
			if (pData != null && pData.controls != null)
			{
				sum += (Vector2)pData.controls.transform.position;
				count++;
			}
		}
		if (count > 0)
		{
			Vector2 centre = sum / count;
			transform.position = new Vector3(centre.x, centre.y, transform.position.z);
		}
	}
}
