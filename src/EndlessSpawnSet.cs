/*
 * Lists what one wave contains: type and rank pairs whose multiplier scales the count of the
 * matching prefab-set entry.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class EndlessSpawnSetEntry
{
    public EndlessSpawnType type;
    public EndlessSpawnRank rank;
    public float multiplier = 1;
}

public class EndlessSpawnSet : MonoBehaviour
{
    [Header("Chosen from the PrefabSet, spawned into the Layout.")]
    public List<EndlessSpawnSetEntry> entries = new List<EndlessSpawnSetEntry>();
}
