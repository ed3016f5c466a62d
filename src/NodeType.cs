/*
 * Room roles as power-of-two values, so several roles can share one int.
 */
using UnityEngine;

[System.Serializable]
public enum NodeType
{
    empty = 0,
    start = 1,
    end = 2,
    main = 4,
    side = 8,
    mapEvent = 16,
    pointofinterest = 32,
    deadend = 64,
    themedRoute = 128
}
