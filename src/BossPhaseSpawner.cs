/*
 * Spawns one prefab when a boss phase begins and lets the phase logic read and write that spawn's
 * health as a fraction from 0 to 1. OnPhaseBegin must run first. Before it there is no stats
 * manager, so the health setter and SetInvincible do nothing and GetHealthAmount returns zero.
 * KeepingPhaseAlive reports whether this spawner still holds its phase open, and the editor gizmo
 * icon shows which setting each spawner uses.
 */
using UnityEngine;

public class BossPhaseSpawner : MonoBehaviour {

    [SerializeField]
    private GameObject prefab;
    [SerializeField]
    private bool keepsPhaseAlive;
    [SerializeField]
    private bool removeAfterPhase;
    [SerializeField]
    private GameObject spawnerSpawnsPrefab;

    private bool spawned;
    private GameObject spawnedObject;
    private BaseStatsManager spawnedStatsManager;

    public bool KeepsPhaseAlive { get { return keepsPhaseAlive; } }

    /// <summary>
    /// True before spawning, so the spawner counts as alive until it has spawned. After spawning it
    /// stays true only while the spawned stats manager exists, because Unity's null comparison is
    /// true for destroyed objects.
    /// </summary>
    public bool KeepingPhaseAlive {
        get {
            return keepsPhaseAlive && (!spawned || spawnedStatsManager != null);
        }
    }

    public void SetHealthAmount(float amount) {
        if (spawnedStatsManager != null && !spawnedStatsManager.stats.dead) {
            // Example: an amount of 0.5 with a MaxHealth of 300 sets Health to 150. The result is
            // rounded, so a fraction read back can differ slightly from the one written.
            spawnedStatsManager.stats.Health = Mathf.RoundToInt(amount * spawnedStatsManager.stats.MaxHealth);
        }
    }

    public float GetHealthAmount() {
        if (spawnedStatsManager == null || spawnedStatsManager.stats.dead) {
            return 0.0f;
        } else {
            // Both values are cast to float so the division does not truncate to 0.
            return (float) spawnedStatsManager.stats.Health / (float) spawnedStatsManager.stats.MaxHealth;
        }
    }

    public void SetInvincible() {
        if (spawnedObject != null) {
            // Changes the spawn's layer, hides its health bar and fires its Hide trigger. Nothing
            // here restores them.
            spawnedObject.layer = LayerMask.NameToLayer("InvisibleObstacle");
            if (spawnedStatsManager != null && spawnedStatsManager.healthBar != null) {
                spawnedStatsManager.healthBar.HideHealthBar();
            }
            Animator ani = spawnedObject.GetComponent<Animator>();
            if (ani != null) {
                ani.SetTrigger("Hide");
            }
        }
    }

    public void OnPhaseBegin() {
        if (prefab == null) {
            Debug.LogError("BossPhaseSpawner: missing prefab");
            return;
        }
        // Once this is set, KeepingPhaseAlive depends only on whether the spawned stats manager
        // still exists.
        spawned = true;
        spawnedObject = (GameObject) Instantiate(prefab, transform.position, transform.rotation);
        // Passes the override prefab to the spawned object's EnemySpawner.
        if (spawnerSpawnsPrefab) spawnedObject.GetComponent<EnemySpawner>().enemyPrefab = spawnerSpawnsPrefab;
        spawnedStatsManager = spawnedObject.GetComponent<BaseStatsManager>();
        // As a child of this spawner, the spawn is destroyed along with it. Otherwise the spawn
        // goes under the shared scene parent and outlives the spawner.
        if (removeAfterPhase) {
            spawnedObject.transform.parent = transform;
        } else {
            spawnedObject.transform.parent = SceneParent.InstanceTransform;
        }

    }

    void OnDrawGizmos() {
        string icon;

        if (keepsPhaseAlive) {
            icon = "DoubleCircle.png";
        } else if (removeAfterPhase) {
            icon = "Circle.png";
        } else {
            icon = "Cross.png";
        }

        Gizmos.DrawIcon(transform.position, icon);
    }

}
