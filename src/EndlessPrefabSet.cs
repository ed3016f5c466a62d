/*
 * Defines the prefab pools an encounter spawns from. Each entry maps a type and rank to either one
 * prefab or a list to pick from, plus a base count. A set also carries an optional floor prefab
 * that the encounter grows under the arena.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class EndlessPrefabSetEntry
{
    public EndlessSpawnType type;
    public EndlessSpawnRank rank;
    public GameObject prefab; // Prefab to spawn, or...
    public List<GameObject> prefabChoices; // ...group of prefabs to select one from.
    public int count = 1;

    /// <summary>
    /// Exactly one of prefab or a non-empty prefabChoices should be set. With both or neither, it
    /// logs a warning and returns null. Otherwise it returns the single prefab or a uniformly
    /// random choice.
    /// </summary>
    public GameObject ChoosePrefab()
    {
        if (prefab != null)
        {
            if (prefabChoices != null && prefabChoices.Count > 0)
            {
                Debug.LogWarning("prefab conflict in EndlessPrefabSetEntry");
            }
            else
            {
                return prefab;
            }
        }
        else
        {
            if (prefabChoices == null || prefabChoices.Count == 0)
            {
                Debug.LogWarning("no prefabs available in EndlessPrefabSetEntry");
            }
            else
            {
                return prefabChoices[UnityEngine.Random.Range(0, prefabChoices.Count)];
            }
        }

        return null;
    }
}

public class EndlessPrefabSet : MonoBehaviour
{
    public GameObject floorPrefab;

    [Header("Wave prefabs are chosen from these.")]
    public List<EndlessPrefabSetEntry> entries = new List<EndlessPrefabSetEntry>();
}
