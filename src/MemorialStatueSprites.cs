// Sprite set asset for the graveyard's memorial statues.
using UnityEngine;

public class MemorialStatueSprites : ScriptableObject
{
}
