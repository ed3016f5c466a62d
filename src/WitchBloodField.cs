/*
 * Spawned field that tracks rigidbodies on damage layers while they overlap its trigger and, on
 * each Tick, can send Damage to every tracked target. ApplyEffect attaches an untimed buff built
 * from buffData and the stored modifier; RemoveEffect finds that buff by the asset name and
 * switches it to timed with its timer set to its duration.
 */
using UnityEngine;
using System.Collections.Generic;

public class WitchBloodField : SpawnedObject
{
    public List<Transform> targetList = new List<Transform>();
    private float damageModifier;
    public BuffData buffData;
    public bool damageTargets;
    public LayerMask damageLayerMask;

    #region Initialization

    public override void Init(float attackRadius, DamageInfo d, float modifier)
    {
        base.Init(attackRadius, d, modifier);
        // Kept for scaling the buff built in ApplyEffect.
        damageModifier = modifier;
        Debug.Log("Damage amount set to " + dInfo.damageData.damageAmount);
    }
    #endregion

    #region Target Detection
    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        base.OnTriggerEnter2D(collider);

        // Layer test: a collider on layer 8 needs bit 1<<8 (256) set in the mask. Enter and exit
        // use the same test so adds and removes stay paired.
        if (collider.GetComponent<Rigidbody2D>() &&
            (damageLayerMask.value & 1 << collider.gameObject.layer) != 0)
        {
            // Several colliders on one transform add it once each; each exit removes one entry.
            targetList.Add(collider.transform);
        }
    }

    protected override void OnTriggerExit2D(Collider2D collider)
    {
        base.OnTriggerExit2D(collider);

        if (collider.GetComponent<Rigidbody2D>() &&
            (damageLayerMask.value & 1 << collider.gameObject.layer) != 0)
        {
            targetList.Remove(collider.transform);
        }
    }

    #endregion

    #region Maintain Buffed or Deal Damage
    protected override void Tick()
    {
        base.Tick();
        // Destroyed targets compare equal to null in Unity and are dropped before sending.
        targetList.RemoveAll(t => t == null);
        if (damageTargets)
        {
            foreach (var t in targetList)
            {
                // Targets without a Damage receiver are ignored.
                t.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    protected override void ApplyEffect(BaseMovementManager bmm)
    {
        BuffEffect effect = new BuffEffect(buffData, damageModifier);
        effect.particle = SpawnBuffParticle(bmm);
        effect.useTimer = false;
        bmm.AddActiveEffect(effect);
    }

    protected override void RemoveEffect(BaseMovementManager bmm)
    {
        if (buffData == null)
        {
            Debug.LogError("BuffData is null!");
            return;
        }

        if (bmm == null)
        {
            Debug.LogError("bmm is null");
            return;
        }

        // Matched by the asset's name, not buffName.
        ActiveEffect effect = bmm.activeEffects.Find((a) => { return a.id == buffData.name; });
        if (effect != null)
        {
            effect.timer = effect.duration;
            effect.useTimer = true;
        }
    }
    #endregion
}
