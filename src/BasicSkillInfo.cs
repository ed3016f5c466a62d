/*
 * Holds a skill's data and the shared activation, networking and cleanup logic for its subclasses.
 * SetupSkill registers the two static RemoteCall handlers and records this skill's effect prefabs
 * by name in a static table, which must happen before any effect is spawned. ActivateSkill then
 * spends energy, drives the animator, plays sound, applies self buffs and sends a spawn request
 * for each effect prefab. DeactivateSkill disables pooled objects, clears this skill's animation
 * and removes untimed buffs. Sounds and effects travel through RemoteCall only as a GameObject
 * plus strings, so the static receivers look the skill or prefab up again from those.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class BasicSkillInfo : ScriptableObject
{
	#region Public Variables

	[JsonIgnore] public BasicSkillInfo baseSkill;									//the item this info is obtained from if this is a RandomUpgradableSkill

	public string id;
	[JsonIgnore] public string skillName;
	[JsonIgnore] public PlayerClass playerClass;

	[JsonIgnore] public ActivationType activationType;								//determines how our skill is activated

	[JsonIgnore] public float timer			= 0f;

	[JsonIgnore] public Sprite skillIcon;
	[JsonIgnore] public AudioBank audioBank;

    [Tooltip("List of animations used. Will loop through them in order")]
    [JsonIgnore] public List<int> skillAnimationIndexList;
    /// <summary>
    /// Backing field for currentAnimationIndex; writing it directly skips the range check below.
    /// </summary>
    [HideInInspector][JsonIgnore] public int _currentAnimationIndex;
    /// <summary>
    /// Cycles through skillAnimationIndexList: any write past the last entry or below zero resets
    /// to 0, so with 3 entries the index runs 0, 1, 2, 0.
    /// </summary>
    [HideInInspector][JsonIgnore] public int currentAnimationIndex
    {
        get
        {
            return _currentAnimationIndex;
        }
        set
        {
            // With an empty list every write is ignored and the index keeps its old value.
            if (skillAnimationIndexList.Count > 0)
            {
                if (value > (skillAnimationIndexList.Count - 1) || value < 0)
                    _currentAnimationIndex = 0;
                else
                    _currentAnimationIndex = value;
            }
        }
    }

	[JsonIgnore] public int sustainCost = 0;										//the cost to maintain the skill every second (ie. if skillType is activation)
	[JsonIgnore] public bool hasAlternateAttackAnimations;
	[HideInInspector][JsonIgnore] public bool alternateAttackAnimations = false;
    [JsonIgnore] public GameObject prefab;													//the object to instantiate when this skill is activated
	[JsonIgnore] public bool deactivateOnRelease									//should this skill deactivated with the button is released?
		= true;
	[JsonIgnore] public bool disableObjectsOnDeactivate								//should we disable the skill objects that we spawned when deactivating?
		= true;
	[JsonIgnore] public bool enableStaminaRegenOnDeactivate							//should we reenable automatic stamina recovery when deactivating?
		= true;

	[JsonIgnore] public int activateCost											//the cost to use the active skill
		= 10;

	[JsonIgnore] public List<BuffData> selfBuffs = new List<BuffData>();				//the buffs applied to self after using this skill
	[JsonIgnore] public List<BuffData> targetBuffs = new List<BuffData>();				//the buffs applied to target after using this skill

	[JsonIgnore] public int prefabPriority = 5;										//how important the prefab of this skill is?
	[JsonIgnore] public List<GameObject> effectPrefabs = new List<GameObject>();	//a list of game objects that will be instantiated and attached to the character when activated

	#endregion

	#region Private Variables

	/// <summary>
	/// Static, so it is shared by every skill instance; prefabs are keyed by name, and a later
	/// prefab with the same name replaces the earlier one.
	/// </summary>
	private static Dictionary<string, GameObject> registeredEffects = new Dictionary<string, GameObject>();

	#endregion
	
	#region Public Functions

	//gets called at the beginning of a battle to set up skill effects
	public virtual void SetupSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData)
	{
		// The handlers are static and keyed, so the receiving side can run them without any
		// particular skill instance.
		RemoteCall.RegisterHandler<GameObject, string>(RemoteCall.Key.SkillSpawnEffectPrefabByName,
			SpawnEffectPrefabByName);
		RemoteCall.RegisterHandler<GameObject, string, string>(RemoteCall.Key.SkillPlaySound,
			PlaySoundRemotely);

		RegisterEffectPrefabs(baseMovementManager, aggregateData);
	}	
	
	/// <summary>
	/// Returns the prefab of the first upgrade entry whose baseSkillInfo is this exact instance,
	/// falling back to this skill's own prefab when the list is null, no entry matches or the match
	/// has no prefab.
	/// </summary>
	public GameObject GetPrefabFromSkillUpgradeInfos(List<SkillUpgradeInfo> skillUpgradeInfos)
	{
		if(skillUpgradeInfos == null)
			return prefab;
		
		SkillUpgradeInfo sui = skillUpgradeInfos.Find((SkillUpgradeInfo suit) => {
			return suit.baseSkillInfo == this;
		});
			
		if(sui != null && sui.prefab)
			return sui.prefab;
		
		return prefab;
	}

	//activates the skill effects. Should be called on PlayerManager's Activate
	public virtual ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
	{
		// An upgrade's reduction is subtracted from the base cost, e.g. 10 - 3 = 7, and the same
		// reduced value is both checked and spent.
		int realActivateCost = activateCost;
		if(aggregateData != null)
			realActivateCost -= aggregateData.activeCostReduction;

		// Not enough energy returns null and leaves energy, animation, sound and buffs untouched.
		if(baseMovementManager.baseStats.stats.Energy >= realActivateCost)
		{
			baseMovementManager.baseStats.stats.Energy -= realActivateCost;
            
            // The post-increment reads the current entry, then writes index + 1 through the
            // setter, which wraps it back to 0 after the last entry.
            if(skillAnimationIndexList.Count > 0)
                baseMovementManager.animator.SetInteger("SkillNumber", skillAnimationIndexList[currentAnimationIndex++]);
			baseMovementManager.animator.SetTrigger("Attack");

			PlaySound(baseMovementManager, "activate");
			ActivateBuffs(baseMovementManager, selfBuffs);

			SpawnEffectPrefabs(baseMovementManager, aggregateData);

			// Unlike the base ContinueSkill, this result carries the skill object.
			return new ActiveSkill(id) { skillObj = this };
		}
		else
			return null;
	}

	/// <summary>
	/// An upgrade prefab wins only if its prefabPriority number is lower than this skill's, e.g. 3
	/// against the default 5; on a tie or a higher number the skill's own prefab is used.
	/// </summary>
	protected GameObject GetSkillPrefab(SkillUpgradeAggregateData aggregateData)
	{
		if(aggregateData != null
		   && aggregateData.prefab != null
		   && aggregateData.prefabPriority < prefabPriority)
		{
			return aggregateData.prefab;
		}

		return prefab;
	}

	/// <summary>
	/// Only the local character with an audio manager sends the request, and only for a key its
	/// audio bank has; the sound itself is played by PlaySoundRemotely.
	/// </summary>
	public void PlaySound(BaseMovementManager bmm, string key)
	{
		if(bmm.IsLocalBmm && bmm.abm != null && audioBank.HasKey(key))
			RemoteCall.Send(PlaySoundRemotely,
				            bmm.gameObject,
				            id,
				            key);
	}

	/// <summary>
	/// Searches the character's cachedSkills, then altSkills, then comboSkills, and finally
	/// allCharacterSkills, returning the first skill with a matching id, or null when bmm is null
	/// or nothing matches.
	/// </summary>
	public static BasicSkillInfo GetCharacterSkill(BaseMovementManager bmm, string skillId)
	{
		BasicSkillInfo basicSkillInfo = null;

		if(bmm != null)
		{
			SkillManager skillManager = bmm.skillManager;

			SkillData skillData = skillManager.cachedSkills.Find((s) => { return s.skillInfo.id == skillId; });
			if(skillData == null)
				skillData = skillManager.altSkills.Find((s) => { return s.skillInfo.id == skillId; });
			if(skillData == null)
				skillData = skillManager.comboSkills.Find((s) => { return s.skillInfo.id == skillId; });

			if(skillData != null)
				basicSkillInfo = skillData.skillInfo;

			if(basicSkillInfo == null)
				basicSkillInfo = skillManager.allCharacterSkills.Find((s) => { return s.id == skillId; });
		}

		return basicSkillInfo;
	}

	/// <summary>
	/// Receives only the GameObject and strings, so it recovers the skill from that character's
	/// skill manager by id before reading its audio bank.
	/// </summary>
	static void PlaySoundRemotely(GameObject gameObject, string skillId, string key)
	{
		BaseMovementManager bmm = gameObject.GetComponent<BaseMovementManager>();
		
		BasicSkillInfo skill = GetCharacterSkill(bmm, skillId);
		if(skill != null)
		{
			bmm.abm.Play(skill.audioBank.GetClip(key));
		}
		else
		{
			Debug.LogError("couldn't play " + skillId + " " + key);
		}
	}
	
	/// <summary>
	/// Builds a new list, so adding the upgrade's extra prefabs never changes this skill's own
	/// effectPrefabs.
	/// </summary>
	List<GameObject> GetEffectPrefabs(SkillUpgradeAggregateData aggregateData)
	{
		List<GameObject> effectPrefabsList = new List<GameObject>(effectPrefabs);
		if(aggregateData != null && aggregateData.effectPrefabs != null)
		{
			effectPrefabsList.AddRange(aggregateData.effectPrefabs);
		}

		return effectPrefabsList;
	}

	/// <summary>
	/// Only records prefabs by name; spawning happens later through SpawnEffectPrefabByName.
	/// </summary>
	void RegisterEffectPrefabs(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
	{
		foreach(GameObject effectPrefab in GetEffectPrefabs(aggregateData))
		{
			registeredEffects[effectPrefab.name] = effectPrefab;
		}
	}

	/// <summary>
	/// Sends only each prefab's name; the receiver resolves it through registeredEffects, so
	/// SetupSkill must have registered it there.
	/// </summary>
	protected void SpawnEffectPrefabs(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
	{
		foreach(GameObject effectPrefab in GetEffectPrefabs(aggregateData))
		{
			RemoteCall.Send(SpawnEffectPrefabByName,
				            bmm.gameObject,
				            effectPrefab.name);
		}
	}

	/// <summary>
	/// Logs an error and spawns nothing when the object has no BaseMovementManager or the name was
	/// never registered.
	/// </summary>
	static void SpawnEffectPrefabByName(GameObject gameObject, string name)
	{
		BaseMovementManager bmm = gameObject.GetComponent<BaseMovementManager>();
		if(bmm == null)
		{
			Debug.LogError("BasicSkillInfo.SpawnEffectPrefabByName: couldn't find BaseMovementManager");

		}
		else if(!registeredEffects.ContainsKey(name))
		{
			Debug.LogError("BasicSkillInfo.SpawnEffectPrefabByName: couldn't find prefab \"" + name + "\"");

		}
		else
		{
			GameObject effectPrefab = registeredEffects[name];
			
			// The instance is parented under SceneParent rather than the character, placed at the
			// character's current position, and initialised with the character if it has a
			// SpawnedSkillEffect.
			Transform t = GameObject.Instantiate(effectPrefab).transform;
			t.parent = SceneParent.InstanceTransform;
			t.position = bmm.transform.position;

			SpawnedSkillEffect sse = t.GetComponent<SpawnedSkillEffect>();
			if(sse != null)
			{
				sse.Init(bmm);
			}
		}
	}

	/// <summary>
	/// Hook for subclasses; does nothing here.
	/// </summary>
	public virtual void DelayedActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
	}

	/// <summary>
	/// Default passes the incoming damage through unchanged.
	/// </summary>
	public virtual DamageInfo ActivateOnDefense(BaseMovementManager bmm, DamageInfo damageInfo)
	{
		return damageInfo;
	}
	
	//deactivates the skill, this typically means we disable the skilleffect object that we spawned at the start of the battle
	public virtual void DeactivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
	{
		if(disableObjectsOnDeactivate)
		{
			// Pooled objects are grouped by skill id, so only this skill's objects are moved back
			// to the character and disabled; null entries are skipped.
			Dictionary<string, List<GameObject>> dict = baseMovementManager.skillObjPool;
			if(dict != null && dict.ContainsKey(id))
			{
				foreach(GameObject objectToDeactivate in dict[id])
				{
					if(objectToDeactivate == null)
						continue;
				
					if(disableObjectsOnDeactivate)
					{
						objectToDeactivate.transform.position = baseMovementManager.transform.position;
						objectToDeactivate.SetActive(false);
					}
				}
			}
		}

		// Resets the animator only when the current SkillNumber belongs to this skill, so another
		// skill's animation is left running; -1 marks no skill.
		if(skillAnimationIndexList.Contains(baseMovementManager.animator.GetInteger("SkillNumber")))
		{
            baseMovementManager.animator.ResetTrigger("Attack");
			baseMovementManager.animator.SetInteger("SkillNumber", -1);
		}

		PlaySound(baseMovementManager, "deactivate");
		DeactivateBuffs(baseMovementManager, selfBuffs);
	}

	public virtual ActiveSkill ContinueSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
	{
		// Returns an ActiveSkill with only the id, without skillObj.
		return new ActiveSkill(id);
	}
	
	//called from Player Manager's Update
	public virtual bool UpdateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
	{
		// Default reports true every update.
		return true;
	}

	//should set the buffs on player and target
	public virtual void ActivateBuffs(BaseMovementManager bmm, List<BuffData> buffDataList)
	{
		foreach(BuffData b in buffDataList) 
		{
			// Each call wraps every BuffData in a new BuffEffect, so activating twice adds the
			// buffs twice.
			BuffEffect buffEffect = new BuffEffect(b);
			
			bmm.AddActiveEffect(buffEffect);
		}
	}

	public virtual void DeactivateBuffs(BaseMovementManager bmm, List<BuffData> buffDataList)
    {
		foreach(BuffData b in buffDataList)
        {
            // Buffs with a positive duration run out on their own; only untimed buffs, duration 0
            // or less, are removed here by name.
            if(b.duration > 0)
            {
                // will be removed by the buff eventually
                continue;
            }
            else
            {
				bmm.RemoveActiveEffect(b.name);
            }
        }
    }

    #endregion
}
