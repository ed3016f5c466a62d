/*
 * Kind and size rank of spawns in endless mode generation.
 */
using UnityEngine;

public enum EndlessSpawnType { Enemy, Obstacle, }
public enum EndlessSpawnRank { Small, Medium, Large, }
