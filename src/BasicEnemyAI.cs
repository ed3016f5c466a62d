/*
 * Drives one enemy's movement, aggro, skills and loot on top of BaseMovementManager. Start
 * registers the enemy with EnemyAIManager, copies its inspector settings into the base class and,
 * after a random delay, starts a loop that switches the behaviour tree and simulation off while
 * the enemy is 20 or more units from the main camera. The behaviour tree sends in what it wants
 * through UpdatePathing, SetTarget, OnAggro and OnAttack. Each UpdateMovement then blends that
 * pathing direction with three pushes: away from nearby enemies, toward or away from the target,
 * and a fading sideways push off walls. Loot is spawned only offline or on the server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BasicEnemyAI : BaseMovementManager
{
    public float Speed = 2000f;
    public List<GameObject> AttackColliders;
    public RandomLootTable lootTable;

    /// <summary>
    /// Recorded after Start flattens z to 0, so it is the enemy's spawn point on the play plane.
    /// </summary>
    public Vector3 startLocation { get; private set; }
    public Vector3 aggroPositionOffset = new Vector3(0, 1, 0);

    private Camera cachedCamera;
    // Whether an aggro behavior has been triggered
    private bool isAggroed = false;
    /// <summary>
    /// Holds the latest target from OnAggro or SetTarget; UpdateMovement clears it once that
    /// target's stats report dead, and Target exposes it read-only.
    /// </summary>
    private BaseStatsManager lastTarget = null;
    /// <summary>
    /// Set by PauseAIBasedOnDistance. It starts false, so Update and FixedUpdate do nothing until
    /// the first distance check, which only comes after Start's random delay of up to ten seconds.
    /// </summary>
    public bool inRange;
    /// <summary>
    /// Starts true so that an enemy found out of range on the first check still has its behaviour
    /// tree and network animator switched off.
    /// </summary>
    private bool wasInRange = true;
    public EnemyHealthBar ehb;
    public EnemyGroupData egd;
    
    private IEnumerator Start()
    {
        Destroy(GetComponent<PrefabEvolution.EvolvePrefab>());

        // Paired with RemoveEnemy in OnDestroy; this shared list is what UpdateMovement walks for
        // enemy-to-enemy repulsion.
        EnemyAIManager.AddEnemy(this);

        ai = GetComponent<NodeCanvas.BehaviourTrees.BehaviourTreeOwner>();

        cachedCamera = Camera.main;

        if (GameSync.instance)
        {
            networkAnimator = GetComponent<UnityEngine.Networking.NetworkAnimator>();
        }

        speed = Speed;
        attackColliders = AttackColliders;
        // Both the active and cached skill lists are set from allCharacterSkills, so every skill
        // starts out available.
        skillManager.activeCharacterSkills = skillManager.cachedCharacterSkills = skillManager.allCharacterSkills;

        if (baseStats.isBoss)
        {
            // Bosses get the object named ArenaCenter written to the blackboard key centerPoint,
            // for their behaviour tree to read.
            GetComponent<NodeCanvas.Blackboard>().SetDataValue("centerPoint", GameObject.Find("ArenaCenter"));
            Debug.Log("Center point assigned");
        }

        aggroPrefab = (GameObject)Resources.Load("FX/FX_Aggro", typeof(GameObject));

        if (GetComponent<UnityEngine.NetworkView>())
        {
            Destroy(GetComponent<UnityEngine.NetworkView>());
        }

        if (GetComponent<NetworkRigidbodyUpdater>())
        {
            Destroy(GetComponent<NetworkRigidbodyUpdater>());
        }
        
        // Puts the enemy on the z = 0 plane, the same plane where its loot is later spawned.
        transform.position = new Vector3(transform.position.x, transform.position.y, 0);

        startLocation = transform.position;

        yield return new WaitForEndOfFrame();

        // The random wait of 0 to 10 seconds staggers enemies so their distance loops do not all
        // start together; until it ends, inRange stays false and the enemy does not move.
        yield return new WaitForSeconds(Random.Range(0f, 10f));

        StartCoroutine(PauseAIBasedOnDistance());
    }

		void OnDestroy() {
        EnemyAIManager.RemoveEnemy(this);
    }

    protected override void Update()
    {
        if (Paused || !inRange)
            return;

        UpdateMovement();
        base.Update();
    }

    private IEnumerator PauseAIBasedOnDistance()
    {
        while (true)
        {
            // Each pass waits between 0.1 and 0.2 seconds, which spreads the checks of many
            // enemies across frames.
            var delay = new WaitForSeconds(0.1f + Random.Range(0f, 0.1f));

            yield return delay;

            if (animator != null)
            {
                // Animation stops while the game is paused, or while the enemy is frozen and still
                // alive; a dead frozen enemy keeps animating.
                animator.speed = Paused || (baseStats.Frozen && !baseStats.stats.dead) ? 0 : 1;
            }

            // Vector2.Distance ignores z, so this is the distance in the play plane to the main
            // camera, with 20 units as the cut-off.
            inRange = Vector2.Distance(transform.position, cachedCamera.transform.position) < 20;

            // Components are only touched when the range state changes, so they are switched once
            // per crossing rather than on every pass.
            if (inRange != wasInRange)
            {
                wasInRange = inRange;

                // Clients leave the behaviour tree's enabled state alone; only the server or an
                // offline game toggles it.
                if (ai != null && GameSync.IsServerOrOffline())
                {
                    ai.enabled = inRange;
                }

                if (networkAnimator != null)
                {
                    networkAnimator.enabled = inRange;
                }
            }
        }
    }

    protected override void FixedUpdate()
    {
        if (Paused || !inRange)
            return;

        base.FixedUpdate();
    }

    private Vector2 lastCollisionNormal;
    /// <summary>
    /// Zero means the mask is not built yet; OnCollisionStay2D fills it on first use.
    /// </summary>
    private int bumpLayerMask = 0;
    private void OnCollisionStay2D(Collision2D collision)
    {
        if (bumpLayerMask == 0)
        {
            bumpLayerMask = LayerMask.GetMask(new string[] { "Obstacle", "InvisibleObstacle", "Default" });
        }

        // Turns the collider's layer index into a single bit to test against the mask, e.g. layer
        // 3 gives 8.
        int layerMask = 1 << collision.collider.gameObject.layer;

        if ((bumpLayerMask & layerMask) != 0)
        {
            for (int i = 0; i < collision.contacts.Length; i++)
            {
                var contact = collision.contacts[i];

                Debug.DrawRay(contact.point, contact.normal, Color.red, 1);

                // perpendicular unit vector to the normal
                Vector2 randomSideDirection = new Vector2(contact.normal.y, -contact.normal.x);

                // maybe flip if we're on the other side
                if (Random.value <= 0.5f)
                {
                    randomSideDirection = -randomSideDirection;
                }

                // The push is the normal plus twice a sideways unit vector, rescaled to length 4,
                // so it points about 63 degrees off the wall normal. With several contacts only
                // the last one is kept, and UpdateMovement later fades it.
                lastCollisionNormal = (contact.normal + 2 * randomSideDirection).normalized * 4;
            }
        }
    }

    private bool Paused
    {
        get
        {
            // In a networked game an open pause panel does not pause enemies. Otherwise, any
            // restricted global input access pauses them, and failing that a busy UI does.
            if (GameSync.instance && UIManager.Instance.CurrentPanel == UIManager.Instance.pausePanel)
            {
                return false;
            }
            else if (PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
            {
                return true;
            }

            return UIManager.IsBusy;
        }
    }

    /// <summary>
    /// The target is updated on every call. The aggro symbol, group alert, Aggro animation trigger
    /// and shield run only on the first call, since nothing in this class clears isAggroed.
    /// </summary>
    public void OnAggro(GameObject target)
    {
        if (target == null)
            return;

        lastTarget = target.GetComponent<BaseStatsManager>();


        if (isAggroed)
            return;

        ShowAggroSymbol();
        AlertGroup(target);
        isAggroed = true;

        if (animator != null)
            animator.SetTrigger("Aggro");

        baseStats.StartShield();
    }

    public void SetTarget(GameObject target)
    {
        lastTarget = target.GetComponent<BaseStatsManager>();

        // Also writes the target to the behaviour tree's blackboard when one is present.
        if (GetComponent<NodeCanvas.Blackboard>())
            GetComponent<NodeCanvas.Blackboard>().SetDataValue("target", target);
    }

    public BaseStatsManager Target { get { return lastTarget; } }
    
    private GameObject aggroPrefab;

    void ShowAggroSymbol()
    {
        if (aggroPrefab != null)
        {
            GameObject aggroSymbol = Instantiate(aggroPrefab, transform.position + aggroPositionOffset, Quaternion.identity);
            // Parenting keeps the symbol at the enemy's offset as it moves.
            aggroSymbol.transform.parent = transform;
        }
    }

    public override void TeleportTo(Vector2 position) {
        base.TeleportTo(position);

        // The locally controlled enemy restarts its behaviour tree from the beginning after a
        // teleport.
        if (IsLocalBmm)
        {
            ai.StopBehaviour();
            ai.StartBehaviour();
        }
    }
	
    /// <summary>
    /// Runs from Update while the enemy is not paused and is in range, rebuilding MovementInput
    /// before the base class applies it. When allowDirectionChange is false, the previous
    /// MovementInput is kept and only the wall push fades.
    /// </summary>
    protected override void UpdateMovement()
    {
        if (lastTarget != null && lastTarget.stats.dead)
        {
            lastTarget = null;
        }

        // handle individual slot decisions (gotten from AI tree) before applying final movement
        if (allowDirectionChange)
        {
            // default to off
            Vector2 groupDirection = new Vector2();

            {
                // we repel away from other nearby enemies
                for (int i = 0; i < EnemyAIManager.AllEnemies.Count; i++)
                {
                    var basicEnemyAI = EnemyAIManager.AllEnemies[i];

                    // we do not apply attraction if this is me, or if the fella is too far away to care
                    if (basicEnemyAI != null && basicEnemyAI != this && basicEnemyAI.inRange && basicEnemyAI.transform.position != transform.position)
                    {
                        Vector2 diff = transform.position - basicEnemyAI.transform.position;

                        float dist = diff.magnitude;

                        const float REPULSION_CURVE_SCALE = 1;
                        const float MIN_DISTANCE_OF_INFLUENCE = 1;

                        // Strength falls off linearly with distance: 0.5 units gives 1, 1 unit
                        // gives 0.5, and 1.5 units or more gives 0. SmoothStep then eases the
                        // value, leaving 0.5 as 0.5.
                        float value = 1 - REPULSION_CURVE_SCALE * (dist - MIN_DISTANCE_OF_INFLUENCE * 0.5f);

                        value = Mathf.Clamp01(value);

                        float finalValue = Mathf.SmoothStep(0f, 1f, value);

                        groupDirection += diff.normalized * finalValue;
                    }
                }
            }

            // default to off
            Vector2 retreatFromPlayerDirection = new Vector2();
            
            {
                // we move toward the player, or away from it when retreating
                if (lastTarget != null)
                {
                    Vector2 diff = transform.position - lastTarget.transform.position;

                    float dist = diff.magnitude;

                    const float REPULSION_CURVE_SCALE = 0.25f;
                    const float MIN_DISTANCE_OF_INFLUENCE = 1;

                    // This is the same curve but a quarter as steep: full strength at 0.5 units
                    // from the target, 0.5 at 2.5 units, and nothing beyond 4.5 units.
                    float value = 1 - REPULSION_CURVE_SCALE * (dist - MIN_DISTANCE_OF_INFLUENCE * 0.5f);

                    value = Mathf.Clamp01(value);

                    float finalValue = Mathf.SmoothStep(0f, 1f, value) * (retreating ? -1 : 1);

                    // diff points from the target to this enemy, so subtracting it pulls toward
                    // the target, most strongly when close; retreating flips the sign and pushes
                    // away instead.
                    retreatFromPlayerDirection -= diff.normalized * finalValue;
                }
            }

            var movementPathingDirection = pathingDirection;
            // With no pathing direction from the tree, the enemy stands still: the group, target
            // and wall terms are only added on top of an existing pathing direction.
            if (movementPathingDirection != Vector2.zero)
            {
                // take general group mobility
                movementPathingDirection += groupDirection;

                // attempt to be closer
                movementPathingDirection += retreatFromPlayerDirection * 2;

                // attempt to avoid walls
                movementPathingDirection *= 1 / (1 + lastCollisionNormal.magnitude);
                // The pathing terms are scaled down by the wall push. Right after a contact the
                // push has length 4, so they keep a fifth of their size before the push is added.
                movementPathingDirection += lastCollisionNormal;
            }

            // Longer results are cut to unit length, while shorter ones keep their size so the
            // enemy can move slowly.
            if (movementPathingDirection.sqrMagnitude > 1)
            {
                movementPathingDirection = movementPathingDirection.normalized;
            }

            MovementInput = movementPathingDirection;
        }

        const float AVOID_WALL_COLLISION_FALL_OFF_SPEED_BASE = 8;

        // Multiplying by (1/8)^deltaTime shrinks the wall push eightfold per second whatever the
        // frame rate; a push of 4 falls to 0.5 after one second.
        lastCollisionNormal *= Mathf.Pow(1f / AVOID_WALL_COLLISION_FALL_OFF_SPEED_BASE, Time.deltaTime);

        base.UpdateMovement();
    }

    private void AlertGroup(GameObject target)
    {
        if (egd != null)
        {
            egd.AlertGroup(target);
        }
    }

    private bool retreating = false;
    private Vector2 pathingDirection;

    /// <summary>
    /// Stores the tree's intended direction and retreat flag; both take effect at the next
    /// UpdateMovement.
    /// </summary>
    public void UpdatePathing(Vector2 movement, bool isRetreating = false)
    {
        retreating = isRetreating;
        pathingDirection = movement;
    }

    public void TriggerEnemyAttack(int index)
    {
        TriggerAttack(index);
    }
    
    public virtual void Die(DamageInfo damageInfo = null)
    {
        // A kill by a player is counted on that player's tracking info, unless this creature is a
        // familiar.
        if (damageInfo != null && baseStats.creatureType != CreatureType.FAMILIAR)
        {
            var pControls = damageInfo.SourcePlayerControls;
            if (pControls)
            {
                pControls.pData.trackingInfo.kills++;
            }
        }
        if (ai)
        {
            ai.StopBehaviour();
        }
    }

    public void SpawnLoot()
    {
        // Clients in a networked game return here without spawning loot or sending
        // LootSpawnFinished.
        if (GameSync.instance != null && !GameSync.IsServer())
            return;

        // No loot drops in the level named Graveyard.
        if (lootTable != null && GameManager.lastLoadedLevel != "Graveyard")
        {
            var cur = lootTable.GetLoot();

            if (cur != null)
            {
                for (int i = 0; i < cur.Count; i++)
                {
                    if (cur[i])
                    {
                        // spawn locally if offline, otherwise only spawn when server has authority
                        if (GameSync.instance == null || GameSync.IsServer())
                        {
                            // spawn a loot at self origin
                            GameObject loot = (GameObject)Instantiate(cur[i], new Vector3(transform.position.x, transform.position.y, 0), Quaternion.identity);
                            loot.transform.parent = SceneParent.InstanceTransform;
                            // Each drop is spawned at z = 0, parented under SceneParent and given
                            // a LootSlider.
                            loot.AddComponent<LootSlider>();
                        }
                    }
                }
            }
        }

        // Sent even when nothing dropped, so on the server or offline listeners hear about every
        // finished loot attempt.
        SendMessage("LootSpawnFinished", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Deactivates the current skill and drops every activeSkills entry that shares its id;
    /// direction is not used.
    /// </summary>
    public override void OnSpecialFinished(int direction)
    {
        if (currentSkill)
        {
            currentSkill.DeactivateSkill(this);
            // remove currentskill from activeSkills list
            activeSkills.RemoveAll(a => { return a.id == currentSkill.id; });
        }
    }

    /// <summary>
    /// Forwards to OnSpecialFinished.
    /// </summary>
    public void OnSpecialFinishedEvent(int direction)
    {
        OnSpecialFinished(direction);
    }   

    /// <summary>
    /// Fails when the enemy is paused or frozen, when no skill in allCharacterSkills has the given
    /// name, or when activating it yields no effect. On success, the effect replaces any earlier
    /// one with the same id, so each id appears at most once in activeEffects.
    /// </summary>
    public bool OnAttack(string id)
    {
        if (!Paused && !baseStats.Frozen)
        {
            var newSkill = skillManager.allCharacterSkills.Find(s => s.name == id);

            if (newSkill == null)
            {
                return false;
            }
            
            // Actual skill acitvation
            ActiveEffect ae = newSkill.ActivateSkill(this);
            if (ae == null)
            {
                Debug.Log("Active Skill not found!");
                return false;
            }
            activeEffects.RemoveAll(a => a != null && a.id == ae.id);
            activeEffects.Add(ae);
            currentSkillID = id;
            currentSkill = newSkill;

            return true;
        }
        return false;
    }
	
    private NodeCanvas.BehaviourTrees.BehaviourTreeOwner ai;
    private UnityEngine.Networking.NetworkAnimator networkAnimator;

    private void UNetVersion()
    {
    }
    
    /// <summary>
    /// Writes nothing of its own to the stream, so the dirty result is the base class's.
    /// </summary>
    public override bool OnSerialize (UnityEngine.Networking.NetworkWriter writer, bool forceAll)
    {
        bool isDirtyLocal = false;
        bool isDirtyBase = base.OnSerialize (writer, forceAll);

        return isDirtyLocal | isDirtyBase;
    }

    public override void OnDeserialize (UnityEngine.Networking.NetworkReader reader, bool initialState)
    {
        base.OnDeserialize (reader, initialState);
    }
    
}
