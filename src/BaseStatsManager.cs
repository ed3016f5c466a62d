/*
 * Tracks a creature's stats and handles its damage, healing, freezing, shield, death and revival,
 * both offline and in networked sessions. Awake scales non-player stats by difficulty, registers
 * remote-call handlers, and fills a static name-to-prefab table. The static spawn handlers use
 * that table so any peer can create a death effect from its name alone. Damage first decides from
 * the networking state whether this peer applies a hit or only forwards it, then reduces it by
 * defense and updates health, tracking, UI and effects; it may also freeze, stun or send Die.
 * Update runs down the timers those steps start: flash, charge tint, hurt stun, invulnerability
 * frames, shield window and freeze.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NodeCanvas;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Variables;
using UnityEngine.Networking;
/// <summary>
/// Kind of creature. PLAYER skips difficulty scaling, ENEMY and SPECIALENEMY are the only kinds
/// Damage can freeze, and SPECIALENEMY and BOSSENEMY feed extra damage counters on the attacking
/// player.
/// </summary>
public enum CreatureType
{
    ENEMY = 0,
    BOSSENEMY,
    PLAYER,
    SPECIALENEMY,
    FAMILIAR,
    MAX
}
/// <summary>
/// Expects a SpriteRenderer, either assigned or on the same object, because Awake reads its
/// material without a check.
/// </summary>
public class BaseStatsManager: MonoBehaviour
{
    /// <summary>
    /// Awake scales these attributes for non-players before calling DeriveStats, so derived values
    /// are built from the scaled numbers.
    /// </summary>
    public BaseStatData stats = new BaseStatData();
    public CreatureType creatureType;
    [HideInInspector]
    public EnemyHealthBar healthBar;
    public GameObject DamageImpactFX;
    public GameObject BlockImpactFX;
    public GameObject frozenFX;
    /// <summary>
    /// Update swaps this in while damageFlashing is set; normalMaterial, captured in Awake, is put
    /// back when the flash ends and on disable.
    /// </summary>
    public Material flashMaterial;
    public GameObject deathPwoof;
    public GameObject frozenExplosion;
    private Material normalMaterial;

    [SerializeField]
    private SpriteRenderer spriteRend;

    public AnimationCurve damageFlash;

    [SerializeField]
    private Animator animator;

    /// <summary>
    /// Seconds per cycle of the charge tint pulse; Update advances chargeCount by deltaTime divided
    /// by this.
    /// </summary>
    public float duration = 1;
    private BaseMovementManager bmm;

    public bool damageFlashing = false;
    private float damageFlashCount = 0;

    public AnimationCurve chargingFlash;
    private int chargeLevel = 0;
    public Color halfCharge;
    public Color fullCharge;
    private float chargeCount = 0;

    /// <summary>
    /// Setting the level to 0 also resets the tint to white, because Update only recolors while the
    /// level is above 0 and would otherwise leave the last tint in place.
    /// </summary>
    public int ChargeLevel
    {
        get
        {
            return chargeLevel;
        }
        set
        {
            chargeLevel = value;
            if (spriteRend && chargeLevel == 0)
            {
                spriteRend.color = Color.white;
            }
        }
    }

    [Range(0.0f, 1.0f)]
    public float stunResist = 0f;
    [Range(0.0f, 1.0f)]
    public float knockbackResist = 0f;
    public bool hardStunImmune = false;
    public bool isBoss = false;
    public bool isPlayer = false;
    private PlayerData pData;
    public GameObject deathSpawnObject;
    [HideInInspector]
    public int originalLayer = 0;

    public bool showHurt = false;
    public bool isHurt = false;
    private float hurtTimer = 0f;

    /// <summary>
    /// Seconds of invulnerability after a stunning hit, counted in Update from the moment Damage
    /// sets useIFrames.
    /// </summary>
    public float iFrameDuration = 0.50f;
    private float iFrameTimer = 0f;
    private bool useIFrames = false;

    /// <summary>
    /// Static table shared by every instance and keyed by prefab name, so a remote SpawnDeathPwoof
    /// call only needs to carry a string. If a different prefab arrives with a name that is already
    /// registered, it is logged and not stored.
    /// </summary>
    private static Dictionary<string, GameObject> registeredPwoofs = new Dictionary<string, GameObject>();

    public GameObject lastAttacker;

    /// <summary>
    /// Seconds left in the window opened by a hit on a shielded creature. UpdateShield counts it
    /// down to zero and then asks for the window to close.
    /// </summary>
    private float vulnerableTime;
    /// <summary>
    /// SyncVulnerable deactivates these objects while vulnerable and reactivates them otherwise.
    /// </summary>
    public List<GameObject> objectsToDisableWhenVulnerable = new List<GameObject>();
    private bool vulnerable = true;

    private GameObject frozenEffect;
    /// <summary>
    /// Rigidbody kinematic flag from before the first freeze; UnFreeze restores it for most
    /// creatures.
    /// </summary>
    private bool _previousKinematicState;
    /// <summary>
    /// Remaining freeze time. Freeze keeps the larger of this and the new duration, so a new freeze
    /// can extend it but never shorten it.
    /// </summary>
    private float freezeDuration;

    /// <summary>
    /// Blocks vulnerability broadcasts until StartShield or a received SyncVulnerable sets it.
    /// </summary>
    private bool shieldStarted = false;

    public bool fadeOnDeath = true;

    public bool useDeathAnim = true;

    /// <summary>
    /// Chooses between destroying and deactivating the object when the death animation ends. When
    /// there is no deathPwoof, Die itself destroys the object right after requesting loot.
    /// </summary>
    public bool destroyOnDeath = false;

    public bool allowEnergyCharge = true;

    /// <summary>
    /// Difficulty scaling runs before DeriveStats so derived values use the scaled attributes. The
    /// handlers registered here are static and find their target component from the GameObject they
    /// receive.
    /// </summary>
    private void Awake()
    {
        if (creatureType != CreatureType.PLAYER)
        {
            // Each scaled attribute is truncated to int. For example, with difficultyModifier 0.25
            // on HARD, strength 10 becomes (int)12.5 = 12.
            stats.agility = (int)GetDifficultyModifiedStat(stats.agility);
            stats.charisma = (int)GetDifficultyModifiedStat(stats.charisma);
            stats.endurance = (int)GetDifficultyModifiedStat(stats.endurance);
            stats.intellect = (int)GetDifficultyModifiedStat(stats.intellect);
            stats.strength = (int)GetDifficultyModifiedStat(stats.strength);
            stats.health = (int)GetDifficultyModifiedStat(stats.health);
            stats.baseSpeed = GetDifficultyModifiedStat(stats.baseSpeed);

            Blackboard blackboard = GetComponent<Blackboard>();
            if (blackboard)
            {
                // The blackboard aggro range is scaled the same way, but only if the blackboard
                // defines it.
                VariableData<float> aggroRangeData = blackboard.GetData<float>("aggroRange", false);
                if (aggroRangeData != null)
                {
                    aggroRangeData.SetValue(GetDifficultyModifiedStat(aggroRangeData.GetValue()));
                }
            }
        }
        RemoteCall.RegisterHandler<GameObject, bool>(RemoteCall.Key.BaseStatsManagerSyncVulnerable, SyncVulnerable);
        RemoteCall.RegisterHandler<GameObject>(RemoteCall.Key.BaseStatsManagerReviveFromAI, ReviveFromAIRemotely);
        RemoteCall.RegisterHandler<string, Vector2>(RemoteCall.Key.BaseStatsManagerSpawnDeathPwoof, SpawnDeathPwoof);
        if (deathPwoof != null)
        {
            if (registeredPwoofs.ContainsKey(deathPwoof.name))
            {
                if (registeredPwoofs[deathPwoof.name] != deathPwoof)
                {
                    Debug.LogError("Conflicting pwoof already registered for " + deathPwoof.name);
                }
            }
            else
            {
                registeredPwoofs[deathPwoof.name] = deathPwoof;
            }
        }
        // Missing freeze prefabs fall back to the shared defaults before the frozen explosion is
        // registered, so it can be spawned by name.
        if (!frozenExplosion)
        {
            frozenExplosion = ResourceLoader.Instance.freezeExplosionPrefab;
        }
        if (!frozenFX)
        {
            frozenFX = ResourceLoader.Instance.freezeFXPrefab;
        }
        if (frozenExplosion != null)
        {
            if (registeredPwoofs.ContainsKey(frozenExplosion.name))
            {
                if (registeredPwoofs[frozenExplosion.name] != frozenExplosion)
                {
                    Debug.LogError("Conflicting frozenExplosion already registered for " + frozenExplosion.name);
                }
            }
            else
            {
                registeredPwoofs[frozenExplosion.name] = frozenExplosion;
            }
        }
        originalLayer = this.gameObject.layer;

        if (!spriteRend)
        {
           spriteRend = GetComponent<SpriteRenderer>();
        }
        normalMaterial = spriteRend.material;
        if (!animator)
        {
            animator = GetComponent<Animator>();
        }
        if (animator)
        {
            animator.logWarnings = false;
        }
        bmm = GetComponent<BaseMovementManager>();

        // The first argument is whether the object is tagged Player. isPlayer is set from the same
        // tag, not from creatureType.
        stats.DeriveStats(tag == "Player", true);
        if (tag == "Player")
        {
            isPlayer = true;
        }
    }

    /// <summary>
    /// Acts only on networked enemies. On a client that is not also the server, an enemy whose
    /// NetworkIdentity is not client-side is destroyed. One that is client-side has its behaviour
    /// tree disabled and is reparented under the sync holder while the game waits for sync, or
    /// under the scene parent otherwise. On the server, the enemy is queued for spawning.
    /// </summary>
    private void Start()
    {
        bool isEnemy = creatureType != CreatureType.PLAYER;

        if (GameSync.instance != null)
        {
            NetworkIdentity networkIdentity = GetComponent<NetworkIdentity>();
            if (isEnemy && networkIdentity != null)
            {
                if (GameSync.IsClient() && !GameSync.IsServer() && !networkIdentity.isClient)
                {
                    Debug.Log("Enemy is born dead in client: " + gameObject.name);
                    Destroy(gameObject);
                }
                else if (GameSync.IsServer())
                {
                    Debug.Log("Spawning enemy in server: " + gameObject.name);
                    GameSync.instance.AddObjectToSpawnList(gameObject);
                }
                if (GameSync.IsClient() && !GameSync.IsServer() && networkIdentity.isClient)
                {
                    Debug.Log("Spawning enemy in client: " + gameObject.name);
                    BehaviourTreeOwner behaviourTreeOwner = GetComponent<BehaviourTreeOwner>();
                    if (behaviourTreeOwner != null)
                    {
                        behaviourTreeOwner.enabled = false;
                    }
                    if (GameManager.waitingForSync)
                    {
                        transform.SetParent(GameSync.instance.spawnedObjectsHolder);
                    }
                    else
                    {
                        transform.SetParent(SceneParent.InstanceTransform);
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (frozenEffect != null)
        {
            Destroy(frozenEffect);
        }
    }

    /// <summary>
    /// EASY multiplies by 1 minus difficultyModifier, HARD by 1 plus it, and NORMAL or any other
    /// value leaves the stat unchanged. For example, a modifier of 0.2 turns 100 into 80 on EASY
    /// and 120 on HARD.
    /// </summary>
    private float GetDifficultyModifiedStat(float stat)
    {
        Difficulty difficulty = SettingsManager.GetDifficulty();
        switch (difficulty)
        {
            case Difficulty.EASY:
                stat *= 1.0f - stats.difficultyModifier;
                break;
            case Difficulty.NORMAL:
                break;
            case Difficulty.HARD:
                stat *= 1.0f + stats.difficultyModifier;
                break;
        }

        return stat;
    }

    /// <summary>
    /// Damage calls this for negative amounts, so negating the amount adds health; any upper cap
    /// depends on the Health setter.
    /// </summary>
    private void Heal(DamageInfo damageInfo)
    {
        stats.Health += damageInfo.damageData.damageAmount * -1;
        if (healthBar)
        {
            healthBar.UpdateHealthBar(stats.Health, stats.MaxHealth);
        }
    }
    /// <summary>
    /// The steps run in this order: network routing decides whether this peer applies the hit, then
    /// the dead, heal and invulnerability checks, then defense reduction, health, tracking, effects
    /// and stun, and knockback last.
    /// </summary>
    private void Damage(DamageInfo damageInfo)
    {
        // Creatures take no damage at all in camp or village.
        if (GameManager.IsInCamp || GameManager.IsInVillage)
        {
            return;
        }

        // Only hits that originate locally are tested against the shield; a blocked hit stops here
        // on this peer.
        bool fromServer = damageInfo.damageData.fromServer;
        if (!fromServer)
        {
            bool isBlocking = CheckForShieldBlock(damageInfo);
            if (isBlocking)
            {
                return;
            }
        }

        // For networked objects, a hit is applied by the peer that owns it and forwarded through
        // the local player object. When the server's copy comes back, that owning peer ignores it
        // and the other peers apply it.
        NetworkIdentity networkIdentity = GetComponent<NetworkIdentity>();
        if (GameSync.instance != null && networkIdentity != null)
        {
            PlayerControls playerControls = GetComponent<PlayerControls>();
            // For players, ownership is the player's slot, which is playerNumber minus 1. Only the
            // owning peer applies and forwards a local hit; the other peers wait for the server
            // copy.
            if (creatureType == CreatureType.PLAYER && playerControls != null)
            {
                if (!fromServer)
                {
                    if (playerControls.pData.playerNumber - 1 == GameSync.instance.localPlayerSlot)
                    {
                        GameSync.instance.localPlayerObj.PropagateLocalDamage(damageInfo.damageData, networkIdentity);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    if (playerControls.pData.playerNumber - 1 == GameSync.instance.localPlayerSlot)
                    {
                        return;
                    }
                    else
                    {
                        Debug.Log("Applying received damage to player " + GameSync.instance.localPlayerSlot);
                    }
                }
            }
            else
            {
                // For other creatures, ownership is the attacker's slot, so the peer whose player
                // dealt the hit applies it.
                if (!fromServer)
                {
                    if (damageInfo.damageData.damageSourcePlayerSlot == GameSync.instance.localPlayerSlot)
                    {
                        GameSync.instance.localPlayerObj.PropagateLocalDamage(damageInfo.damageData, networkIdentity);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    if (damageInfo.damageData.damageSourcePlayerSlot == GameSync.instance.localPlayerSlot)
                    {
                        return;
                    }
                }
            }
        }
        else if(GameSync.instance != null)
        {
            LavaGiantControls lavaGianParent = transform.parent.GetComponentInParent<LavaGiantControls>();
            if(lavaGianParent != null)
            {
                if(!fromServer)
                {
                    if (damageInfo.damageData.damageSourcePlayerSlot == GameSync.instance.localPlayerSlot)
                    {
                        lavaGianParent.PropagateKneeDamage(damageInfo);
                    }
                    return;
                }
            }
        }
        if (stats.dead)
        {
            return;
        }

        // Negative amounts heal and return, skipping everything below, including knockback.
        if (damageInfo.damageData.damageAmount < 0)
        {
            Heal(damageInfo);
            return;
        }

        if (damageInfo.damageData.damageAmount > 0)
        {
            // Invulnerability, invincibility or a protecting charge blocks the hit unless the hit
            // ignores i-frames. A protecting charge is used up by the hit it blocks.
            bool shouldIgnoreDamage = isInvulnerable || stats.isInvincible;
            shouldIgnoreDamage |= (protectingCharge != null);

            if (shouldIgnoreDamage && !damageInfo.damageData.ignoreIFrames)
            {
                if (protectingCharge != null)
                {
                    protectingCharge = null;
                }
                SpawnBlockFX(damageInfo.damageData.impactPosition);
                return;
            }
        }
        if (animator)
        {
            animator.speed = 1;
        }

        // Active effects and skills react before defense reduces the damage, and they receive the
        // same DamageInfo.
        if (bmm)
        {
            for (int i = 0; i < bmm.activeEffects.Count; i++)
            {
                if (bmm.activeEffects[i] != null)
                {
                    bmm.activeEffects[i].ActivateOnDefense(bmm, damageInfo);
                }
            }
            for (int i = 0; i < bmm.activeSkills.Count; i++)
            {
                if (bmm.activeSkills[i] != null)
                {
                    bmm.activeSkills[i].ActivateOnDefense(bmm, damageInfo);
                }
            }
        }

        // A fifth of the defense for this damage type is subtracted, but the result is at least 1
        // and at least a tenth of the raw hit. For example, defense 50 and a hit of 30 give 30 -
        // 10 = 20. A hit of 200 against defense 2000 gives max(-200, 1, 20) = 20.
        int damageReduction = (int)(stats.GetDef(damageInfo.damageData.type) * 0.2f);

        int oldHealth = stats.Health;
        int pureDamage = damageInfo.damageData.damageAmount;

        if (pureDamage > 0)
        {
            pureDamage = Mathf.Max(pureDamage - damageReduction, 1, (int)(0.1f * pureDamage));
        }

        // Health is clamped to 0..MaxHealth, so the differences tracked below count health
        // actually lost, not raw damage.
        stats.Health = Mathf.Clamp(stats.Health - pureDamage, 0, stats.MaxHealth);

        if (creatureType == CreatureType.PLAYER)
        {
            PlayerControls playerControls = GetComponent<PlayerControls>();
            pData = playerControls.pData;
            if (pData != null)
            {
                pData.trackingInfo.damageTaken += oldHealth - stats.Health;
            }
        }
        else
        {
            var playerControls = damageInfo.SourcePlayerControls;
            if (playerControls)
            {
                playerControls.pData.trackingInfo.damageInflicted += oldHealth - stats.Health;
                switch (creatureType)
                {
                    case CreatureType.SPECIALENEMY:
                        playerControls.pData.trackingInfo.specialDamageInflicted += oldHealth - stats.Health;
                        break;
                    case CreatureType.BOSSENEMY:
                        playerControls.pData.trackingInfo.bossDamageInflicted += oldHealth - stats.Health;
                        break;
                }
            }
        }

        if (pureDamage > 0)
        {
            if (animator)
            {
                animator.SetTrigger("Damaged");
            }

            var playerControls = damageInfo.SourcePlayerControls;
            if (playerControls != null)
            {
                lastAttacker = playerControls.gameObject;
            }

            // Restarts the flash; Update switches to flashMaterial on the next frame and back
            // again when the flash ends.
            damageFlashing = true;
            damageFlashCount = 0;
            if (spriteRend)
            {
                spriteRend.material = normalMaterial;
            }

            // Stops movement on creatures that have a movement manager.
            if (bmm)
            {
                GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            }

            BasicEnemyAI basicEnemyAI = GetComponent<BasicEnemyAI>();
            if (basicEnemyAI != null)
            {
                basicEnemyAI.OnAggro(lastAttacker);
            }

            // A hit that deals damage opens a shielded creature's vulnerability window.
            DropShield();

            GameObject impactGO = ResourceLoader.Instance.GetPooledResource(DamageImpactFX);
            impactGO.transform.position = damageInfo.damageData.impactPosition;
            impactGO.transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0.0f, 1.0f));
            impactGO.transform.parent = SceneParent.InstanceTransform;

            if (isBoss)
            {
                UIManager.UpdateBossHealthBar((float)stats.Health / (float)stats.MaxHealth);
            }
            else if (healthBar)
            {
                healthBar.UpdateHealthBar(stats.Health, stats.MaxHealth);
            }

            // Stun length is the larger of stunDuration and hurtPauseDuration, reduced by
            // stunResist, or by half of it for freezing hits. For example, with stun 2, pause 1
            // and resist 0.4, a normal hit gives 0.6 * 2 = 1.2 s and a freezing hit gives 0.8 * 2
            // = 1.6 s.
            float preventableStunDuration = (1.0f - (damageInfo.damageData.isFreezing ? stunResist / 2.0f : stunResist)) * Mathf.Max(damageInfo.damageData.stunDuration, damageInfo.damageData.hurtPauseDuration);
            // Only ENEMY and SPECIALENEMY creatures freeze.
            if (preventableStunDuration > 0 && damageInfo.damageData.isFreezing && (creatureType == CreatureType.ENEMY || creatureType == CreatureType.SPECIALENEMY))
            {
                if (!stats.dead)
                {
                    Freeze(preventableStunDuration);
                }
            }

            // Death is sent as a message, so Die on this component runs along with any other
            // receiver. For non-players, the final hit is credited to the attacking player.
            if (stats.Health <= 0)
            {
                if (bmm && bmm.abm)
                {
                    bmm.abm.Play("death");
                }
                SendMessage("Die", damageInfo);

                if (creatureType != CreatureType.PLAYER && playerControls != null)
                {
                    playerControls.pData.trackingInfo.finalHits++;
                }
            }
            else if (bmm == null || bmm.chargeCollider == null || bmm.chargeCollider.activeInHierarchy == false)
            {
                if (!damageInfo.damageData.isFreezing)
                {
                    UnFreeze();
                }
                if (preventableStunDuration > 0)
                {
                    // The same hit starts the hurt timer and the i-frames. Update releases
                    // movement when hurtTimer runs out and clears isInvulnerable after
                    // iFrameDuration.
                    hurtTimer = preventableStunDuration;
                    useIFrames = true;
                    isInvulnerable = true;

                    isHurt = true;
                    if (animator && !animator.GetBool("Dead"))
                    {
                        animator.SetBool("HurtStop", false);
                        animator.SetBool("HurtPause", true);
                        animator.SetFloat("HurtTime", hurtTimer);
                        animator.SetTrigger("Hurt");
                    }
                    if (bmm)
                    {
                        if (bmm.abm)
                        {
                            bmm.abm.Play("hurt");
                        }
                        // The skill in progress is cancelled and removed from the active list.
                        if (bmm.currentSkill)
                        {
                            bmm.activeSkills.RemoveAll(a => a.id == bmm.currentSkill.id);
                            bmm.currentSkill.DeactivateSkill(bmm, null);
                        }
                        if (bmm.currentSkillData != null && bmm.currentSkillData.skillInfo != null)
                        {
                            bmm.currentSkillData.skillInfo.DeactivateSkill(bmm, null);
                        }
                        bmm.MovementInput = Vector2.zero;
                        bmm.allowMovement = false;
                        bmm.allowDirectionChange = false;
                    }
                }
            }
        }

        // Knockback is sent even when defense reduced the damage, scaled by knockbackResist.
        // Objects on the Player layer that this hit killed get zero force.
        if (damageInfo.damageData.knockbackAmount != 0)
        {
            Vector2 knockbackForce = damageInfo.damageData.knockbackForce;
            if (LayerMask.LayerToName(gameObject.layer) == "Player" && stats.Health <= 0)
            {
                knockbackForce = Vector2.zero;
            }
            gameObject.SendMessage("Knockback", knockbackForce * (1.0f - knockbackResist), SendMessageOptions.DontRequireReceiver);
        }

        // When logThisChar is set, the editor pauses after each hit.
        if (bmm && bmm.logThisChar)
        {
            Debug.Log("Damage complete!");
            Debug.Break();
        }
    }

    private void SpawnBlockFX(Vector2 position)
    {
        if (BlockImpactFX)
        {
            GameObject blockGO = (GameObject)UnityEngine.Object.Instantiate(BlockImpactFX, position, Quaternion.Euler(0, 0, UnityEngine.Random.Range(0.0f, 1.0f)));
            blockGO.transform.parent = SceneParent.InstanceTransform;
        }
    }

    /// <summary>
    /// Opens the window only if it is currently closed, so further hits do not refresh the 3
    /// seconds while the window is open.
    /// </summary>
    private void DropShield()
    {
        if (isShielded)
        {
            if (!vulnerable)
            {
                vulnerableTime = 3f;
                Vulnerable = true;
            }
        }
    }

    /// <summary>
    /// The window does not count down while the creature is frozen.
    /// </summary>
    private void UpdateShield()
    {
        if (!Frozen && isShielded)
        {
            if (vulnerableTime > 0)
            {
                vulnerableTime = Mathf.Max(0.0f, vulnerableTime - Time.deltaTime);
                if (vulnerableTime == 0)
                {
                    Vulnerable = false;
                }
            }
        }
    }

    [SerializeField]
    private bool isShielded = false;

    /// <summary>
    /// Facing is snapped to the dominant axis of the animator's MoveX/MoveY values. The hit is
    /// blocked when its source lies in front: the two dot tests against facing*2 plus or minus the
    /// side vector cover a wide front arc. For example, facing right (1,0) gives a side vector of
    /// (0,1). A source at (1,3) gives dots 5 and -1 and is blocked; a source at (-1,0) gives -2 and
    /// -2 and is not.
    /// </summary>
    private bool CheckForShieldBlock(DamageInfo damageInfo)
    {
        if (isShielded && !damageInfo.damageData.ignoreShields && !Vulnerable)
        {
            Vector2 playerDir = new Vector2(animator.GetFloat("MoveX"), animator.GetFloat("MoveY"));
            if (Mathf.Abs(playerDir.x) > Mathf.Abs(playerDir.y))
            {
                playerDir = new Vector2(playerDir.x, 0).normalized;
            }
            else
            {
                playerDir = new Vector2(0, playerDir.y).normalized;
            }
            Vector2 playerPos = transform.position;
            playerPos -= playerDir * 0.01f;
            var damageDir = damageInfo.damageData.sourcePos - playerPos;

            Vector2 left;
            left = new Vector2(-playerDir.y, playerDir.x);
            if (Vector2.Dot(damageDir, playerDir * 2 + left) > 0 || Vector2.Dot(damageDir, playerDir * 2 - left) > 0)
            {
                SpawnBlockFX(playerPos);
                // A blocked hit pushes the shield bearer away from the source, and Damage stops
                // there.
                bmm.ApplyForceOverTime(25, -damageDir.normalized, 0.1f);
                return true;
            }
        }
        return false;
    }

    public bool isInvulnerable=false;
    public SongweaverChargeProtection protectingCharge = null;

    /// <summary>
    /// The kinematic flag is saved only on entry, so a refreeze keeps the value from before the
    /// first freeze. The effect object is created once and parented at this object's origin.
    /// </summary>
    private void Freeze(float newDuration)
    {
        if (!Frozen)
        {
            _previousKinematicState = GetComponent<Rigidbody2D>().isKinematic;
        }
        Frozen = true;
        freezeDuration = Mathf.Max(freezeDuration, newDuration);
        GetComponent<Rigidbody2D>().isKinematic = true;

        if (frozenEffect == null && frozenFX != null && !stats.dead)
        {
            frozenEffect = Instantiate(frozenFX);
            frozenEffect.transform.SetParent(transform);
            frozenEffect.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Destroys any effect first, whether or not the creature is frozen. Creatures whose name
    /// contains that text take their kinematic flag from the vulnerability state, as SyncVulnerable
    /// sets it, instead of from the saved value.
    /// </summary>
    private void UnFreeze()
    {
        Destroy(frozenEffect);
        frozenEffect = null;

        if (!Frozen)
        {
            return;
        }
        Frozen = false;
        if ((creatureType == CreatureType.ENEMY || creatureType == CreatureType.SPECIALENEMY) && name.Contains("Shieldo"))
        {
            GetComponent<Rigidbody2D>().isKinematic = vulnerable;
        }
        else
        {
            GetComponent<Rigidbody2D>().isKinematic = _previousKinematicState;
        }
    }

    /// <summary>
    /// freezeDuration keeps falling below zero while unfrozen, so the Max in Freeze simply takes
    /// the new duration on the next freeze.
    /// </summary>
    private void UpdateFreeze()
    {
        freezeDuration -= Time.deltaTime;
        if (Frozen && freezeDuration <= 0)
        {
            UnFreeze();
        }
    }

    public bool Frozen
    {
        get;
        private set;
    }

    /// <summary>
    /// The setter does not write the field here. On the server or offline, once the shield has
    /// started and the value differs, it sends SyncVulnerable, whose handler writes the field on
    /// each receiver.
    /// </summary>
    public bool Vulnerable
    {
        get
        {
            return vulnerable;
        }
        private set
        {
            if (isShielded && vulnerable != value && GameSync.IsServerOrOffline() && shieldStarted)
            {
                RemoteCall.Send<GameObject, bool>(SyncVulnerable, gameObject, value);
            }
        }
    }

    /// <summary>
    /// Applies the state to the named object: animator flag, kinematic body while vulnerable, and
    /// shield parts hidden while vulnerable. It also marks the shield as started so later changes
    /// can be sent.
    /// </summary>
    static private void SyncVulnerable(GameObject go, bool value)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("vulnerable: " + value);
        }
        BaseStatsManager bsm = go.GetComponent<BaseStatsManager>();
        bsm.shieldStarted = true;
        bsm.vulnerable = value;
        bsm.animator.SetBool("Vulnerable", bsm.vulnerable);
        bsm.GetComponent<Rigidbody2D>().isKinematic = bsm.vulnerable;
        foreach (GameObject gameObject in bsm.objectsToDisableWhenVulnerable)
        {
            gameObject.SetActive(!bsm.vulnerable);
        }
    }

    /// <summary>
    /// Sends the starting state, which is vulnerable only if a window is already open.
    /// </summary>
    public void StartShield()
    {
        shieldStarted = true;
        Vulnerable = (vulnerableTime > 0);
    }

    public void OnHurtAnimFinished()
    {
    }

    /// <summary>
    /// Spends a revive only when at least one remains.
    /// </summary>
    private void ReviveTrigger()
    {
        if (stats.revivesRemaining <= 0)
        {
            return;
        }
        Revive(true);
    }

    public void Revive()
    {
        Revive(false);
    }

    /// <summary>
    /// Restores half of MaxHealth with integer division, so 101 gives 50. For players it also
    /// undoes the totem, trigger collider and kinematic state that Die set up.
    /// </summary>
    public void Revive(bool useRevives)
    {
        stats.dead = false;

        if (useRevives)
        {
            stats.revivesRemaining--;
        }
        PlayerControls pc = GetComponent<PlayerControls>();
        if (pc)
        {
            GetComponent<CircleCollider2D>().isTrigger = false;
            GetComponent<Rigidbody2D>().isKinematic = false;
            pc.SetTotem(false);

            pc.allowMovement = true;
            pc.allowDirectionChange = true;
            pc.allowFacingChange = true;
        }
            
        stats.Health = stats.MaxHealth/2;
        animator.SetTrigger("Revive");

        UIManager.UpdateTotemPointers();

        UIManager.UpdatePlayerPortraits();
    }

    /// <summary>
    /// Offline, or for networked objects, the revive goes through the remote call. Children of a
    /// LavaGiantControls without a NetworkIdentity ask their parent instead.
    /// </summary>
    public void ReviveFromAI()
    {
        if (GameSync.instance == null || GetComponent<NetworkIdentity>() != null)
        {
            RemoteCall.Send(ReviveFromAIRemotely, gameObject);
        }
        else
        {
            LavaGiantControls lavaGianParent = transform.parent.GetComponentInParent<LavaGiantControls>();
            if (lavaGianParent != null)
            {
                lavaGianParent.ReviveKnees();
            }
        }
    }

    /// <summary>
    /// Restores full health, the original layer, the collider and the active state, but only if the
    /// object is dead.
    /// </summary>
    static private void ReviveFromAIRemotely(GameObject go)
    {
        BaseStatsManager bsm = go.GetComponent<BaseStatsManager>();
        if (bsm != null && bsm.stats.dead)
        {
            bsm.stats.Health = bsm.stats.MaxHealth;
            bsm.stats.dead = false;
            bsm.gameObject.layer = bsm.originalLayer;
            bsm.GetComponent<Collider2D>().enabled = true;
            if (bsm.animator)
            {
                bsm.animator.SetBool("Dead", false);
            }
            bsm.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns at once if already dead, so repeated death messages run only once. Health is zeroed
    /// and sent to the bar before the dead flag is set.
    /// </summary>
    private void Die(DamageInfo damageInfo = null)
    {
        if (stats.dead)
        {
            return;
        }
        stats.Health = 0;

        if (healthBar != null)
        {
            healthBar.UpdateHealthBar(stats.Health, stats.MaxHealth);
        }

        // For networked objects, the death is sent through the local player object; a null
        // damageInfo sends a default DamageData.
        if (GameSync.instance != null && GetComponent<NetworkIdentity>() != null)
        {
            if (GameSync.instance.localPlayerObj != null)
            {
                GameSync.instance.localPlayerObj.CallCmdSyncDeath(
                    gameObject, damageInfo == null ? default(DamageData) : damageInfo.damageData
                );
            }
            else
            {
                Debug.LogError("Cannot sync death - GameSync.instance.localPlayerObj is null!");
            }
        }

        if (animator)
        {
            animator.speed = 1;
        }

        stats.dead = true;

        if (bmm && bmm.chargeCollider)
        {
            bmm.DisableChargeCollider();
        }

        PlayerControls playerControls = GetComponent<PlayerControls>();
        if (playerControls)
        {
            playerControls.pData.trackingInfo.deaths++;
            PlayerManager.CheckIsEveryoneIsDead();
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;

            UIManager.UpdateTotemPointers();

            UIManager.UpdatePlayerPortraits();
        }

        if (bmm)
        {
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            // Every pooled skill object is hidden.
            foreach (KeyValuePair<string, List<GameObject>> obj in bmm.skillObjPool)
            {
                for (int i = 0; i < obj.Value.Count; i++)
                {
                    if (obj.Value[i] != null)
                    {
                        obj.Value[i].SetActive(false);
                    }
                }
            }
        }

        if (animator)
        {
            animator.SetBool("HitPause", false);
            animator.SetBool("HurtPause", false);
            animator.speed = 1;
            // The Die trigger is skipped while frozen, because the frozen branch below destroys
            // the object instead.
            if (useDeathAnim)
            {
                animator.ResetTrigger("Revive");
                animator.SetBool("Dead", true);
                if (!Frozen)
                {
                    animator.SetTrigger("Die");
                }
            }
        }

        // AI enemies stop their logic and move to the Tornado layer; ReviveFromAIRemotely restores
        // originalLayer.
        BasicEnemyAI basicEnemyAI = GetComponent<BasicEnemyAI>();
        if (basicEnemyAI)
        {
            basicEnemyAI.enabled = false;
            gameObject.layer = LayerMask.NameToLayer("Tornado");

            NodeCanvas.GraphOwner graphOwner = GetComponent<NodeCanvas.GraphOwner>();
             if(graphOwner)
            {
                graphOwner.enabled = false;
            }
        }

        if (creatureType == CreatureType.FAMILIAR)
        {
            FamiliarManager.Instance.familiarDied();
        }

        PlayerControls pc = GetComponent<PlayerControls>();
        if (pc)
        {
            pc.SetTotem(true);
            GetComponent<CircleCollider2D>().isTrigger = true;
            GetComponent<Rigidbody2D>().isKinematic = true;
        }

        // A frozen death requests loot, spawns the frozen explosion, and destroys the object
        // immediately.
        if (Frozen)
        {
            FrozenExplosion();
            Destroy(gameObject);
            return;
        }

        if (frozenEffect != null)
        {
            Destroy(frozenEffect);
        }

        // With no death effect and destroyOnDeath set, loot is requested and the object destroyed
        // now. Otherwise removal waits for LootSpawnFinished or OnDeathAnimFinished.
        if (deathPwoof == null && destroyOnDeath)
        {
            SendMessage("SpawnLoot", SendMessageOptions.DontRequireReceiver);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Loot is requested on every peer that calls this, but only the server or an offline game
    /// broadcasts the effect by prefab name.
    /// </summary>
    public void DeathPwoof()
    {
        SendMessage("SpawnLoot", SendMessageOptions.DontRequireReceiver);
        if (GameSync.IsServerOrOffline() && deathPwoof != null)
        {
            RemoteCall.Send<string, Vector2>(SpawnDeathPwoof, deathPwoof.name, transform.position);
        }
    }

    public void FrozenExplosion()
    {
        SendMessage("SpawnLoot", SendMessageOptions.DontRequireReceiver);
        if (GameSync.IsServerOrOffline() && frozenExplosion != null)
        {
            RemoteCall.Send<string, Vector2>(SpawnDeathPwoof, frozenExplosion.name, transform.position);
        }
    }

    /// <summary>
    /// Unknown names are ignored, so the prefab must have been registered on this peer by some
    /// instance's Awake.
    /// </summary>
    static public void SpawnDeathPwoof(string pwoofName, Vector2 position)
    {
        if (registeredPwoofs.ContainsKey(pwoofName))
        {
            var pwoofGO = Instantiate(registeredPwoofs[pwoofName], position, Quaternion.identity) as GameObject;
            pwoofGO.transform.parent = SceneParent.InstanceTransform;
        }
    }

    static public void SpawnFrozenExplosion(string pwoofName, Vector2 position)
    {
        if (registeredPwoofs.ContainsKey(pwoofName))
        {
            var pwoofGO = Instantiate(registeredPwoofs[pwoofName], position, Quaternion.identity) as GameObject;
            pwoofGO.transform.parent = SceneParent.InstanceTransform;
        }
    }

    /// <summary>
    /// Destroys only objects that have a death effect; the others were already removed in Die or
    /// wait for the death animation.
    /// </summary>
    public void LootSpawnFinished()
    {
        if (deathPwoof != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Waits a frame if the Death state is already playing, then five seconds. It then lowers
    /// sprite alpha from 1 to 0 at one unit per second, fades the shadow by the same amount each
    /// frame, and destroys the object.
    /// </summary>
    IEnumerator DeathFade()
    {
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Death"))
        {
            yield return null;
        }
        yield return new WaitForSeconds(5);
        if (isBoss)
        {
            UIManager.SetBossHealthBarVisible(false);
        }
        spriteRend.color = new Color(1f, 1f, 1f, 0);
        float alpha = 1;
        while (alpha > 0)
        {
            alpha -= Time.deltaTime;
            if (spriteRend)
            {
                spriteRend.color = new Color(spriteRend.color.r, spriteRend.color.g, spriteRend.color.b, alpha);
            }
            if (bmm && bmm.shadow)
            {
                bmm.shadow.color = new Color(bmm.shadow.color.r, bmm.shadow.color.g, bmm.shadow.color.b, bmm.shadow.color.a - Time.deltaTime);
            }
            yield return null;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Disables the collider and spawns deathSpawnObject, which must be assigned, then destroys or
    /// deactivates the object according to destroyOnDeath.
    /// </summary>
    public void OnDeathAnimFinished()
    {
        if (isBoss)
        {
            UIManager.SetBossHealthBarVisible(false);
        }

        GetComponent<Collider2D>().enabled = false;
        var deathGO = Instantiate(deathSpawnObject, transform.position, Quaternion.identity) as GameObject;
        deathGO.transform.parent = SceneParent.InstanceTransform;

        if (destroyOnDeath)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Energy regenerates in fractions that build up in energyCharge, and whole units move into
    /// stats.Energy. For example, a rate of 0.5 with MaxEnergy 100 gives 5 per second, about 0.083
    /// per frame at 60 fps, so one unit lands after about 12 frames. Any fraction past the whole
    /// unit is dropped when the counter resets.
    /// </summary>
    private void Update()
    {
        if (allowEnergyCharge && PlayerManager.GetGlobalInputAccess() == InputAccess.AllowAll)
        {
            energyCharge += Time.deltaTime * stats.EnergyRecoveryRate * stats.MaxEnergy * 0.1f;
            if (energyCharge >= 1.0f || energyCharge <= -1.0f)
            {
                stats.Energy += (int)energyCharge;
                energyCharge = 0f;
            }
        }

        if (damageFlashing)
        {
            // The flash lasts about 0.105 s: the counter gains 1 per 0.35 s and stops at 0.3.
            damageFlashCount += Time.deltaTime / 0.35f;
            if (damageFlashCount > 0.3f)
            {
                damageFlashCount = 0.3f;
                damageFlashing = false;
                spriteRend.material = normalMaterial;
            }
            else if (spriteRend.material != flashMaterial)
            {
                spriteRend.material = flashMaterial;
            }
        }

        // The tint pulses from white toward halfCharge at level 1 or fullCharge at level 2,
        // following chargingFlash over each cycle of duration seconds. Levels above 2 pulse toward
        // white.
        if (chargeLevel > 0)
        {
            Color desiredColor = Color.white;
            if (chargeLevel == 1)
            {
                desiredColor = halfCharge;
            }
            else if (chargeLevel == 2)
            {
                desiredColor = fullCharge;
            }
            chargeCount += Time.deltaTime / duration;
            if (chargeCount >= 1.0f)
            {
                chargeCount = 0;
            }
            else
            {
                spriteRend.color = Color.Lerp(Color.white, desiredColor, chargingFlash.Evaluate(chargeCount));
            }
        }

        if (isHurt)
        {
            hurtTimer -= Time.deltaTime;

            // When the stun ends, any freeze ends too, and the animator and movement manager are
            // released.
            if (hurtTimer < 0)
            {
                UnFreeze();
                isHurt = false;
                if (animator)
                {
                    animator.SetBool("HurtStop", true);
                    animator.SetBool("HurtPause", false);
                }
                if (bmm)
                {
                    bmm.allowMovement = true;
                    bmm.allowDirectionChange = true;
                }
            }
        }
        // isInvulnerable is forced on every frame until iFrameTimer passes iFrameDuration, then
        // cleared along with the timer.
        if (useIFrames)
        {
            isInvulnerable = true;
            iFrameTimer += Time.deltaTime;
            if (iFrameTimer > iFrameDuration)
            {
                useIFrames = false;
                iFrameTimer = 0;
                isInvulnerable = false;
            }
        }

        // The shield window and the freeze timer advance last, once per frame.
        UpdateShield();
        UpdateFreeze();
    }

    /// <summary>
    /// hardStunImmune only suppresses the Stun trigger.
    /// </summary>
    private void Stun()
    {
        if (!hardStunImmune)
        {
            animator.SetTrigger("Stun");
        }
    }

    private void OnDisable()
    {
        spriteRend.material = normalMaterial;
    }

    /// <summary>
    /// Carries fractional energy between frames for Update.
    /// </summary>
    private float energyCharge = 0f;
}
