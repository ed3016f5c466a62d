using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;


public abstract class BaseMovementManager : NetworkBehaviour
{
	public bool allowMovement = true;
	public bool allowDirectionChange = true;
	public bool allowFacingChange = true;
	
	public float selfSpeedModifier = 1f;
	public float externalSpeedModifier = 1f;

	[HideInInspector]
	public Animator animator;
	[HideInInspector]
	public RuntimeAnimatorController defaultAnimator;
	
	[HideInInspector]
	public AudioBankManager abm;
	
	public SpriteRenderer shadow;
	public int pathfindingLayer = 0;
	
	[HideInInspector]
	public BaseStatsManager baseStats;
	
	public List<ActiveEffect> activeEffects = new List<ActiveEffect>();
	public List<ActiveSkill> activeSkills = new List<ActiveSkill>();
	[HideInInspector]
	public ActiveEffectEvent activeEffectAdded = new ActiveEffectEvent();  // this only gets used for things like the UI, not the skill system
	
	public SkillManager skillManager = new SkillManager();
	
	// these are pools of objects owned by skills that can get reused to save memory and reduce prep by not destroying things.
	// example: firewall of fire. it should be using this instead of destroying the fire segments each time
	public Dictionary<string, List<GameObject>> skillObjPool = new Dictionary<string, List<GameObject>>();

	protected float speed;
	public int _direction;

	public List<GameObject> attackColliders;
	public GameObject chargeCollider;
	protected Vector3 baseColliderSize;
	public bool canAttackAndMove = false;
	
	public float attackChargeTime = 0;

	public GameObject slashSprite;
	
	public BasicSkillInfo currentSkill;
	public SkillData currentSkillData;
	
	public Transform projSpawnParent = null;
	
	private NetworkTransform networkTransform = null;

	public Vector2 lockedAimInput = Vector2.zero;

	protected Vector2 lastMovement = Vector2.zero;
	protected float icySurfaceTime = 0;
	private int attackDirection = 0;

	public float attackColliderLeniency = 0f;
	
	public bool logThisChar = false;
	
	protected string currentSkillID = string.Empty;

	protected Rigidbody2D BmmRigidbody { get; private set; }

	// Use this for initialization
	protected virtual void Awake()
	{
		networkTransform = GetComponent<NetworkTransform>();
		BmmRigidbody = GetComponent<Rigidbody2D>();
		
		animator = GetComponent<Animator>();
		if (animator)
		{
			defaultAnimator = animator.runtimeAnimatorController;
		}
		baseStats = GetComponent<BaseStatsManager>();
		abm = GetComponent<AudioBankManager>();

		lastMovementDir = Vector2.left;

		NetworkAnimator netAnimator = GetComponent<NetworkAnimator>();
		if (netAnimator != null)
		{
			for (int i = 0; i < netAnimator.animator.parameters.Length; i++)
			{
				// Don't ever send the normalized time, et al.
				if (netAnimator.animator.parameters[i].name != "NormalizedTime")
				{
					netAnimator.SetParameterAutoSend(i, true);
				}
			}
		}
	}

	private Vector2 lastMovementDir { get; set; }

	protected int UpdateMovement(bool _returnInt)
	{
		UpdateMovement();
		return _direction;
	}
	
	public bool IsLocalBmm
	{
		get
		{
			return (GameSync.instance == null || networkTransform == null || networkTransform.hasAuthority);
		}
	}

	public Vector2 MovementInput { get; set; }

	public Vector2 AimingInput { get; set; }

	// forcing movement no matter what
	public bool ForceMovement { get; set; }

	public void OnIcySurface()
	{
		icySurfaceTime = 0.2f;
	}

	// can return a zero vector!
	public Vector2 AimingDirection
	{
		get
		{
			Vector2 output = AimingInput;
			
			if (output == Vector2.zero)
			{
				output = MovementInput.normalized;
			}
			
			if (output == Vector2.zero)
			{
				output = lastMovementDir;
			}
			
			if (output == Vector2.zero)
			{
				output = Util.ConvertDirectionToVector2(_direction);
			}
			
			return output;

		}
	}

