/*
 * Arena wave actions and end conditions use power-of-two values so they combine as bit flags; the
 * zero members set no bit.
 */
using UnityEngine;

public enum ArenaActionType { Dialogue = 0, SpawnEnemies = 1, EnableStaticObjects = 2, DisableStaticObjects = 4, SpawnBossEnemy = 8, TriggerAnimation = 16, InvokeFunction = 32, SpawnPrefab = 64 };

public enum ArenaWaveEndCondition { Immediate = 0,
    Timer = 1,
    AllEnemiesDead = 2,
    EndOfDialogue = 4,
    BossDead = 8,
    BossLowHealth = 16,
    PrefabDestroyed = 32,
}
