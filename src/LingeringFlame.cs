/*
 * Damages each object on the chosen layers that stays inside its trigger, once per tick interval,
 * for as long as the flame is enabled. Trigger enter and exit maintain the target list, and the
 * DamageTick coroutine started in OnEnable walks that list after each wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LingeringFlame : SpawnedObject
{
    public bool useRandomAnim;
    public int randomMax = 3;

    public LayerMask layer;
    public List<Transform> targets;
    public int damage;

    protected void OnEnable()
    {
        if (useRandomAnim)
        {
            GetComponent<Animator>().SetInteger("Index", Random.Range(0, randomMax));
        }

        if(dInfo == null)
            dInfo = new DamageInfo(transform, AttackType.Unblockable, transform.position, Vector2.zero, damage);

        // Clearing here makes sure entries left from an earlier activation are not hit again.
        targets.Clear();
        tickTimer = tick;
        StartCoroutine("DamageTick");
    }

    protected void OnDisable()
    {

    }

    protected override void Update()
    {
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (targets.Contains(collider.transform)) return;

        // This is a layer bitmask test: a collider on layer 8 passes only if bit 256 is set in the
        // mask.
        if ((1 << collider.gameObject.layer & layer) != 0)
        {
            targets.Add(collider.transform);
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (targets.Contains(collider.transform))
            targets.Remove(collider.transform);
    }

    private IEnumerator DamageTick()
    {
        if (dInfo != null)
        {
            // Amount and type are reset on the shared DamageInfo each activation, and the same
            // instance is reused for every target with only its positions rewritten.
            dInfo.damageData.damageAmount = damage;
            dInfo.damageData.type = AttackType.Unblockable;
            while (true)
            {
                yield return new WaitForSeconds(tick);
                foreach (Transform t in targets)
                {
                    // Entries whose objects have been destroyed compare equal to null and are
                    // skipped.
                    if (t == null)
                        continue;
                    dInfo.damageData.targetPos = t.position;
                    dInfo.damageData.impactPosition = t.position;
                    t.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else
            Debug.Log(name + ": no dinfo!");
    }
}