	public Vector2 FacingDirection
	{
		get
		{
			Vector2 output = MovementInput.normalized;
			
			if (output == Vector2.zero)
			{
				output = AimingInput;
			}
			
			if (output == Vector2.zero)
			{
				output = lastMovementDir;
			}
			
			if (output == Vector2.zero)
			{
				output = Util.ConvertDirectionToVector2(_direction);
			}
			
			return output;

		}
	}

	protected virtual void TriggerAttack(int index)
	{
		attackDirection = index;
		if (IsLocalBmm)
		{
			animator.SetInteger("AttackDir", index);
		}
		Attack();
	}
	
	protected void ResetAttackColliderAndSprite()
	{
		if (attackColliders.Count > 0)
		{
			foreach (GameObject o in attackColliders)
			{
				o.transform.localScale = baseColliderSize;
			}
			if (slashSprite)
			{
				slashSprite.transform.localScale = baseColliderSize;
			}
		}
	}
	
	public void ResetCombatState()
	{
		baseStats.isInvulnerable = false;
		baseStats.ChargeLevel = 0;
		if (IsLocalBmm)
		{
			animator.SetInteger("ChargeLevel", 0);
		}
		ResetAttackColliderAndSprite();
		attackChargeTime = 0;

		if (chargeCollider)
		{
			chargeCollider.GetComponent<ChargeColliderManager>().collidingGameObjects.Clear();
		}
	}

	public virtual void Attack()
	{
		AttackSkillInfo currSkill = (AttackSkillInfo)skillManager.activeCharacterSkills.Find(s => s.id == currentSkillID);

		// Should we use the first activeSkill instead?
		if (currSkill == null && skillManager.activeSkills.Count > 0)
		{
			currSkill = (AttackSkillInfo)skillManager.activeSkills[0].skillInfo;
		}

		// Ultimately, we would default to the first character skill just to make sure we have something
		if (currSkill == null && skillManager.activeCharacterSkills.Count > 0)
		{
			currSkill = (AttackSkillInfo)skillManager.activeCharacterSkills[0];
		}

		if (currSkill == null)
		{
			// Should we report an error here? 
			return;
		}

		if (currentSkillData != null && currentSkillData.skillInfo != null)
		{
			currSkill.OnAttackTriggered(this, attackDirection, currentSkillData.AggregateData);
		}
		else
		{
			currSkill.OnAttackTriggered(this, attackDirection, null);
		}
	}
	
	public virtual void TeleportTo(Vector2 position)
	{
		if (IsLocalBmm)
		{
			BmmRigidbody.position = position;
		}
	}
	
	// use this to fix the charge collider
	public void EnableChargeCollider()
	{
		if (chargeCollider != null && !chargeCollider.activeSelf)
		{
			chargeCollider.SetActive(true);
		}
	}
	
	public void DisableChargeCollider()
	{
		if (chargeCollider != null && chargeCollider.activeSelf)
		{
			chargeCollider.SetActive(false);
		}
	}
	
	// use this to add hit pauses when you land an attack
	public void HitPause()
	{
		if (!GameManager.useHitFreeze)
		{
			return;
		}
		
		if (IsLocalBmm)
		{
			animator.SetTrigger("HitPause");
		}
		
		CameraManager.ShakeCamera(0.05f, 0.1f);
	}

