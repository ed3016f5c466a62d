using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyGroupSpawner : MonoBehaviour
{
    public static List<GameObject>  returnedSpawns = new List<GameObject>();
    public static bool              isSpawning = false;

    public EnemyGroupData egd = new EnemyGroupData();
    public List<EnemySpawnInfo> enemyList = new List<EnemySpawnInfo>();

    public float Difficulty { get; set; }

    bool groupSpawnInProgress = false;

    void OnDisable()
    {
        //Coroutines on this object stop here, so release the shared spawning flag if one of ours held it.
        if (groupSpawnInProgress)
        {
            isSpawning = false;
            groupSpawnInProgress = false;
        }
    }

    void Awake()
    {
        Difficulty = -1;
        EnemySpawnManager.AddSpawner(this);
    }

    public void SpawnEnemies()
    {
        StartCoroutine(WaitAndSpawnEnemies());
    }

    IEnumerator WaitAndSpawnEnemies()
    {
        while (!ResourceLoader.Instance.FinishedLoading)
        {
            yield return null;
        }

        string realName = gameObject.name;

        for (int i = 0; i < enemyList.Count; i++)
        {
            enemyList[i].spawnerName = realName;
            Debug.Log("Spawning: " + this.name, this);
            groupSpawnInProgress = true;
            yield return StartCoroutine(SpawnGroupOfEnemies(egd, enemyList[i], transform.position, Difficulty));
            groupSpawnInProgress = false;
        }
    }

    static int SelectEnemyCount(float difficulty, int min, int max)
    {
        float adjustedMin = min;
        float adjustedMax = max;
        if (min != max)
        {
            adjustedMin *= Mathf.Sqrt(PlayerManager.PlayerCount);
            adjustedMax *= Mathf.Sqrt(PlayerManager.PlayerCount);
        }
        float range = adjustedMax - adjustedMin + 1.0f;

        return Mathf.Clamp(Mathf.FloorToInt(adjustedMin + difficulty * range + (Random.value - .5f)), Mathf.FloorToInt(adjustedMin), Mathf.CeilToInt(adjustedMax));
    }

    public static IEnumerator SpawnGroupOfEnemies(
        EnemyGroupData egd,
        EnemySpawnInfo enemySpawnInfo,
        Vector3 _position,
        float difficulty = -1)
    {
        float elapsedTime = 0.0f;
        while(isSpawning && elapsedTime < 15.0f)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        isSpawning = true;
        returnedSpawns.Clear();

        //The layers to avoid when spawning enemies.
        int obstacleLayerMask;
        int numberToSpawn;
        string tagSearch;
        GameObject enemyPrefab;

        try
        {
            //Select a random difficulty for these enemies.
            if (difficulty == -1)
            {
                difficulty = Random.value;
            }

            //Select the layers to use to check if enemies will spawn on walls etc.
            obstacleLayerMask = LayerMask.GetMask("Obstacle", "Stairs", "InvisibleObstacle");

            //Select how many of this type of enemy to spawn.

            numberToSpawn = SelectEnemyCount(difficulty, enemySpawnInfo.minToSpawn, enemySpawnInfo.maxToSpawn);

            //Fetch all the prefabs that have the correct tags.
            returnedSpawns.Clear();
            tagSearch = " enemy " + enemySpawnInfo.tagSearch;
            List<GameObject> enemyObjects = TagsInfo.GetObjectsWithTagStartingWith(tagSearch, true);

            //Select one of them to spawn. (We only want to spawn one type of enemy from each 'spawn point')
            enemyPrefab = TagsInfo.GetRandomGameobjectFromList(enemyObjects);
        } catch (System.Exception e)
        {
            Debug.LogError("Preventing softlock! exception: " + e);
            isSpawning = false;
            yield break;
        }

        if (enemyPrefab == null ||
            enemySpawnInfo == null)
        {
            Debug.LogError("Couldn't find any objects with tags: " + tagSearch);
        }
        else
        {
            List<Vector4> enemyPosInfo = new List<Vector4>(); //We store the position and radius of each enemy that we spawn so that we can prevent enemies from being spawned on top of eachother.
            float spawnAreaRadius = enemySpawnInfo.radiusOfSpawn;
            float enemyRadius = (enemyPrefab.GetComponent<CircleCollider2D>() == null) ? 0 : enemyPrefab.GetComponent<CircleCollider2D>().radius;
            enemyRadius *= 1.1f;

            WaitForSeconds spawnDelay = new WaitForSeconds(0.05f);
            //For the number of enemies to spawn...
            for (int j = 0; j < numberToSpawn; ++j)
            {
                try { 

                    //Select a random position around the egp postion to spawn at.
                    Vector2 spawnPosition = Vector2.zero;
                    bool foundSpot = false;

                    for (int i = 0; !foundSpot && i < 2000; i++) //Prevent softlocks
                    {
                        //Select a random position.
                        spawnPosition = (Vector2)_position + (Random.insideUnitCircle * spawnAreaRadius);
                        foundSpot = true;

                        //Predict whether there will be any overlap.
                        foreach (Vector4 enemyPos in enemyPosInfo)
                        {
                            if (Vector2.Distance((Vector2)enemyPos, spawnPosition) < enemyPos.w + enemyRadius)
                            {
                                foundSpot = false;
                                break;
                            }
                        }

                        //Check whether there is a collider at the random spawn position.
                        if (!enemySpawnInfo.ignoreColliders)
                        {
                            Collider2D hit = Physics2D.OverlapCircle(spawnPosition, enemyRadius, obstacleLayerMask);
                            if (hit != null)
                            {
                                foundSpot = false;
                            }
                        }
                    }

                    if (foundSpot)
                    {
                        //Remember the position and radius of this enemy
                        enemyPosInfo.Add(new Vector4(spawnPosition.x, spawnPosition.y, 0, enemyRadius));

                        //Create the enemy
                        GameObject go = (GameObject)Instantiate(enemyPrefab, spawnPosition, Quaternion.identity);
                        go.transform.parent = SceneParent.InstanceTransform;

                        //Lock onto the enemy group
                        BasicEnemyAI beAI = go.GetComponent<BasicEnemyAI>();
                        if (beAI != null)
                        {
                            beAI.egd = egd;
                        }
                        if (egd != null)
                        {
                            egd.enemies.Add(beAI);
                        }

                        //Setup shit
                        returnedSpawns.Add(go);
                        returnedSpawns[returnedSpawns.Count - 1].transform.position = spawnPosition;
                    }
                    else
                    {
                        Debug.LogError("Couldn't find a spot to spawn an enemy");
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Preventing softlock! exception: " + e);
                }

                yield return spawnDelay;
            }
        }
        if (returnedSpawns.Count < numberToSpawn)
        {
            Debug.LogError(enemySpawnInfo.spawnerName + " only managed to spawn " + returnedSpawns.Count + " enemies");
        }

        isSpawning = false;
    }
}
