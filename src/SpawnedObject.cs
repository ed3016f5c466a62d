/*
 * Runs a timed area effect that keeps track of the rigidbodies inside its trigger. Init arms it,
 * resets its timers and turns it on. Update then fires Tick every tick seconds and calls End after
 * duration, which removes effects and turns the object off. Subclasses supply the effect: it is
 * added on entry and removed on exit, or added on every tick when applyOnTick is set.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class SpawnedObject : MonoBehaviour
{
    /// <summary>
    /// Left out of Json.NET serialization.
    /// </summary>
    [JsonIgnore]
    public GameObject particle;

    public List<GameObject> objects;
    /// <summary>
    /// Bodies currently inside the area that match layerMask.
    /// </summary>
    public List<Rigidbody2D> rigidbodies = new List<Rigidbody2D>();
    public DamageInfo dInfo;
    public bool destroyOnFinished = false;
    protected CircleCollider2D col;
    public LayerMask layerMask;

    public float tick;
    protected float tickTimer;

    public float duration;
    protected float durTimer;

    protected AudioBankManager abm;

    public bool applyOnTick = false;

    public virtual void Init(float attackRadius, DamageInfo d, float modifier)
    {
        foreach (var the_object in objects)
        {
            // Every entry in objects needs an Animator, because each one is triggered directly.
            the_object.GetComponent<Animator>().SetTrigger("Spawn");
        }
        dInfo = d;
        tickTimer = 0;
        durTimer = 0;

        gameObject.SetActive(true);

        abm = GetComponent<AudioBankManager>();

        if ( abm )
        {
            abm.Play("activate");
        }

    }

    public virtual void End()
    {
        // Destroyed bodies are dropped first so that RemoveEffect is not called for them.
        rigidbodies.RemoveAll(rb => rb == null);
        foreach (Rigidbody2D rb in rigidbodies)
        {
            RemoveEffect(rb.GetComponent<BaseMovementManager>());
        }
        rigidbodies.Clear();
        // Turning the object off stops Update, so End runs only once for each Init.
        gameObject.SetActive(false);

        if (abm)
        {
            abm.Play("deactivate");
        }
    }

    protected virtual void Update()
    {
        if (PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
        {
            return;
        }

        tickTimer += Time.deltaTime;

        // With tick 0.5, Tick fires about every half second; any leftover time is thrown away when
        // the timer resets.
        if (tickTimer > tick)
        {
            Tick();
        }

        durTimer += Time.deltaTime;

        if (durTimer > duration)
        {
            End();
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.GetComponent<Rigidbody2D>() && ((layerMask.value & (1 << collider.gameObject.layer)) != 0))
        {
            rigidbodies.Add(collider.GetComponent<Rigidbody2D>());
            BaseMovementManager bmm = collider.GetComponent<BaseMovementManager>();
            // Effects that are not tick-based are added once on entry and taken away on exit.
            if (bmm && !applyOnTick)
            {
                ApplyEffect(bmm);
            }
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.GetComponent<Rigidbody2D>() && ((layerMask.value & (1 << collider.gameObject.layer)) != 0))
        {
            rigidbodies.Remove(collider.GetComponent<Rigidbody2D>());
            BaseMovementManager bmm = collider.GetComponent<BaseMovementManager>();
            if (bmm && !applyOnTick)
            {
                RemoveEffect(bmm);
            }
        }
    }

    protected virtual void Tick()
    {
        // Removes bodies destroyed since the last tick.
        rigidbodies.RemoveAll(rb => rb == null);
        if (applyOnTick)
        {
            foreach (Rigidbody2D rb in rigidbodies)
            {
                ApplyEffect(rb.GetComponent<BaseMovementManager>());
            }
        }
        tickTimer = 0;

        if ( abm )
        {
            abm.Play("tick");
        }
    }

    protected virtual void ApplyEffect(BaseMovementManager bmm) { }
    protected virtual void ReapplyEffect(BaseMovementManager bmm) { }
    protected virtual void RemoveEffect(BaseMovementManager bmm) { }

    protected virtual GameObject SpawnBuffParticle(BaseMovementManager bmm)
    {
        if (particle)
        {
            GameObject o = GameObject.Instantiate(particle, bmm.transform.position, Quaternion.identity);
            // The particle is parented to the target so that it follows it; without a particle
            // prefab the method returns null.
            o.transform.parent = bmm.transform;
            return o;
        }

        return null;
    }

}
