/*
 * State of a dungeon node, starting with Untested at 0.
 */
using UnityEngine;

public enum NodeState { Untested, Open, Closed }
