/*
 * A reticle that slides toward a player for timeBeforeBombing seconds, then locks, waits
 * pauseTimer seconds, spawns a bomb at its position and destroys itself. It stays idle until
 * StartFollowing supplies the player data, because Update does nothing in the NONE mode.
 */
using UnityEngine;

public class SpiritGuardianAimingReticleLogic : MonoBehaviour
{
    enum RetTrackingMode { NONE, FOLLOW, WAITING };

    private PlayerData pData;
    private RetTrackingMode trackMode = RetTrackingMode.NONE;
    private Transform thisTransform;
    private float timer = 0f;
    public Animator ani;
    public GameObject bombPrefab;

    public float speed = 100f;
    public float timeBeforeBombing = 6f;
    public float pauseTimer = 0.8f;

	// Use this for initialization
	void Start ()
    {
        thisTransform = transform;
        timer = 0f;
    }

	// Update is called once per frame
	void Update ()
    {
        switch (trackMode) {
            case RetTrackingMode.NONE:
                break;
            case RetTrackingMode.FOLLOW:
                // Unit vector from the reticle toward the player.
                Vector2 invertedDirToPlayer = -((Vector2)thisTransform.position - (Vector2)pData.controls.transform.position).normalized;
                // Within 0.08 units, the reticle snaps onto the player only while the player's
                // movement input is near zero. Otherwise it moves toward the player at speed units
                // per second.
                if (Vector2.Distance(thisTransform.position, pData.controls.transform.position) < 0.08f) {
                    if (Mathf.Abs(pData.controls.MovementInput.magnitude) < 0.1f) {
                        thisTransform.position = pData.controls.transform.position;
                    }
                } else {
                    thisTransform.Translate(invertedDirToPlayer * speed * Time.deltaTime);
                }
                timer += Time.deltaTime;
                // The timer is reset on locking so the WAITING phase counts from zero.
                if (timer >= timeBeforeBombing) {
                    trackMode = RetTrackingMode.WAITING;
                    timer = 0f;
                    ani.SetTrigger("Locked");
                }
                break;
            case RetTrackingMode.WAITING:
                timer += Time.deltaTime;
                if (timer >= pauseTimer) {
                    // Spawning destroys the reticle, so the waiting timer never needs resetting.
                    SpawnBombAtThisPosition();
                }
                break;
        }
	}

    /// <summary>
    /// Starts following the given player.
    /// </summary>
    public void StartFollowing(PlayerData _pData)
    {
        pData = _pData;
        trackMode = RetTrackingMode.FOLLOW;
    }

    private void SpawnBombAtThisPosition()
    {
        if (bombPrefab) {
            // The bomb is spawned unrotated. Without a prefab, the reticle is still destroyed.
            var newObject = Instantiate(bombPrefab, thisTransform.position, Quaternion.identity) as GameObject;
            newObject.transform.parent = SceneParent.InstanceTransform;
        }
        Destroy(this.gameObject);
    }
}
