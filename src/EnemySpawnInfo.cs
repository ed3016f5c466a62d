using System;

[Serializable]
public class EnemySpawnInfo
{
    [UnityEngine.SerializeField]
    public string tagSearch;        // Which objects can we spawn
    [UnityEngine.SerializeField]
    public float radiusOfSpawn;     // How close too the spawner can the enemies be? (how large is the spawn area?)
    [UnityEngine.SerializeField]
    public int minToSpawn;          // The minimum of this type of enemy to spawn in an encounter
    [UnityEngine.SerializeField]
    public int maxToSpawn;          // The maxmimum of this type of enemy to spawn in an encounter (decided by difficulty - dumb I know)
    [UnityEngine.SerializeField]
    public bool ignoreColliders;    // Whether to enemy should spawn on something. Mainly used for debris

    public string spawnerName;      // Used for displaying info about the enemies who got locked out from spawning

    public EnemySpawnInfo()
    {
        tagSearch = "enemy";
        radiusOfSpawn = 3.0f;
        minToSpawn = 0;
        maxToSpawn = 0;
    }
    public EnemySpawnInfo(string _tagSearch, float _radius, int _minToSpawn, int _maxToSpawn, bool _ignoreColliders = false)
    {
        tagSearch = _tagSearch;
        radiusOfSpawn = _radius;
        minToSpawn = _minToSpawn;
        maxToSpawn = _maxToSpawn;
        ignoreColliders = _ignoreColliders;
    }
    public EnemySpawnInfo(EnemySpawnInfo _enemySpawnInfo)
    {
        tagSearch = _enemySpawnInfo.tagSearch;
        radiusOfSpawn = _enemySpawnInfo.radiusOfSpawn;
        minToSpawn = _enemySpawnInfo.minToSpawn;
        maxToSpawn = _enemySpawnInfo.maxToSpawn;
        ignoreColliders = _enemySpawnInfo.ignoreColliders;
    }
}
