using UnityEngine;
using UnityEngine.Networking;

public class SongweaverCharge : MonoBehaviour
{
    public float duration = 10.0f;
    public int chargeType; // for network spawning
    public float targetSearchRadius = 2.0f;
    public LayerMask targetLayerMask;
    public Transform activateFxPrefab;

    private const float SearchTime = 2;
    private const float DestroyDelay = 1;

    public BaseMovementManager Source { get; set; } // this should be readonly but that attribute doesn't seem to get properly synced across the network
    public BaseMovementManager Target { get; private set; }
    public float TriggerRadius { get; set; }
    public LayerMask TriggerLayerMask { get; set; }
    public DamageInfo DamageInfo { get; set; }
    public int ChargeId { get; set; }
    public bool TakesSpace { get; protected set; }

    protected bool IsControlledHere
    {
        get
        {
            if (Target != null)
            {
                return Target.IsLocalBmm;
            }
            else if (Source != null)
            {
                return Source.IsLocalBmm;
            }

            // otherwise assume server as the single instance that controls things
            return GameSync.instance == null || GameSync.IsServer();
        }
    }

    private Animator animator;
    private float age = 0;
    private Vector3 velocity;
    private bool wasActivated = false;
    private bool wasExpired = false;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        TakesSpace = true;
    }

    private void Update()
    {
        // servers will be in charge of setting target
        // if no target yet, search for one (otherwise it'll try to find a new target after reaching the target)
        if (IsControlledHere && Target == null && age < duration)
        {
            if (age > SearchTime)
            {
                // if haven't found a target, see if one has room for the charge
                if (SongweaverChargeManager.DoesTargetHaveRoomFor(Source, this))
                {
                    SongweaverChargeRemote.ChargeSetTarget(this, Source);
                }
                else
                {
                    SongweaverChargeRemote.ChargeExpire(this);
                }
            }
            else
            {
                BaseMovementManager newTarget = SongweaverChargeManager.LookForTarget(this);
                if (newTarget != null)
                {
                    SongweaverChargeRemote.ChargeSetTarget(this, newTarget);
                }
            }
        }

        // movement
        var targetPos = transform.position;
        if (Target != null)
        {
            targetPos = Target.transform.position;
        }
        else if (Source != null)
        {
            targetPos = Source.transform.position;
        }
        // kind of jank offsetting so it looks like we're floating around
        velocity += 15 * Time.deltaTime * Vector3.Cross(targetPos - transform.position, new Vector3(0, 0, 1)).normalized;
        transform.position = Vector3.SmoothDamp(transform.position, targetPos, ref velocity, 0.1f + Mathf.Max(0, SearchTime - age));
        if (Target != null)
        {
            transform.position = Vector3.Lerp(transform.position, SongweaverChargeManager.FindOpenSpotNear(this, transform.position), 0.5f);
        }

        if (Target != null)
        {
            OnChargeEffectUpdate();
        }

        // age
        // only the instance controlling this charge ages it
        if (IsControlledHere)
        {
            age += Time.deltaTime;
            if (age >= duration && Target != null)
            {
                // expire if has a target and reached duration
                SongweaverChargeRemote.ChargeExpire(this);
            }

            if (age >= duration + DestroyDelay)
            {
                Destroy(gameObject);
            }
        }
    }

    protected virtual void OnChargeEffectBegin()
    {
    }

    protected virtual void OnChargeEffectUpdate()
    {
    }

    protected virtual void OnChargeEffectEnd()
    {
    }

    public void SetTarget(BaseMovementManager target)
    {
        if (target != null)
        {
            Target = target;
            // skip ahead if hasn't found a target before the search time elapsed
            age = Mathf.Max(age, SearchTime);
            animator.SetTrigger("FoundTarget");
            OnChargeEffectBegin();
        }
    }

    public void TriggerChargeActivate()
    {
        if (!wasActivated)
        {
            wasActivated = true;
            animator.SetTrigger("Activate");
            if (activateFxPrefab != null)
            {
                var fx = Instantiate(activateFxPrefab);
                fx.position = transform.position;
            }

            age = duration;
            Source = null;
            Target = null;
        }
    }

    public void TriggerChargeExpire()
    {
        if (!wasExpired)
        {
            wasExpired = true;
            if (Target != null)
            {
                OnChargeEffectEnd();
            }
            animator.SetTrigger("Expire");
            age = duration;
            Source = null;
            Target = null;
        }
    }
}
