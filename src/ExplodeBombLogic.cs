/*
 * Performs a bomb's explosion: shakes the camera, releases the explosion child objects into the
 * world, and sends damage to every collider on one named layer within attackRadius. spawnBombs is
 * a coroutine variant that detaches all children first. It then activates them one at a time, each
 * with a random rotation and a short random delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExplodeBombLogic : MonoBehaviour
{
    public float attackRadius;
    public string layerName;
    public int damage = 50;
    public float knockback = 1200f;
    public AttackType attackType;
    public float hurtPauseDuration = 0.5f;
    public float stunDuration = 1f;
    public float magnitude = 0.4f;
    public float duration = 0.6f;
    public List<GameObject> explosionChildren;

    public void ExpodeBomb()
    {
        CameraManager.ShakeCamera(magnitude, duration);

        // Only the single layer named by layerName is tested. The mask is one bit shifted by that
        // layer's index.
        Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position, attackRadius, 1 << LayerMask.NameToLayer(layerName));

        foreach(GameObject expode in explosionChildren)
        {
            expode.SetActive (true);
            // Unparenting lets the effects stay in the world independently of the bomb's
            // transform.
            expode.transform.parent = null;
        }

        for (int k = 0; k < cols.Length; k++)
        {
            Vector2 thisLoc = transform.position;
            Vector2 coll = cols[k].transform.position;
            // A target at almost the same point as the bomb gets a small random offset, so the
            // bomb-to-target vector given to DamageInfo is not near zero.
            if (Vector2.Distance(thisLoc, coll) < 0.1f)
            {
                coll += new Vector2(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f));
            }
            DamageInfo dInfo = new DamageInfo (transform, attackType, thisLoc, coll, damage, knockback, coll, hurtPauseDuration, stunDuration, true, true);
            // DontRequireReceiver means colliders without a Damage method are skipped silently.
            cols [k].gameObject.SendMessage ("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
        }

    }

    IEnumerator spawnBombs()
    {
        foreach(GameObject expode in explosionChildren)
        {
            expode.transform.parent = null;
        }
        foreach(GameObject expode in explosionChildren)
        {
            expode.SetActive (true);
            float rndTime = Random.Range (0.05f, 0.15f);
            expode.transform.Rotate (new Vector3 (0f, 0f, Random.Range (-180f, 180f)));
            // Each child waits 0.05 to 0.15 seconds after it activates before the next one
            // activates.
            yield return new WaitForSeconds (rndTime);
        }
    }
}
