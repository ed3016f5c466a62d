/*
 * Runs a song's area effect as a trigger volume: it follows its source's position, tracks
 * transforms on the damage layers that enter and leave it, and gives each character reached
 * through the base hooks a buff that refreshes rather than stacks. Init captures the parent as the
 * source and sizes the field. OnEnable detaches the field from that parent, and End reattaches it
 * and sends ClearSong with the song id back to the source.
 */
using System.Collections.Generic;
using UnityEngine;

public class SongField : SpawnedObject
{
    public float maxSize = 2f;
    public Transform source;
    public BuffData buffData;
    public List<Transform> targetList = new List<Transform>();
    public string id;
    protected float effectMultiplier;
    public bool damageTargets;
    public LayerMask damageLayerMask;

    public override void Init(float attackRadius, DamageInfo d, float modifier)
    {
        // The parent is read here because SongSkillInfo parents the object before calling Init;
        // OnEnable later sets the parent to null, so this field is the only way back.
        source = transform.parent;
        effectMultiplier = modifier;

        // Scale is 1.5 times the radius; a radius of 2 gives a local scale of 3 on every axis.
        transform.localScale = Vector3.one * attackRadius * 1.5f;
        base.Init(attackRadius, d, modifier);
    }

    public override void End()
    {
        transform.parent = source;
        transform.position = Vector3.zero;
        // DontRequireReceiver keeps the message from raising an error when nothing on the source
        // handles ClearSong.
        source.SendMessage("ClearSong", id, SendMessageOptions.DontRequireReceiver);

        base.End();
    }

    private void OnEnable()
    {
        durTimer = 0.0f;
        targetList.Clear();
        rigidbodies.Clear();
        // With no parent, the field is not moved by the parent's transform; Update copies only the
        // source's position each frame.
        transform.parent = null;
    }

    protected override void Update()
    {
        if (source) transform.position = source.position;

        base.Update();
    }

    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        base.OnTriggerEnter2D(collider);

        // The layer bit test: an object on layer 8 tests bit 1 << 8 = 256, so it counts only if
        // the mask has that bit set.
        if ((damageLayerMask.value & 1 << collider.gameObject.layer) != 0)
        {
            targetList.Add(collider.transform);
        }
    }

    protected override void OnTriggerExit2D(Collider2D collider)
    {
        base.OnTriggerExit2D(collider);

        if ((damageLayerMask.value & 1 << collider.gameObject.layer) != 0)
        {
            targetList.Remove(collider.transform);
        }
    }

    protected override void Tick()
    {
        base.Tick();
        // Drops destroyed transforms, which compare equal to null in Unity and never raise a
        // trigger exit.
        targetList.RemoveAll(t => t == null);
    }

    protected override void ApplyEffect(BaseMovementManager bmm)
    {
        base.ApplyEffect(bmm);
        // Effects are matched by the buff asset's name, so re-entering a field resets the existing
        // buff's timer and switches it off instead of adding a second copy.
        var preExisting = bmm.activeEffects.Find(a => a.id == buffData.name);
        if (preExisting != null)
        {
            preExisting.timer = 0.0f;
            preExisting.useTimer = false;
        }
        else
        {
            var buffEffect = new BuffEffect(buffData, effectMultiplier);
            buffEffect.particle = SpawnBuffParticle(bmm);
            bmm.AddActiveEffect(buffEffect);
        }
    }

    protected override void RemoveEffect(BaseMovementManager bmm)
    {
        base.RemoveEffect(bmm);
        // The character may already be destroyed by the time its effect is removed.
        if (bmm != null)
        {
            bmm.RemoveActiveEffect(buffData.name);
        }
    }
}
