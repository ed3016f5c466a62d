// Spawns its enemy prefab when it starts, and again every respawnTime seconds (if above 0) while fewer than maxAlive remain.
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
	public GameObject enemyPrefab;
	public int maxAlive = 1;
	public float respawnTime;
	public List<GameObject> spawnList = new List<GameObject>();

	float timer;

	void Start()
	{
		SpawnUpToMax();
	}

	void Update()
	{
		if (respawnTime <= 0f)
			return;
		timer += Time.deltaTime;
		if (timer >= respawnTime)
		{
			timer = 0f;
			SpawnUpToMax();
		}
	}

	void SpawnUpToMax()
	{
		if (enemyPrefab == null || (GameSync.instance != null && !GameSync.IsServer()))
			return;
		spawnList.RemoveAll(e => e == null);
		while (spawnList.Count < maxAlive)
		{
			GameObject enemy = Instantiate(enemyPrefab, transform.position, Quaternion.identity);
			enemy.transform.parent = SceneParent.InstanceTransform;
			spawnList.Add(enemy);
		}
	}
}
