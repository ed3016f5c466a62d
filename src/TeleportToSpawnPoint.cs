// A door or portal: a player who walks into it moves the whole party to its spawn point (through the server when online).
using UnityEngine;

public class TeleportToSpawnPoint : MonoBehaviour
{
	public Transform spawnPoint;
	// The spawn point lies in an interior (the minimap is closed there).
	public bool isInterior;

	static float lastTeleportTime = -10f;
	const float Cooldown = 1f;

	public void SetSpawnPoint(Transform point)
	{
		spawnPoint = point;
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (spawnPoint == null || other.GetComponent<PlayerControls>() == null)
			return;
		if (Time.time - lastTeleportTime < Cooldown)
			return;
		lastTeleportTime = Time.time;
		if (GameSync.instance != null)
		{
			if (GameSync.IsServer())
				GameSync.instance.CallRpcTeleportParty(spawnPoint.position, isInterior);
		}
		else
		{
			TeleportPartyLogic(spawnPoint.position, isInterior);
		}
	}

	public static void TeleportPartyLogic(Vector3 position, bool isInterior)
	{
		lastTeleportTime = Time.time;
		int i = 0;
		foreach (PlayerData pd in PlayerManager.Players)
		{
			if (pd.controls == null)
				continue;
			Vector2 target = (Vector2)position + new Vector2((i % 2 == 0 ? -0.5f : 0.5f) * (i / 2 + 1), 0f);
			pd.controls.transform.position = new Vector3(target.x, target.y, pd.controls.transform.position.z);
			pd.controls.TeleportTo(target);
			i++;
		}
		if (MiniMapLogic.instance != null)
		{
			MiniMapLogic.instance.menuDisabled = isInterior;
			if (isInterior)
				MiniMapLogic.HideMiniMap();
		}
	}
}
