/*
 * A networked singleton that spawns song charges, tracks them by id and answers queries about
 * them: finding targets, a limit of three charges per target, and spacing between attached
 * charges. Each state change starts in a server method, which assigns or checks what it needs,
 * then goes out as a ClientRpc when GameSync exists, or runs locally when offline. Every local
 * handler finds its charge by id, so ids must match on all peers. Init must run before the static
 * methods are used, because they all go through Instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class SongweaverChargeManager : NetworkBehaviour
{
    public List<SongweaverCharge> chargePrefabs;

    private static SongweaverChargeManager Instance { get; set; }
    private List<SongweaverCharge> charges = new List<SongweaverCharge>();
    private int nextChargeId = 0;

    /// <summary>
    /// The manager is created only on a server or offline. Clients receive it through the network
    /// spawn in Awake.
    /// </summary>
    public static void Init()
    {
        if (Instance == null)
        {
            if (GameSync.IsServerOrOffline())
            {
                Instantiate(ResourceLoader.Instance.SongweaverChargeManagerPrefab);
            }
        }
    }

    private void Awake()
    {
        transform.SetParent(SceneParent.InstanceTransform);
        Instance = this;
        if (GameSync.IsServer())
        {
            NetworkServer.Spawn(gameObject);
        }
    }

    public static BaseMovementManager LookForTarget(SongweaverCharge charge)
    {
        Instance.RemoveNullCharges(); // do this here to ensure charges are up-to-date before referencing them later in DoesTargetHaveRoomFor
        var hitMobs = Physics2D.CircleCastAll(charge.transform.position, charge.targetSearchRadius, Vector2.up, 0, charge.targetLayerMask);
        // Candidates are sorted by squared distance, which keeps the same order as true distance,
        // so the nearest target with room wins.
        System.Array.Sort(hitMobs, (a, b) => SquareDistance(charge.transform, a.transform).CompareTo(SquareDistance(charge.transform, b.transform)));
        foreach (var hit in hitMobs)
        {
            var bmm = hit.collider.GetComponent<BaseMovementManager>();
            // Skips the charge's own source and any target that is full. A collider without a
            // BaseMovementManager gives null, which DoesTargetHaveRoomFor rejects.
            if (bmm != charge.Source && DoesTargetHaveRoomFor(bmm, charge))
            {
                return bmm;
            }
        }
        return null;
    }

    public static bool DoesTargetHaveRoomFor(BaseMovementManager bmm, SongweaverCharge charge)
    {
        const int maxChargesPerPlayer = 3; // hmm i guess it doesn't really work as a consistent let's-balance-around-this value
        // Counts every tracked charge whose target is bmm; with three already attached, the answer
        // is false.
        return bmm != null && Instance.charges.Count(c => c.Target == bmm) < maxChargesPerPlayer;
    }

    const float maxDistance = 0.75f;
    const float maxSquareDistance = maxDistance * maxDistance;

    public static Vector2 FindOpenSpotNear(SongweaverCharge charge, Vector2 pos)
    {
        // don't do this for charges that don't take space because they look like you can walk through them
        if (charge.TakesSpace)
        {
            Instance.RemoveNullCharges(); // do this here to ensure positions are up-to-date before referencing them later
            foreach (var otherCharge in Instance.charges)
            {
                var otherPos = (Vector2)otherCharge.transform.position;
                // The pos comparison keeps the next step from normalizing a zero vector. Only
                // attached charges that take space push others away.
                if (otherCharge != charge && otherCharge.TakesSpace && otherPos != pos && otherCharge.Target != null && SquareDistance(pos, otherPos) < maxSquareDistance)
                {
                    // Moves pos out to exactly maxDistance from the other charge: another charge
                    // at (0,0) and pos (0.3,0) gives (0.75,0). Each push starts from the already
                    // moved pos.
                    pos = otherPos + (pos - otherPos).normalized * maxDistance;
                }
            }
        }
        return pos;
    }

    private void RemoveNullCharges()
    {
        charges.RemoveAll(c => c == null); // drop charges whose game objects were destroyed
    }

    private static float SquareDistance(Vector2 a, Vector2 b)
    {
        return (a - b).sqrMagnitude;
    }

    private static float SquareDistance(Transform a, Transform b)
    {
        return SquareDistance(a.position, b.position);
    }

    private SongweaverCharge GetChargeById(int chargeId)
    {
        // Returns null when no tracked charge has that id; every caller checks for this.
        return charges.Find(c => c.ChargeId == chargeId);
    }

    public struct ChargeSpawnData
    {
        public int ChargeId;
        public int ChargeType;
        public GameObject Source;
        public Vector2 Position;
        public float TriggerRadius;
        public int TriggerLayerMask;
        public DamageData DamageData;
    }

    public static void ChargeSpawnOnServer(ChargeSpawnData chargeSpawnData)
    {
        // Only the server's counter hands out ids, and they go up by one for each spawn, so the
        // values sent to clients are unique for this manager.
        chargeSpawnData.ChargeId = Instance.nextChargeId;
        Instance.nextChargeId++;
        if (GameSync.instance != null)
        {
            Instance.RpcChargeSpawnEverywhere(chargeSpawnData);
        }
        else
        {
            Instance.ChargeSpawnLocally(chargeSpawnData);
        }
    }

    /// <summary>
    /// A ClientRpc runs on every client, including a host, so each peer builds its own copy of the
    /// charge with the same id.
    /// </summary>
    [ClientRpc(channel = 1)]
    private void RpcChargeSpawnEverywhere(ChargeSpawnData chargeSpawnData)
    {
        ChargeSpawnLocally(chargeSpawnData);
    }

    private void ChargeSpawnLocally(ChargeSpawnData chargeSpawnData)
    {
        // The prefab is picked by chargeType, so each type sent over the network must match a
        // prefab in chargePrefabs.
        var chargePrefab = chargePrefabs.Find(c => c.chargeType == chargeSpawnData.ChargeType);
        var charge = Instantiate(chargePrefab);
        charge.ChargeId = chargeSpawnData.ChargeId;
        charge.transform.position = chargeSpawnData.Position;
        charge.Source = chargeSpawnData.Source.GetComponent<BaseMovementManager>();
        charge.TriggerRadius = chargeSpawnData.TriggerRadius;
        charge.TriggerLayerMask = chargeSpawnData.TriggerLayerMask;
        charge.DamageInfo = new DamageInfo(chargeSpawnData.DamageData);
        // Adding the charge to the list makes it visible to id lookups, capacity counts and
        // spacing.
        charges.Add(charge);
    }

    public static void ChargeSetTargetOnServer(int chargeId, GameObject target)
    {
        var charge = Instance.GetChargeById(chargeId);
        var bmm = target.GetComponent<BaseMovementManager>();
        // don't double set target, which can happen due to latency
        if (charge != null && charge.Target == null && DoesTargetHaveRoomFor(bmm, charge))
        {
            if (GameSync.instance != null)
            {
                Instance.RpcChargeSetTargetEverywhere(chargeId, target);
            }
            else
            {
                Instance.ChargeSetTargetLocally(chargeId, target);
            }
        }
    }

    [ClientRpc(channel = 1)]
    private void RpcChargeSetTargetEverywhere(int chargeId, GameObject target)
    {
        ChargeSetTargetLocally(chargeId, target);
    }

    private void ChargeSetTargetLocally(int chargeId, GameObject target)
    {
        var charge = GetChargeById(chargeId);
        var bmm = target.GetComponent<BaseMovementManager>();
        // Checked again locally, since the charge or the target component may be missing on this
        // peer.
        if (charge != null && bmm != null)
        {
            charge.SetTarget(bmm);
        }
    }

    /// <summary>
    /// Activation and expiry are not checked on the server. SongweaverCharge ignores repeated calls
    /// through its wasActivated and wasExpired flags.
    /// </summary>
    public static void ChargeActivateOnServer(int chargeId)
    {
        if (GameSync.instance != null)
        {
            Instance.RpcChargeActivateEverywhere(chargeId);
        }
        else
        {
            Instance.ChargeActivateLocally(chargeId);
        }
    }

    [ClientRpc(channel = 1)]
    private void RpcChargeActivateEverywhere(int chargeId)
    {
        ChargeActivateLocally(chargeId);
    }

    private void ChargeActivateLocally(int chargeId)
    {
        var charge = GetChargeById(chargeId);
        if (charge != null)
        {
            charge.TriggerChargeActivate();
        }
    }

    public static void ChargeExpireOnServer(int chargeId)
    {
        if (GameSync.instance != null)
        {
            Instance.RpcChargeExpireEverywhere(chargeId);
        }
        else
        {
            Instance.ChargeExpireLocally(chargeId);
        }
    }

    [ClientRpc(channel = 1)]
    private void RpcChargeExpireEverywhere(int chargeId)
    {
        ChargeExpireLocally(chargeId);
    }

    private void ChargeExpireLocally(int chargeId)
    {
        var charge = GetChargeById(chargeId);
        if (charge != null)
        {
            charge.TriggerChargeExpire();
        }
    }
}