	// use this to set direction based on movement
	protected virtual void UpdateMovement()
	{
		if (baseStats == null)
		{
			baseStats = GetComponent<BaseStatsManager>();
		}
		 
		// if we're dead, we can't turn or attack
		if (baseStats.stats.dead || !allowDirectionChange)
		{
			return;
		}
		
		if (logThisChar)
		{
			Debug.Log(baseStats.stats.Speed + " * " + selfSpeedModifier + " * " + externalSpeedModifier);
		}
		
		speed = baseStats.stats.Speed * selfSpeedModifier * externalSpeedModifier;
		
		Vector2 direction = this.MovementInput;
		
		if (allowMovement && IsLocalBmm)
		{
			if (direction == Vector2.zero)
			{
				animator.SetBool("Walk", false);
			}
			else
			{
				animator.SetBool("Walk", true);
			}
		}
		
		// direction is info the control scheme, facing is local to this object
		if (direction == Vector2.zero || !allowMovement)
		{
			direction = AimingDirection;
		} 
		if (allowFacingChange)
		{
			Vector2 normalDir = direction.normalized;
			
			// lastMovementDir is normalized and weighted towards a direction being used more recently.
			// When not moving, it stays facing the last direction it moved in.  It can also change
			// to a different dir, and weights later choices towards the average of all possible directions 
			// EX: direction swings wildly between left cardinal directions, it will point at left.
			// if those movements stop, lastMovementDir will point the character left no matter how long it stays still, and left is the last cardinal direcion it moved in
			lastMovementDir = (lastMovementDir * 0.005f + direction).normalized;

			if (IsLocalBmm)
			{
				animator.SetFloat("MoveX", lastMovementDir.x);
				animator.SetFloat("MoveY", lastMovementDir.y);
			}
			
			int modifiedDir = Util.ConvertVector2ToDirection(normalDir);
			if (modifiedDir < Util.NoDirection)
			{
				_direction = modifiedDir;
			}
		}
	}
	
	public virtual void AddActiveEffect(ActiveEffect ae)
	{
		ActiveEffect existingAE = activeEffects.Find(a => a.id == ae.id);
		if (existingAE != null)
		{
			existingAE.Refresh(ae);
			if (ae.particle)
			{
				Destroy(ae.particle);
			}
		}
		else
		{
			activeEffects.Add(ae);
			ae.Activate(this);
			if (!ae.hiddenFromUI)
			{
				activeEffectAdded.Invoke(ae);
			}
		}
	}
	
	public virtual void RemoveActiveEffect(string id)
	{

		List<ActiveEffect> allEffectsToRemove = activeEffects.FindAll(ae => ae.id == id);
		foreach (ActiveEffect ae in allEffectsToRemove)
		{
			ae.Deactivate(this);
		}
		activeEffects.RemoveAll(ae => ae.id == id);
	}
	
	protected virtual void UpdateActiveEffects()
	{
		if (activeEffects.Count > 0)
		{
			for (int i = 0; i < activeEffects.Count; i++)
			{
				if (activeEffects[i] != null && activeEffects[i].CheckTimer(this))
				{
					activeEffects[i].Deactivate(this);
					activeEffects[i] = null;
				}
			}
			activeEffects.RemoveAll(ae => ae == null);
		}
	}
	
	// Update is called once per frame
	protected virtual void Update()
	{
		UpdateActiveEffects();

		if (currentSkillData != null && currentSkillData.skillInfo != null)
		{
			currentSkillData.skillInfo.UpdateSkill(this, currentSkillData.AggregateData);
		}
		else if (currentSkill)
		{
			currentSkill.UpdateSkill(this, null);
		}
	}
	
