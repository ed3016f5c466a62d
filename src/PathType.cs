/*
 * Which route kind an ingredient belongs to, with none first at 0.
 */
using UnityEngine;

[System.Serializable]
public enum PathType { none, main, side, themed }
