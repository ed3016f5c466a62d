// One action of an arena wave: dialogue, enemy or boss spawns, objects to switch, animations, messages or a prefab (see ArenaActionType).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ArenaAction
{
	public ArenaActionType actionType;
	// Offset from the arena's position.
	public Vector2 spawnLocation;
	public float spawnRadius;
	public Transform spawnAtTransform;
	// Enemy tag search for spawns.
	public string tags = "";
	// Animator trigger, or the message sent by InvokeFunction.
	public string triggerName = "";
	public int minSpawns = 1;
	public int maxSpawns = 1;
	public bool selectBoss;
	public bool setPosition;
	public bool enableAsEnemy;
	public bool spawnAtBoss;
	public List<GameObject> objectsToActivate = new List<GameObject>();
	public List<Animator> animatorsList = new List<Animator>();
	public GameObject prefab;
	public NewDialogueGraphInfo dialogue;

	public void ShowDialogue(PlayerData leader, bool restoreCameraTracking)
	{
		if (dialogue == null)
			return;
		NewDialogueManager.InitializeDialogue(dialogue, leader, restoreCameraTracking, null);
	}
}
