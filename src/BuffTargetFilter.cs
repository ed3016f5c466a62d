/*
 * Marker component holding a tag string that AI buff searches look for.
 */
using UnityEngine;

public class BuffTargetFilter : MonoBehaviour
{
    [Tooltip("Filter tag for buff searching. Does nothing by itself, but searched for by AI.")]
    public string buffFilterTag;
}
