/*
 * Runs one endless-arena wave. Start picks a random layout, prefab set and spawn set, and Init
 * teleports players in, grows the floor, then spawns obstacles and enemies into matching layout
 * spots. Init, SpawnEntry and EndEncounterCoroutine are coroutines that pace each spawn with short
 * waits. Once spawning is done, Update watches the enemy list. When no spawned enemy remains, the
 * encounter removes obstacles, hides the floor, drops health pickups in a ring and waits for
 * players to gather at the centre, then destroys itself and rescans pathfinding.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class EndlessEncounter : MonoBehaviour
{
    // Layouts determine the placement of entries (some spawn trees etc)
    [SerializeField]
    private List<EndlessLayout> layouts = new List<EndlessLayout>();

    // PrefabSets contain the prefabs that will be spawned
    [SerializeField]
    private List<EndlessPrefabSet> prefabSets = new List<EndlessPrefabSet>();

    // SpawnSets contain the entries that will be chosen for this roll, and
    // lets the designer control the mixture that the player will be presented with
    [SerializeField]
    private List<EndlessSpawnSet> spawnSets = new List<EndlessSpawnSet>();

    [SerializeField]
    private GameObject spawnFXPrefab; // just some star particle fall for objects appearing

    [SerializeField]
    private GameObject endTriggerFXPrefab; // this is the circle animation for the trigger indicator

    /// <summary>
    /// This is set only at the end of Init, so an enemy list that is empty mid-spawn cannot end the
    /// wave early.
    /// </summary>
    bool doneSpawning = false;
    /// <summary>
    /// SpawnEntry fills both lists. Destroyed enemies turn into null entries, which Update prunes.
    /// </summary>
    List<GameObject> spawnedEnemies, spawnedObstacles;
    ArenaFloor spawnedFloor;
    GameObject arenaTriggerGlow;
    /// <summary>
    /// Keeps EndEncounter from being started more than once.
    /// </summary>
    bool ended = false;

    void Start()
    {
        // The new wave is registered before spawning begins, and the enemy difficulty in
        // SpawnEntry reads GraveyardManager later.
        GraveyardManager.Instance.NewArenaWaveStarted();

        // Each list must be non-empty, because ChooseRandomlyFrom returns null for an empty one.
        StartCoroutine(Init(
            ChooseRandomlyFrom(layouts),
            ChooseRandomlyFrom(prefabSets),
            ChooseRandomlyFrom(spawnSets)
        ));
    }

    IEnumerator Init(EndlessLayout layout, EndlessPrefabSet prefabSet, EndlessSpawnSet spawnSet)
    {
        spawnedEnemies = new List<GameObject>();
        spawnedObstacles = new List<GameObject>();

        // Teleport players outside at some offset.
        PlayerManager.SetGlobalInputAccess(InputAccess.BlockAll);
        foreach (PlayerData pdata in PlayerManager.Players)
        {
            Vector3 nextPos = transform.position + (Vector3)pdata.spawnPos;
            // FX plays at the old position and then at the destination, 0.1 s apart, before the
            // move. With two players this loop takes 0.4 s.
            Instantiate(spawnFXPrefab, pdata.controls.transform.position, Quaternion.identity);
            yield return new WaitForSeconds(0.1f);
            Instantiate(spawnFXPrefab, nextPos, Quaternion.identity);
            yield return new WaitForSeconds(0.1f);
            pdata.controls.TeleportTo((Vector2)nextPos);
        }
        yield return new WaitForSeconds(0.5f);

        // The floor is optional, and the 1 s wait gives it time to fade in.
        if (prefabSet.floorPrefab != null)
        {
            // The floor will expand like a growing shadow here.
            GameObject floorObject = (GameObject)Instantiate(prefabSet.floorPrefab, transform.position, Quaternion.identity);
            // The floor is parented to the encounter, and ArenaFloor.HideFloor detaches it again
            // so it can outlive the encounter.
            floorObject.transform.parent = transform;
            spawnedFloor = floorObject.GetComponent<ArenaFloor>();
            yield return new WaitForSeconds(1.0f);
        }
        PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);

        yield return new WaitForSeconds(0.5f);

        // Make a copy of the layout entries, so that we can shuffle through them and pick one randomly for each wave entry.
        List<EndlessLayoutEntry> unusedLayoutEntries = new List<EndlessLayoutEntry>(layout.Entries);

        Debug.Log("Layout has " + unusedLayoutEntries.Count + " entries");

        #region Spawn obstacles first so they are more likely to get good spots
        // Spawn obstacles first so that they are more likely to get a good spot
        foreach (var spawnSetEntry in spawnSet.entries)
        {
            if (spawnSetEntry.type != EndlessSpawnType.Obstacle)
                continue;

            // Waiting on each SpawnEntry coroutine means entries run one after another and consume
            // unusedLayoutEntries in order.
            yield return StartCoroutine(SpawnEntry(layout, prefabSet, spawnSetEntry, unusedLayoutEntries));
        }
        #endregion

        #region Some enemy
        foreach (var spawnSetEntry in spawnSet.entries)
        {
            if (spawnSetEntry.type == EndlessSpawnType.Obstacle)
                continue;

            yield return StartCoroutine(SpawnEntry(layout, prefabSet, spawnSetEntry, unusedLayoutEntries));
        }
        #endregion

        // Rescans a 23 by 20 area centred on the encounter so pathfinding accounts for the spawned
        // obstacles.
        AstarPath.active.UpdateGraphs(new Bounds(transform.position, new Vector2(23, 20)));
        doneSpawning = true;
    }

    /// <summary>
    /// Takes one unused layout spot whose type and rank match the entry, picks a matching prefab
    /// entry, and spawns count × multiplier × difficulty objects scattered within that spot's
    /// radius. Each spot serves at most one spawn-set entry, so a layout needs at least as many
    /// matching spots as the spawn set has entries of that type and rank.
    /// </summary>
    IEnumerator SpawnEntry(EndlessLayout layout, EndlessPrefabSet prefabSet, EndlessSpawnSetEntry spawnSetEntry, List<EndlessLayoutEntry> unusedLayoutEntries)
    {
        // Get the layout entry used to spawn the prefab.
        EndlessLayoutEntry layoutEntry = ChooseRandomlyFromMatching(unusedLayoutEntries,
            candidate => candidate.type == spawnSetEntry.type && candidate.rank == spawnSetEntry.rank
        );
        // With no matching spot, nothing spawns for this entry and the spot list is left
        // unchanged.
        if (layoutEntry == null)
        {
            Debug.LogError("Couldn't find spot in layout for " + spawnSetEntry.type + " " + spawnSetEntry.rank);
            yield break;
        }
        // Removing the spot means later entries cannot reuse it.
        unusedLayoutEntries.Remove(layoutEntry);

        // Get the prefab configuration
        EndlessPrefabSetEntry prefabSetEntry = ChooseRandomlyFromMatching(prefabSet.entries,
            candidate => candidate.type == spawnSetEntry.type && candidate.rank == spawnSetEntry.rank
        );
        // If this check fails, the spot taken above stays consumed.
        if (prefabSetEntry == null)
        {
            Debug.LogError("Couldn't find prefab entry for " + spawnSetEntry.type + " " + spawnSetEntry.rank);
            yield break;
        }

        // Count how many we'll spawn. 
        float difficultyMultiplier = 1f;
        // Only enemies scale, by 25% per completed iteration. For example, count 4, multiplier 1.5
        // and 2 iterations give RoundToInt(4 × 1.5 × 1.5) = 9.
        if (spawnSetEntry.type == EndlessSpawnType.Enemy)
        {
            difficultyMultiplier += 0.25f * GraveyardManager.Instance.ArenaIterationsCompleted;
        }
        
        // Mathf.RoundToInt rounds halves to the even number, so 2.5 gives 2, and a result of 0
        // spawns nothing.
        int numberToSpawn = Mathf.RoundToInt(prefabSetEntry.count * spawnSetEntry.multiplier * difficultyMultiplier);

        // Start spawning
        for (int i = 0; i < numberToSpawn; i++)
        {
            // Select a spawn prefab
            GameObject prefab = prefabSetEntry.ChoosePrefab();

            // Find a free spot. (Assume a collision radius of 0.5f)
            CircleCollider2D circleCollider = prefab.GetComponent<CircleCollider2D>();
            // Clearance is the prefab's circle collider radius plus 0.5, or 0.5 alone without one.
            // A collider radius of 0.3 checks a 0.8 circle.
            float objectRadius = 0.5f;
            if(circleCollider != null)
            {
                objectRadius += circleCollider.radius;
            }

            // Moves the spot's offset from the layout's origin onto this encounter's position, so
            // the layout object itself can sit anywhere.
            Vector2 layoutPosition = layoutEntry.transform.position - layout.transform.position + transform.position;
            Vector2 spawnPosition;
            if (FindAPosition(out spawnPosition, layoutPosition, layoutEntry.radius, objectRadius))
            {
                // Spawn the prefab.
                Instantiate(spawnFXPrefab, spawnPosition, Quaternion.identity);
                // The FX appears 0.1 s before the object does.
                yield return new WaitForSeconds(0.1f);
                GameObject newObject = (GameObject)Instantiate(prefab, spawnPosition, Quaternion.identity);

                if(spawnSetEntry.type == EndlessSpawnType.Enemy)
                {
                    spawnedEnemies.Add(newObject);
                }
                else
                {
                    spawnedObstacles.Add(newObject);
                }
                // The object is parented to the encounter, so anything still under it goes when
                // the encounter is destroyed.
                newObject.transform.parent = transform;
            }
            else
            {
                // A failed search skips just this one object, so the wave ends up with one fewer.
                Debug.LogWarning("couldn't find spot to spawn " + prefab);
            }
        }

    }

    /// <summary>
    /// Tries up to 100 random points in the spot's circle and takes the first whose clearance
    /// circle hits nothing on the Obstacle, Stairs or InvisibleObstacle layers. Objects that are
    /// already spawned block a point only if they are on one of these layers.
    /// </summary>
    bool FindAPosition(out Vector2 chosenPosition, Vector2 position, float radius, float objectRadius)
    {
        int mask = LayerMask.GetMask("Obstacle", "Stairs", "InvisibleObstacle");

        for (int i = 0; i < 100; i++)
        {
            // insideUnitCircle scaled by radius gives a point anywhere inside the spot's disc.
            Vector2 pos = position + UnityEngine.Random.insideUnitCircle * radius;
            
            if (Physics2D.OverlapCircle(pos, objectRadius, mask) == null)
            {
                chosenPosition = pos;
                return true;
            }
        }

        // The out value means nothing when false is returned, and the caller checks the result
        // first.
        chosenPosition = Vector2.zero;
        return false;
    }

    void Update()
    {
        if (doneSpawning && !ended)
        {
            // Destroyed Unity objects compare equal to null, so killed enemies drop out. If no
            // enemies spawned at all, the wave ends on the first frame after spawning.
            spawnedEnemies.RemoveAll(x => x == null);
            if (spawnedEnemies.Count == 0)
            {
                ended = true;
                EndEncounter();
            }
        }
    }

    void EndEncounter()
    {
        StartCoroutine(EndEncounterCoroutine());
    }

    /// <summary>
    /// Clears obstacles one every 0.05 s, hides the floor, drops health, then shows the end trigger
    /// and waits for the party before tearing down.
    /// </summary>
    IEnumerator EndEncounterCoroutine()
    {
        // Remove spawned objects.
        for (int i = 0; i < spawnedObstacles.Count; i++)
        {
            GameObject obstacle = spawnedObstacles[i];

            // Add a fade out FX spawn. 
            Instantiate(spawnFXPrefab, obstacle.transform.position, Quaternion.identity);
            yield return new WaitForSeconds(0.05f);

            Destroy(obstacle);
        }

        yield return new WaitForSeconds(0.1f);

        // Hide spawned floor, which will expand like a shadow from the center until its gone.
        if (spawnedFloor != null)
        {
            // The 0.5 s wait matches ArenaFloor's fade-out time at speed 2.
            spawnedFloor.HideFloor();
            yield return new WaitForSeconds(0.5f);
        }

        // Score: heal
        int dropCount = 1 + PlayerManager.PlayerCount;
        // Drops one pickup more than there are players, spaced evenly on a circle of radius 1.5.
        // For example, two players give 3 drops at 0°, 120° and 240°. Only with zero players is
        // there a single drop, and it sits at the centre.
        float radius = dropCount == 1 ? 0 : 1.5f;
        for (int i = 0; i < dropCount; i++)
        {
            float angle = (float)i / (float)dropCount * (2 * Mathf.PI);
            Vector3 healthPosition = transform.position + radius * new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
            Instantiate(spawnFXPrefab, healthPosition, Quaternion.identity);
            yield return new WaitForSeconds(0.1f);
            // Picks a random prefab tagged exactly "health small".
            Instantiate(TagsInfo.GetRandomGameobjectFromList(TagsInfo.GetObjectsWithTheseExactTags("health small")), healthPosition, Quaternion.identity);
            yield return new WaitForSeconds(0.1f);
        }

        arenaTriggerGlow = (GameObject)Instantiate(endTriggerFXPrefab, transform.position, Quaternion.identity);
        arenaTriggerGlow.GetComponent<Animator>().SetTrigger("Start");
        yield return new WaitForSeconds(0.5f);

        // Checks every frame until each player that has controls stands within 1 unit of the
        // centre. Players without controls are not counted.
        bool waiting = true;
        while (waiting)
        {
            yield return null;

            waiting = false;
            foreach (PlayerData pdata in PlayerManager.Players)
            {
                if (pdata.controls != null && Vector2.Distance(transform.position, pdata.controls.transform.position) > 1)
                {
                    waiting = true;
                }
            }
        }

        arenaTriggerGlow.GetComponent<Animator>().SetTrigger("Stop");
        yield return new WaitForSeconds(0.25f);
        Destroy(arenaTriggerGlow.gameObject);
        Destroy(gameObject);
        // This still runs, because Destroy takes effect at the end of the frame. The rescan
        // reopens paths where obstacles were.
        AstarPath.active.UpdateGraphs(new Bounds(transform.position, new Vector2(23, 20)));
    }

    /// <summary>
    /// Filters first, so the random pick is uniform over the matching options only, and it returns
    /// null when nothing matches.
    /// </summary>
    T ChooseRandomlyFromMatching<T>(IEnumerable<T> options, Func<T, bool> match) where T : class
    {
        List<T> matchingOptions = new List<T>(options.Where(match));
        return ChooseRandomlyFrom(matchingOptions);
    }

    /// <summary>
    /// The int Range excludes its upper bound, so every index from 0 to Count-1 can be picked.
    /// </summary>
    T ChooseRandomlyFrom<T>(List<T> options) where T : class
    {
        if (options.Count > 0)
            return options[UnityEngine.Random.Range(0, options.Count)];

        return null;
    }

}
