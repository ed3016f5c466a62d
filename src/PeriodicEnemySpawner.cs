// A breakable nest that sends out a group of tagged enemies every interval while players are near, until it is smashed.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PeriodicEnemySpawner : MonoBehaviour
{
	public string enemyTags = "";
	public float spawnInterval = 10f;
	public float activationRange = 15f;
	public float spawnRadius = 2f;
	public int minSpawns = 1;
	public int maxSpawns = 2;
	public int maxAlive = 4;

	EnemyGroupData egd = new EnemyGroupData();
	bool smashed;
	bool spawning;

	/// <summary>
	/// Unity runs this Start as a coroutine. Every spawnInterval seconds it drops destroyed enemies
	/// from egd and spawns a group only when offline (no GameSync) or on the server, fewer than
	/// maxAlive remain and a player is within activationRange; the next wait begins only after the
	/// spawn finishes.
	/// </summary>
	IEnumerator Start()
	{
		while (!smashed)
		{
			yield return new WaitForSeconds(spawnInterval);
			if (smashed)
				yield break;
			egd.enemies.RemoveAll(e => e == null);
			if ((GameSync.instance == null || GameSync.IsServer()) && egd.enemies.Count < maxAlive && PlayerNear())
			{
				spawning = true;
				yield return StartCoroutine(EnemyGroupSpawner.SpawnGroupOfEnemies(egd, new EnemySpawnInfo(enemyTags, spawnRadius, minSpawns, maxSpawns), transform.position, -1f));
				spawning = false;
			}
		}
	}

	bool PlayerNear()
	{
		foreach (PlayerData pd in PlayerManager.Players)
		{
			if (pd.controls != null && Vector2.Distance(pd.controls.transform.position, transform.position) <= activationRange)
				return true;
		}
		return false;
	}

	public void Smash()
	{
		smashed = true;
		StopAllCoroutines();
		// StopAllCoroutines cuts SpawnGroupOfEnemies short, so the shared
		// EnemyGroupSpawner.isSpawning flag is reset when this spawner was in the middle of a
		// spawn.
		if (spawning)
			EnemyGroupSpawner.isSpawning = false;
	}
}