	protected virtual void FixedUpdate()
	{
		// If we're dead, we don't move at all.
		if (baseStats.stats.dead)
		{
			BmmRigidbody.velocity = Vector2.zero;
			return;
		}

		// If this object isn't the local one, don't do stuff
		if (!IsLocalBmm)
		{
			return;
		}

		BmmRigidbody.velocity = Vector2.zero;
		
		if (ForceMovement || (allowMovement && !baseStats.isHurt))
		{
			Vector2 movement = this.MovementInput;

			// More subtle movement when gently pushing
			float sqrMag = movement.magnitude;
			if (sqrMag != 0)
			{
				float moveScale = Mathf.Lerp(0.25f, 1f, sqrMag * sqrMag);
				movement = movement * moveScale / sqrMag;
			}

			// Movement must be decelerated when restarting/reversing direction
			float factor = 0.75f;
			if (movement.sqrMagnitude < lastMovement.sqrMagnitude - 0.01f)
			{
				factor = 0.25f;
			}

			if (ForceMovement)
			{
				// "Gamepad" requires that the input is normalized!
				if (PlayerManager.GetGlobalInputAccess() == InputAccess.Gamepad)
				{
					if (movement.sqrMagnitude > 0)
					{
						movement = movement.normalized;
					}
					else
					{
						movement = lastMovementDir;
					}
				}
			}

			icySurfaceTime = Mathf.Max(0f, icySurfaceTime - Time.deltaTime);

			if (icySurfaceTime > 0f)
			{
				factor = 0.9375f;  // equivalent to 15/16, enough to give us a 3 tick slide resistance in 60 frames/s
				movement *= 2f;
			}

			movement = Vector2.Lerp(movement, lastMovement, factor);
			
			BmmRigidbody.velocity = movement * speed * PhysicsScaler.SpeedScale * 0.0015f;
			
			lastMovement = movement;

			// Animations for walking stutter weirdly if all the parameters are
			// exactly zero, so there's this weird check. Sumimasen.
			Vector2 walkMovement = movement;
			if (walkMovement == Vector2.zero)
			{
				walkMovement += 0.005f * lastMovementDir;
			}

			// Walk animation controls
			if (animator)
			{
				animator.SetFloat("WalkX", walkMovement.x);
				animator.SetFloat("WalkY", walkMovement.y);
				animator.SetFloat("WalkAmount", walkMovement.magnitude);
			}
		}

		ApplyNudge();
	}

	private float nudgeDelay = 0;
	private float nudgeTimeLeft = 0;
	private Vector2 nudgeLeft = Vector2.zero;

	void ApplyNudge()
	{
		float dt = Time.deltaTime;

		// Wait until the delay clears
		if (nudgeDelay > 0)
		{
			float remainingDt = Mathf.Max(0, dt - nudgeDelay);
			nudgeDelay = Mathf.Max(0, nudgeDelay - dt);
			dt = remainingDt;
		}

		// Nudge over time
		if (dt > 0 && nudgeTimeLeft > 0)
		{
			Vector2 nudge = nudgeLeft * Mathf.Min(1f, dt / nudgeTimeLeft);
		
			nudgeTimeLeft -= dt;
			nudgeLeft -= nudge;

			// Dividing by Time.deltaTime converts units of change to velocity
			// to ensure consistency regardless of framerate

			if (Time.deltaTime > 0 && !BmmRigidbody.isKinematic)
			{
				BmmRigidbody.velocity = BmmRigidbody.velocity / 2 + nudge / Time.deltaTime;
			}

			// Nudging complete!
			if (nudgeTimeLeft <= 0)
			{
				StopNudging();

				if (animator != null && animator.GetBool("Charge"))
				{
					Debug.Log("Ending charge");
					animator.SetBool("Charge", false);
				}
			}
		}
	}

	// Use this method when a command to stop nudging is given, instead
	// of setting nudgeTimeLeft/Vector = 0 directly, so that sub-classes
	// can acquire information when the nudging really ends. Sub-classes
	// like the player manager uses this to restore them to a non-invul state
	// when the charge forward attack ends.
	// (Since ChargingForward is done as a nudge-type attack.)
	public virtual void StopNudging()
	{
		nudgeTimeLeft = 0;
		nudgeLeft = Vector2.zero;
		baseStats.isInvulnerable = false;

		// Put the player in the correct layer when the evade finishes.
		if (this.gameObject.layer == LayerMask.NameToLayer("PlayerEvasion"))
		{
			this.gameObject.layer = LayerMask.NameToLayer("Player");
		}
	}

