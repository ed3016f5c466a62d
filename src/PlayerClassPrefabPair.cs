/*
 * Serializable pairing of a player class with a prefab, so the pair can be set in the Unity
 * inspector.
 */
using UnityEngine;

[System.Serializable]
public class PlayerClassPrefabPair {
	public PlayerClass playerClass;
	public GameObject prefab;
}
