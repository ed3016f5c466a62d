/*
 * Periodically spawns groups of wisp enemies around the first listed location, from StartSpawning
 * until StopSpawning, and keeps the live count under maxSpawns. The spawn counts and radius are
 * scaled by player count at start. Spawned enemies are tracked, so destroyed ones free up room for
 * new spawns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpawnEnemiesWithTimer : MonoBehaviour
{
    public List<Transform> locationTransformList = new List<Transform>();
    public float minTime = 4f;
    public float maxTime = 7f;
    public float timer = 10f;

    public int maxSpawns = 20;
    List<GameObject> spawnObjectList = new List<GameObject>();

    public int minToSpawn;
    public int maxToSpawn;
    public float radius = 1.4f;
    bool spawningEnemies;

    // Use this for initialization
    void Start()
    {
        // With 2 players, a minToSpawn of 3 becomes 6 and a radius of 1.4 becomes 1.6.
        minToSpawn *= PlayerManager.PlayerCount;
        maxToSpawn *= PlayerManager.PlayerCount;
        radius += PlayerManager.PlayerCount * 0.1f;
    }

    // Update is called once per frame
    void Update()
    {
        if (spawningEnemies)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                if (locationTransformList == null || locationTransformList.Count < 1)
                    return;

                // Destroyed enemies compare equal to null and are pruned, with one removal for
                // each null found.
                for (int i = spawnObjectList.Count - 1; i >= 0; i--)
                {
                    if (spawnObjectList[i] == null)
                        spawnObjectList.Remove(spawnObjectList[i]);
                }


                // At the cap the timer is not reset, so this check repeats every frame until an
                // enemy dies.
                if (spawnObjectList.Count < maxSpawns)
                {
                    StartCoroutine(SpawnWisps());
                    ResetTimer();
                }
            }
        }
    }

    IEnumerator SpawnWisps()
    {
        Vector3 pos = locationTransformList[0].position;
        yield return StartCoroutine(EnemyGroupSpawner.SpawnGroupOfEnemies(null, new EnemySpawnInfo("enemy wisp jungle", radius, minToSpawn, maxToSpawn, false), pos, -1f));
        // The shared static result is read only after the group coroutine has completed.
        List<GameObject> returnedSpawns = EnemyGroupSpawner.returnedSpawns;
        if (returnedSpawns.Count > 0)
        {
            spawnObjectList.AddRange(returnedSpawns);
        }
    }


    void ResetTimer()
    {
        timer = UnityEngine.Random.Range(minTime, maxTime);
    }

    public void StartSpawning()
    {
        ResetTimer();
        spawningEnemies = true;
    }

    public void StopSpawning()
    {
        spawningEnemies = false;
    }
}