	public virtual void AnimationDelayedStartTrigger()
	{
		BasicSkillInfo skill = currentSkill;
		// Sorry, this is kind of hacky
		if (skill == null)
		{
			// This is sort of gross, using tags on animations to select skills,
			// but it works apparently
			AnimatorStateInfo animatorState = animator.GetCurrentAnimatorStateInfo(0);
			skill = skillManager.activeCharacterSkills.Find(s => animatorState.IsTag(s.id));
		}

		if (skill != null)
		{
			SkillUpgradeAggregateData agg = null;
			if (currentSkillData != null)
			{
				agg = currentSkillData.AggregateData;
			}

			skill.DelayedActivateSkill(this, agg);
		}
	}

	public virtual void OnSpecialFinished(int direction)
	{
		if (currentSkill)
		{
			currentSkill.DeactivateSkill(this, null);
			activeSkills.RemoveAll(a => a.id == currentSkill.id);
            // Assume a callback means the character didn't die and currentSkill wasn't cleared
		}
	}
	
	public void ApplyDirForce(float amount, Vector2 dir, float time = 0.1f)
	{
		// Convert force to movement, roughly. Don' ask.
		Nudge(amount / 15f * dir, time);
	}

	public void Nudge(Vector2 movement, float time = 0.1f, float delay = 0)
	{
		// Try to avoid overriding any existing nudge. Hopefully this is right.
		if (movement != Vector2.zero)
		{
			nudgeDelay = Mathf.Max(nudgeDelay, delay);
			nudgeLeft += movement;
			nudgeTimeLeft = Mathf.Max(time, nudgeTimeLeft);
		}
	}
	
	public void ApplyForceOverTime(float amount, Vector2 dir, float time = 0.1f)
	{
		Nudge(amount * dir / 100f, time);
	}

	protected void Knockback(Vector2 _force)
	{
		Nudge(_force / 100f);
	}
	
	public void ApplyMomentum(float amount)
	{
		if (baseStats.creatureType == CreatureType.PLAYER)
		{
			// Rough conversion
			Nudge(FacingDirection * amount / 100f);
		}
	}

	public virtual void StopMomentum()
	{
		StopNudging();
	}

	public void StartAttackColliders(string tag)
	{
		foreach (GameObject obj in attackColliders)
		{
			if (obj != null)
			{
				obj.GetComponent<AttackColliderManager>().StartColliding(tag);
			}
		}
	}

	public void StopAttackColliders()
	{
		foreach (GameObject obj in attackColliders)
		{
			if (obj != null)
			{
				obj.GetComponent<AttackColliderManager>().StopColliding();
			}
		}
	}

	// Try to deprecate this method in favor of the NetworkDirectAnimator attribute.
	public void AnimationContinueTriggerEvent(int index)
	{
		AnimationContinueTrigger(index);
	}

	// use this to apply stuff like triple shot automatically
	public virtual void AnimationContinueTrigger(int index)
	{
		ActiveSkill ae = new ActiveSkill();

		BasicSkillInfo currSkill = skillManager.activeCharacterSkills.Find(s => s.id == currentSkillID);

		// This has been copied from Attack(), there is probably a better way to do it.
				  
		if (_direction == index || index == -1)  // index -1 is fallback triggered by player, if they aren't using NetworkedAnimatorSync (local testing stuff)
		{
			if (currSkill != null)
			{
				if (baseStats.stats.Energy >= currSkill.activateCost)
				{
					ae = currSkill.ContinueSkill(this, null);
				}
			}
			
			if (ae != null && !string.IsNullOrEmpty(ae.id))
			{
				activeEffects.RemoveAll(a => a != null && a.id == ae.id);
				activeEffects.Add(ae);
			}
		}
	}
}

[Serializable]
public struct StatValuePair
{
	public StatValuePair(StatValuePair svp)
	{
		stat = svp.stat;
		mode = svp.mode;
		value = svp.value;
	}
	
	public Stat stat;
	public StatMode mode;
	public int value;
}
