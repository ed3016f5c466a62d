/*
 * Drives a player character's snow dance and relays its networked abilities. BeginSnowDance opens
 * a two-second window. Each FixedUpdate then counts that window down, drops icy-surface effects,
 * plays a slide sound on a timer and can knock back nearby enemies. The state clears when the
 * window ends or ForceIdle is called. Remote actions follow one route: a CallCmd method on the
 * client serializes its arguments to the server, the matching InvokeCmd reads them back and runs
 * the Cmd method, and the shard commands then broadcast through CallRpc and InvokeRpc to every
 * client's copy. The static constructor registers the numeric ids that tie each message to its
 * invoker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SnowdancerControls : PlayerControls
{
	[SerializeField]
	private GameObject icySurfacePrefab;
	/// <summary>
	/// Seconds of dance left. Any value above zero means dancing, and FixedUpdate clamps it at
	/// zero.
	/// </summary>
	private float snowDanceTime;
	/// <summary>
	/// Countdown to the next icy-surface spawn. Each spawn adds 0.1 to it rather than resetting it,
	/// so the cadence keeps pace with elapsed time.
	/// </summary>
	private float icySurfaceTimer;
	/// <summary>
	/// Countdown to the next slide sound; each play adds 0.8 to it.
	/// </summary>
	private float slideSoundTimer;
	/// <summary>
	/// Message ids for the commands and RPCs. They are set and registered in the static
	/// constructor, and each must match between the Call method that writes it and the registration
	/// that dispatches it.
	/// </summary>
	private static int kCmdCmdSpawnSnowPuppet;
	private static int kCmdCmdShardsApproachTarget;
	private static int kRpcRpcShardsApproachTarget;
	private static int kCmdCmdShardsReleaseInDirection;
	private static int kRpcRpcShardsReleaseInDirection;
	public bool UseDanceKnockback { get; set; }
	/// <summary>
	/// Reused buffer for the knockback circle cast, so at most 32 enemies are hit per tick. Slots
	/// are cleared after use.
	/// </summary>
	private RaycastHit2D[] raycastHits = new RaycastHit2D[32];
	[HideInInspector]
	public List<InnerStormProjectileLogic> onlineProjectilesList = new List<InnerStormProjectileLogic>();

	/// <summary>
	/// Starts a two-second evasive dance: energy charge is blocked, the player becomes invulnerable
	/// and moves to the PlayerEvasion layer, and a nudge is applied along the facing direction.
	/// Zeroing both timers makes the first icy surface and slide sound fire on the next
	/// FixedUpdate.
	/// </summary>
	public void BeginSnowDance()
	{
		this.snowDanceTime = 2f;
		this.icySurfaceTimer = 0f;
		this.slideSoundTimer = 0f;
		this.baseStats.allowEnergyCharge = false;
		this.baseStats.isInvulnerable = true;
		base.gameObject.layer = LayerMask.NameToLayer("PlayerEvasion");
		this.Nudge((this.FacingDirection * 1f), this.dashTimer, 0f);
	}

	protected override void FixedUpdate()
	{
		if (inputAccess == InputAccess.AllowAll)
		{
			// Comparing the state before and after the decrement catches the single tick on which
			// the dance ends.
			bool wasDancing = this.snowDanceTime > 0f;
			// Inside FixedUpdate, Time.deltaTime gives the fixed step.
			this.snowDanceTime = Mathf.Max(0f, this.snowDanceTime - Time.deltaTime);
			bool isDancing = this.snowDanceTime > 0f;
			// Only the local player's animator is driven here.
			if (this.IsLocalBmm)
			{
				this.animator.SetBool("SnowDance", isDancing);
			}
			if (isDancing)
			{
				// Re-applied on every dancing tick, so energy charge stays off even if it is
				// switched on elsewhere mid-dance.
				this.baseStats.allowEnergyCharge = false;
				this.icySurfaceTimer -= Time.deltaTime;
				if (this.icySurfaceTimer <= 0f)
				{
					// Example: a 2 s dance spawns a surface on the first tick and then every 0.1
					// s, about 20 surfaces in all.
					this.icySurfaceTimer += 0.1f;
					// Spawns surfaces only offline (no GameSync) or on the client whose local
					// player owns this slot, so other clients' copies of this player spawn none.
					if (GameSync.instance == null || GameSync.instance.localPlayerObj.PlayerSlot == this.PlayerSlot)
					{
						GameObject gameObject = UnityEngine.Object.Instantiate(this.icySurfacePrefab, base.transform.position, Quaternion.identity) as GameObject;
						if (gameObject.GetComponent<EffectInstance>())
						{
							// Tags the effect with its owner's slot when the prefab carries an
							// EffectInstance.
							gameObject.GetComponent<EffectInstance>().ownerPlayerSlot = this.PlayerSlot;
						}
						gameObject.transform.parent = SceneParent.InstanceTransform;
					}
				}
				this.slideSoundTimer -= Time.deltaTime;
				if (this.slideSoundTimer <= 0f)
				{
					// The timer starts at 0, so in a 2 s dance the sound plays at about 0, 0.8 and
					// 1.6 s, three plays in all.
					this.slideSoundTimer += 0.8f;
					BasicSkillInfo characterSkill = BasicSkillInfo.GetCharacterSkill(this, "snowdancer_snowdance");
					characterSkill.PlaySound(this, "slide");
				}
				if (this.UseDanceKnockback)
				{
					// A zero-distance cast with a zero direction acts as an overlap test. It finds
					// every Enemy-layer collider within 0.6 units of the player, up to the 32-slot
					// buffer.
					int hitCount = Physics2D.CircleCastNonAlloc(base.transform.position, 0.6f, Vector2.zero, this.raycastHits, 0f, LayerMask.GetMask(new string[]
					{
						"Enemy"
					}));
					for (int i = 0; i < hitCount; i++)
					{
						if (i >= this.raycastHits.Length)
						{
							break;
						}
						// Builds a physical hit aimed from the player toward the enemy's position.
						// CalcKnockback is called once the knockback amount of 20 and the contact
						// point are filled in.
						DamageInfo damageInfo = new DamageInfo(base.transform, AttackType.Physical, base.transform.position, this.raycastHits[i].collider.transform.position);
						damageInfo.damageData.knockbackAmount = 20f;
						damageInfo.damageData.impactPosition = this.raycastHits[i].point;
						damageInfo.CalcKnockback();
						// Sent with SendMessage and DontRequireReceiver, so enemies without a
						// Damage method are passed over without error.
						this.raycastHits[i].collider.gameObject.SendMessage("Damage", damageInfo, SendMessageOptions.DontRequireReceiver);
						// Clears the slot so the shared buffer keeps no collider reference after
						// this tick.
						this.raycastHits[i] = default(RaycastHit2D);
					}
				}
			}
			else if (wasDancing)
			{
				// Runs once, on the tick the dance ends, to give energy charge back.
				this.baseStats.allowEnergyCharge = true;
			}
		}
		// Set even when input is locked, so a dance in progress keeps forcing movement. The
		// countdown only runs under AllowAll, so the remaining time stays paused while input is
		// locked.
		this.ForceMovement = (this.snowDanceTime > 0f);
		// The base update runs after ForceMovement is set, so it sees this tick's value.
		base.FixedUpdate();
	}

	/// <summary>
	/// Cancels any dance at once and restores energy charge, on top of the base idle reset.
	/// </summary>
	public override void ForceIdle()
	{
		base.ForceIdle();
		this.baseStats.allowEnergyCharge = true;
		this.snowDanceTime = 0f;
		this.ForceMovement = false;
	}

    /// <summary>
    /// Runs on the server and builds the owner's snow puppet from the prefab on the owner's
    /// InnerStormSkill. The heal amount and owner slot are assigned before NetworkServer.Spawn, so
    /// the object carries them when spawned. Any failure, such as an empty slot, is logged instead
    /// of thrown.
    /// </summary>
    [Command(channel = 1)]
    public void CmdSpawnSnowPuppet(int ownerSlot, Vector3 position, int staminaHeal)
	{
        try
        {
            PlayerControls playerControlsInSlot = PlayerManager.GetPlayerControlsInSlot(ownerSlot);
            BaseMovementManager ownerBmm = playerControlsInSlot.GetComponent<BaseMovementManager>();
            InnerStormSkill innerStormSkill = BasicSkillInfo.GetCharacterSkill(ownerBmm, "snowdancer_innerstorm") as InnerStormSkill;
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(innerStormSkill.snowBuddyPrefab, position, Quaternion.identity);
            SnowPuppet snowPuppet = gameObject.GetComponent<SnowPuppet>();
            snowPuppet.NetworkStaminaHealAmount = staminaHeal;
            snowPuppet.NetworkownerSlot = ownerSlot;
            NetworkServer.Spawn(gameObject);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
	}

	/// <summary>
	/// Server relay that rebroadcasts the target position to all clients.
	/// </summary>
	[Command(channel = 1)]
	public void CmdShardsApproachTarget(Vector3 position)
	{
		this.CallRpcShardsApproachTarget(position);
	}

    /// <summary>
    /// On each client, creates a marker at the position and points every listed shard at it.
    /// SetParent keeps the world position, and the marker then moves with this player. Its
    /// DeleteMeInTime lifetime is set to 10 s.
    /// </summary>
    [ClientRpc(channel = 1)]
    public void RpcShardsApproachTarget(Vector3 position)
    {
        try
        {
            GameObject gameObject = new GameObject("ShardTargetLocation");
            gameObject.transform.position = position;
            gameObject.transform.SetParent(base.transform);
            gameObject.AddComponent<DeleteMeInTime>().lifeTime = 10f;
            foreach (InnerStormProjectileLogic innerStormProjectileLogic in this.onlineProjectilesList)
            {
                if (innerStormProjectileLogic != null)
                {
                    innerStormProjectileLogic.ApproachTarget(gameObject.transform);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

	/// <summary>
	/// Server relay that rebroadcasts the release to all clients.
	/// </summary>
	[Command(channel = 1)]
	public void CmdShardsReleaseInDirection(Vector2 position)
	{
		this.CallRpcShardsReleaseInDirection(position);
	}

    [ClientRpc(channel = 1)]
    public void RpcShardsReleaseInDirection(Vector2 position)
    {
        try
        {
            // The client whose local player owns this slot skips the release; only other clients
            // apply it to their shard copies.
            if (GameSync.instance.localPlayerObj.PlayerSlot != this.PlayerSlot)
            {
                foreach (InnerStormProjectileLogic innerStormProjectileLogic in this.onlineProjectilesList)
                {
                    if (innerStormProjectileLogic != null)
                    {
                        innerStormProjectileLogic.ReleaseInDirection(position);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

	private void UNetVersion()
	{
	}

    /// <summary>
    /// Server-side dispatch for the spawn command. It reads the arguments in the order
    /// CallCmdSpawnSnowPuppet wrote them: slot, position, heal. Example: a slot of -1 goes out as
    /// the uint 4294967295 and casts back to -1.
    /// </summary>
    protected static void InvokeCmdCmdSpawnSnowPuppet(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSpawnSnowPuppet called on client.");
            return;
        }
        ((SnowdancerControls)obj).CmdSpawnSnowPuppet((int)reader.ReadPackedUInt32(), reader.ReadVector3(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Dispatches the approach command with its single Vector3, read as it was written.
    /// </summary>
    protected static void InvokeCmdCmdShardsApproachTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdShardsApproachTarget called on client.");
            return;
        }
        ((SnowdancerControls)obj).CmdShardsApproachTarget(reader.ReadVector3());
    }

    /// <summary>
    /// Dispatches the release command with its single Vector2.
    /// </summary>
    protected static void InvokeCmdCmdShardsReleaseInDirection(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdShardsReleaseInDirection called on client.");
            return;
        }
        ((SnowdancerControls)obj).CmdShardsReleaseInDirection(reader.ReadVector2());
    }

    /// <summary>
    /// Client entry for the spawn command. On a host (isServer) it runs the command directly, with
    /// no serialization. Otherwise it writes a leading short 0, the Command message type, the
    /// command id, this object's netId and the three arguments, then sends them on channel 1.
    /// </summary>
    public void CallCmdSpawnSnowPuppet(int ownerSlot, Vector3 position, int staminaHeal)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSpawnSnowPuppet called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdSpawnSnowPuppet(ownerSlot, position, staminaHeal);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)SnowdancerControls.kCmdCmdSpawnSnowPuppet);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)ownerSlot);
        networkWriter.Write(position);
        networkWriter.WritePackedUInt32((uint)staminaHeal);
        base.SendCommandInternal(networkWriter, 1, "CmdSpawnSnowPuppet");
    }

    /// <summary>
    /// Same pattern as CallCmdSpawnSnowPuppet, with one Vector3 argument.
    /// </summary>
    public void CallCmdShardsApproachTarget(Vector3 position)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdShardsApproachTarget called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdShardsApproachTarget(position);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)SnowdancerControls.kCmdCmdShardsApproachTarget);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(position);
        base.SendCommandInternal(networkWriter, 1, "CmdShardsApproachTarget");
    }

    /// <summary>
    /// Same pattern, with one Vector2 argument.
    /// </summary>
    public void CallCmdShardsReleaseInDirection(Vector2 position)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdShardsReleaseInDirection called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdShardsReleaseInDirection(position);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)SnowdancerControls.kCmdCmdShardsReleaseInDirection);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(position);
        base.SendCommandInternal(networkWriter, 1, "CmdShardsReleaseInDirection");
    }

    /// <summary>
    /// Client-side dispatch for the approach RPC. It refuses to run when no client is active.
    /// </summary>
    protected static void InvokeRpcRpcShardsApproachTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcShardsApproachTarget called on server.");
            return;
        }
        ((SnowdancerControls)obj).RpcShardsApproachTarget(reader.ReadVector3());
    }

    protected static void InvokeRpcRpcShardsReleaseInDirection(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcShardsReleaseInDirection called on server.");
            return;
        }
        ((SnowdancerControls)obj).RpcShardsReleaseInDirection(reader.ReadVector2());
    }

    /// <summary>
    /// Server-only broadcast that packs the Rpc message type, RPC id, netId and position and sends
    /// them on channel 1 through SendRPCInternal.
    /// </summary>
    public void CallRpcShardsApproachTarget(Vector3 position)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcShardsApproachTarget called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)SnowdancerControls.kRpcRpcShardsApproachTarget);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(position);
        this.SendRPCInternal(networkWriter, 1, "RpcShardsApproachTarget");
    }

    public void CallRpcShardsReleaseInDirection(Vector2 position)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcShardsReleaseInDirection called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)SnowdancerControls.kRpcRpcShardsReleaseInDirection);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(position);
        this.SendRPCInternal(networkWriter, 1, "RpcShardsReleaseInDirection");
    }

	/// <summary>
	/// Registers each command and RPC id with its invoker, so an incoming message carrying that id
	/// reaches the right static Invoke method.
	/// </summary>
	static SnowdancerControls()
	{
        SnowdancerControls.kCmdCmdSpawnSnowPuppet = -1950261318;
        NetworkBehaviour.RegisterCommandDelegate(typeof(SnowdancerControls), SnowdancerControls.kCmdCmdSpawnSnowPuppet, new NetworkBehaviour.CmdDelegate(SnowdancerControls.InvokeCmdCmdSpawnSnowPuppet));
        SnowdancerControls.kCmdCmdShardsApproachTarget = -230562874;
        NetworkBehaviour.RegisterCommandDelegate(typeof(SnowdancerControls), SnowdancerControls.kCmdCmdShardsApproachTarget, new NetworkBehaviour.CmdDelegate(SnowdancerControls.InvokeCmdCmdShardsApproachTarget));
        SnowdancerControls.kCmdCmdShardsReleaseInDirection = 137553728;
        NetworkBehaviour.RegisterCommandDelegate(typeof(SnowdancerControls), SnowdancerControls.kCmdCmdShardsReleaseInDirection, new NetworkBehaviour.CmdDelegate(SnowdancerControls.InvokeCmdCmdShardsReleaseInDirection));
        SnowdancerControls.kRpcRpcShardsApproachTarget = -1354907492;
        NetworkBehaviour.RegisterRpcDelegate(typeof(SnowdancerControls), SnowdancerControls.kRpcRpcShardsApproachTarget, new NetworkBehaviour.CmdDelegate(SnowdancerControls.InvokeRpcRpcShardsApproachTarget));
        SnowdancerControls.kRpcRpcShardsReleaseInDirection = -139957994;
        NetworkBehaviour.RegisterRpcDelegate(typeof(SnowdancerControls), SnowdancerControls.kRpcRpcShardsReleaseInDirection, new NetworkBehaviour.CmdDelegate(SnowdancerControls.InvokeRpcRpcShardsReleaseInDirection));
        NetworkCRC.RegisterBehaviour("SnowdancerControls", 0);
	}

    /// <summary>
    /// Adds no state of its own to synchronization and defers entirely to the base class.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return base.OnSerialize(writer, forceAll);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
