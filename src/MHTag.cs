/*
 * Per-prefab tagging data: a rarity level, a dynamic flag, a prefab reference and the string tags
 * that TagsInfo searches.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Fenleno/Tag")]
public class MHTag : MonoBehaviour {

    [SerializeField]
    public RarityLevel rarityLevel;
    [SerializeField]
    public bool isDynamic;
    [SerializeField]
    public GameObject prefab;

    [SerializeField]
    public List<string> tags = new List<string>();
}
