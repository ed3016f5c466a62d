/*
 * Removes its minimap marker once the tracked player is no longer dead, or whenever a new level
 * loads.
 */
using UnityEngine;

public class MinimapTotemIcon : MonoBehaviour {
    public PlayerControls player;

    void Update() {
        if (player && !player.baseStats.stats.dead) {
            Destroy(this.gameObject);
        }
    }

    void OnLevelWasLoaded(int level) {
        Destroy(this.gameObject);
    }
}
