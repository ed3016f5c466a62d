/*
 * Holds the sprite a marked object uses as its minimap icon.
 */
using UnityEngine;

public class MiniMapIcon : MonoBehaviour {
    public Sprite icon;
}
