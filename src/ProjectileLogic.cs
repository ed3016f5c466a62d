/*
 * Moves a fired projectile, spins and scales it, and ends it when its lifetime runs out or it hits
 * something. On a hit in the damage mask it sends a Damage message, adds buffs and may destroy
 * itself. ShootProjectile must run before any hit counts, because it sets dInfo. It also tells the
 * other clients to spawn a copy, and those copies arrive with fromServer set. Pause and unpause
 * events from GameManager freeze the rigidbody and later restore it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ProjectileLogic : MonoBehaviour
{
    public enum ProjectileType
    {
        Player,
        Enemy,
    }

    public enum ProjectileRef
    {
        RITUALIST_PROJECTILE,
        RITUALIST_CONTROLLABLE_PROJECTILE,
        RITUALIST_PENETRATING_PROJ,
        RITUALIST_VOIDPULL,
        RITUALIST_VOIDPULL_LARGE,
        RITUALIST_VOIDPULL_TELEPORT,
        RITUALIST_SHADOWWAVE,
        RITUALIST_SHADOWWAVE_PENETRATE,
        RITUALIST_FLAME,
        RITUALIST_HOMING_PROJECTILE,
        DRUID_LEAF_BARRAGE,
        DRUID_LEAF_BLAST,
        SPELLBLADE_TORNADO,
        SPELLBLADE_TORNADO_VACUUM,
        SUNCULTIST_HOMING_CHAKRAM,
        SUNCULTIST_ORBIT_CHAKRAM,
        SUNCULTIST_ENEMY_CHAKRAM,
        SUNCULTIST_FIREBALL,
        SUNCULTIST_SOLAR_PRAYER,
        SUNCULTIST_METEOR_SHOWER,
        LOBBER_PROJECTILE,
        ENEMY_FLAME,
        ENEMY_FIREBALL,
        LAVAGIANT_FIREBALL,
        SUNCULTIST_HOMING_CHAKRAM_FLAME,
        SNOWSPIRIIT_COMET,
        SNOWDANCER_STORMSHARD,
        YETI_ICESHARD,
        SNOWDANCER_ICYSURFACE,
        ASHUR_ATTACK_PROJECTILE,
        FAMILIAR_YETI_ICESHARD,
    }

    protected BaseMovementManager source;

    public DamageInfo dInfo;

    public GameObject spriteChild;

    protected List<BuffData> buffDataList = new List<BuffData>();

    public float speed = 200;
    public float bulletLifeTime = 1;
    public float minScale = 1;
    public float maxScale = 2;

    public bool destroyOnCollide = true;
    public bool destroyOnFinished = true;
    public GameObject particles;

    public ProjectileType projectileType;

    public GameObject impactFX;
    public GameObject expireFX;
    public GameObject prefabToSpawn;
    public bool scaleOverTime;
    /// <summary>
    /// Seconds since firing or since an orbit reset; it is compared against bulletLifeTime and
    /// drives the scaling.
    /// </summary>
    protected float t;
    protected string layerName;

    public LayerMask damageLayerMask;
    public LayerMask collisionLayerMask;
    public float destroyDelay;
    public int playerOwnerSlot = -1;

    public AudioBankManager abm;

    /// <summary>
    /// Velocity saved at pause so that unpausing can give it back.
    /// </summary>
    Vector2 storedVelocity = Vector2.zero;
    /// <summary>
    /// Guards DestroyProjectile so that effects and the spawned prefab happen only once.
    /// </summary>
    protected bool isBeingDestroyed = false;
    public ProjectileRef projectileRef;

    /// <summary>
    /// True on copies spawned from network data; such copies do not broadcast again when fired.
    /// </summary>
    public bool fromServer = false;

    protected virtual void Awake()
    {
        // These subscriptions are removed in OnDestroy, so the events do not keep calling a dead
        // projectile.
        GameManager.Instance.pauseAIEvent += PauseAnimation;
        GameManager.Instance.unPauseAIEvent += UnPauseAnimation;
        if (projectileType == ProjectileType.Player)
        {
            layerName = "Enemy";
        }
        else
        {
            layerName = "Player";
        }

        abm = GetComponent<AudioBankManager>();
    }

    protected virtual void Start()
    {
        // A copy echoed back to the player who fired it is removed, because that player already
        // has its own local projectile.
        if ( GameSync.instance && fromServer && GameSync.instance.localPlayerSlot == playerOwnerSlot)
        {
            Destroy(gameObject);
        }
    }

    public void PauseAnimation()
    {
        // The Unity object check skips the work if this component has already been destroyed.
        if (this && GetComponent<Rigidbody2D>())
        {
            // The velocity is saved before it is zeroed, or it would be lost.
            storedVelocity = GetComponent<Rigidbody2D>().velocity;
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            GetComponent<Rigidbody2D>().Sleep();
        }
    }

    public void UnPauseAnimation()
    {
        if (this && GetComponent<Rigidbody2D>())
        {
            GetComponent<Rigidbody2D>().WakeUp();
            // Gives back the saved velocity as an impulse.
            GetComponent<Rigidbody2D>().AddForce(storedVelocity, ForceMode2D.Impulse);
        }
    }

    void OnDestroy()
    {
        if (GameManager.Instance)
        {
            GameManager.Instance.pauseAIEvent -= PauseAnimation;
            GameManager.Instance.unPauseAIEvent -= UnPauseAnimation;
        }
    }
    protected virtual void Update()
    {
        // While input is locked, spinning, scaling and lifetime all stop.
        if (PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
        {
            return;
        }

        if (spriteChild)
        {
            // Spins the sprite child at 720 degrees per second.
            spriteChild.transform.Rotate(new Vector3(0, 0, 2 * 360f) * Time.deltaTime);
        }

        if (scaleOverTime)
        {
            // Grows from minScale towards minScale plus maxScale; with min 1, max 2 and half the
            // lifetime gone, the scale is 2·0.5+1 = 2.
            float scale = maxScale * (t / bulletLifeTime) + minScale;
            transform.localScale = new Vector3(scale, scale, scale);
        }

        if (destroyOnFinished)
        {
            UpdateBulletLifeTime();
        }
    }

    protected virtual void UpdateBulletLifeTime()
    {
        // Time also stops counting while AI is paused.
        if (destroyOnFinished && !GameManager.pausedai && !isBeingDestroyed)
        {
            t += Time.deltaTime;
            if (t > bulletLifeTime)
            {
                if (expireFX)
                {
                    GameObject o = Instantiate(expireFX, transform.position, Quaternion.identity) as GameObject;
                    // The expire effect is parented to the scene root so it outlives the
                    // projectile.
                    o.transform.SetParent(SceneParent.InstanceTransform);
                }
                Destroy(gameObject);
            }
        }
    }

    public virtual void ShootProjectile(Vector2 velocity, DamageInfo dInfo, List<BuffData> targetBuffs)
    {
        source = dInfo.SourcePlayerControls;
        this.buffDataList = targetBuffs;
        this.dInfo = dInfo;
        // The velocity is scaled by speed and applied as a continuous force.
        GetComponent<Rigidbody2D>().AddForce(velocity * speed);
        // Faces the direction of flight; for example, velocity (0,1) gives 90 degrees.
        float rot_z = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
        transform.localEulerAngles = new Vector3(0, 0, rot_z);

        if (abm)
        {
            abm.Play("activate");
        }

        // Only locally fired projectiles broadcast, which stops network copies from spawning
        // copies of their own.
        if (GameSync.instance != null && !fromServer)
        {
            var projectileData = new PlayerControls.NetProjectileData();

            if (projectileType == ProjectileType.Player)
            {
                // Player projectiles take the local slot as owner; enemy projectiles keep whatever
                // slot they already have.
                playerOwnerSlot = GameSync.instance.localPlayerSlot;
            }
            projectileData.playerOwnerSlot = playerOwnerSlot;
            projectileData.reference = projectileRef;
            projectileData.type = projectileType;
            projectileData.position = transform.position;
            projectileData.rotation = transform.rotation;
            projectileData.velocity = velocity;
            projectileData.damageData = dInfo.damageData;

            GameSync.instance.localPlayerObj.CallCmdSpawnProjectileOnClients(projectileData);
        }
    }
	
	/// <summary>
	/// Called by SendMessage("Damage", …), the same message the trigger code sends to what it hits,
	/// so being hit destroys a projectile that has destroyOnCollide set.
	/// </summary>
	private void Damage(DamageInfo damageInfo)
	{
		if (destroyOnCollide)
		{
			DestroyProjectile();
		}
	}

    public void NetworkShootProjectile(float x, float y, DamageData dData)
    {
        // Rebuilds a DamageInfo from the replicated data and stamps it with the owner slot; the
        // buffs are whatever list this copy already holds.
        var dInfo = new DamageInfo();
        dInfo.damageData = dData;
        dInfo.damageData.damageSourcePlayerSlot = playerOwnerSlot;

        ShootProjectile(new Vector2(x, y), dInfo, buffDataList);
    }

    protected virtual void OnTriggerEnter2D(Collider2D col)
    {
        // dInfo is null until the projectile is fired, so hits before that are ignored.
        if (dInfo == null || isBeingDestroyed)
        {
            return;
        }

        // If this is networked and we aren't the owner, we don't want to collide with anything.
        // We don't know where it actually is, so better to not do that.
        if ( GameSync.instance &&
             projectileType != ProjectileType.Enemy &&
             playerOwnerSlot != GameSync.instance.localPlayerSlot)
        {
            return;
        }

        // The layer becomes a bit and is tested against the mask; layer 8, for example, is bit
        // value 256. The damage mask is checked first, so a layer in both masks counts as damage.
        if (((1 << col.gameObject.layer) & damageLayerMask.value) != 0 && col.tag != "AttackCollider")
        {

            // The positions must be filled in before CalcKnockback, which uses them.
            dInfo.damageData.sourcePos = transform.position;
            dInfo.damageData.targetPos = col.gameObject.transform.position;
            dInfo.damageData.impactPosition = transform.position;
            dInfo.CalcKnockback();

            col.gameObject.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);

            impactFX = null;

            BaseMovementManager characterMovement = col.GetComponent<BaseMovementManager>();

            if (characterMovement && buffDataList != null)
            {
                foreach (var buff in buffDataList)
                {
                    if (buff)
                    {
                        // A buff is added only if the target has no active effect with that buff's
                        // name, so hits do not stack the same buff.
                        if (characterMovement.activeEffects.Find(a => a.id == buff.name) == null)
                            characterMovement.AddActiveEffect(new BuffEffect(buff, 0f));
                    }

                }
            }

            if (destroyOnCollide)
            {
                DestroyProjectile();
            }
        }
        else if (((1 << col.gameObject.layer) & collisionLayerMask.value) != 0)
        {
            // Other trigger colliders do not stop the projectile, except those tagged
            // AttackCollider.
            if (col.isTrigger && col.tag != "AttackCollider")
            {
                return;
            }

            if (destroyOnCollide)
            {
                DestroyProjectile();
            }
        }

    }

    public virtual void SpawnPrefab()
    {
        if (prefabToSpawn)
        {
            GameObject o = Instantiate(prefabToSpawn, transform.position, Quaternion.identity) as GameObject;
            o.transform.SetParent(SceneParent.InstanceTransform);
            ProjectileLogic spawnedProjectile = o.GetComponent<ProjectileLogic>();
            if (spawnedProjectile)
            {
                // The child gets this very DamageInfo object, not a copy, so both share its state.
                spawnedProjectile.dInfo = dInfo;
            }
            if (abm)
            {
                abm.Play("Detonate");
            }
        }
    }


    protected IEnumerator DelayedDestroy()
    {
        // Waiting destroyDelay lets the hidden projectile's sounds and effects finish.
        yield return new WaitForSeconds(destroyDelay);
        Destroy(gameObject);
    }
    protected virtual void DestroyProjectile()
    {
        if (isBeingDestroyed)
        {
            return;
        }

        isBeingDestroyed = true;

        if (particles != null)
        {
            // Unparenting keeps the trail alive after the projectile is gone; emission is turned
            // off and DeleteMeInTime is enabled to clean it up.
            particles.transform.parent = null;

            particles.GetComponent<ParticleSystem>().enableEmission = false;

            DeleteMeInTime d = particles.GetComponent<DeleteMeInTime>();

            if (d)
            {
                d.enabled = true;
            }
        }


        if (expireFX != null)
        {
            Instantiate(expireFX, transform.position, Quaternion.identity);
        }

        // Stops and hides the projectile during the delay before it is destroyed.
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;

        if (GetComponent<SpriteRenderer>())
        {
            GetComponent<SpriteRenderer>().enabled = false;
        }

        SpawnPrefab();

        StartCoroutine(DelayedDestroy());
    }
}
