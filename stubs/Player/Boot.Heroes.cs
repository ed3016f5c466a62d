// The start: the heroes of the classes, their class data and palettes, and the hub's wisp, as their prefabs would hold them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PlayerHost
{
	public static partial class Boot
	{
		static SongweaverChargeManager chargeManagerPrefab;

		static List<PlayerClassData> Classes()
		{
			if (classes != null && classes.TrueForAll(c => c != null && c.prefab != null)) return classes;
			classes = new List<PlayerClassData>();
			Color[] colors = { new Color(0.85f, 0.2f, 0.2f), new Color(0.3f, 0.5f, 0.95f), new Color(0.3f, 0.8f, 0.3f), new Color(0.7f, 0.3f, 0.85f),
				new Color(0.95f, 0.75f, 0.2f), new Color(0.95f, 0.5f, 0.15f), new Color(0.6f, 0.9f, 0.95f) };
			foreach (PlayerClass pc in System.Enum.GetValues(typeof(PlayerClass)))
			{
				PlayerClassData d = ScriptableObject.CreateInstance<PlayerClassData>();
				d.name = pc + "ClassData";
				d.playerClass = pc;
				d.defaultName = pc.ToString();
				d.color = colors[(int)pc % colors.Length];
				d.stats = new BaseStatData { strength = 20, intellect = 20, spirit = 10 };  // hits of 10, energy back at 7 a second
				var clips = new List<AnimationClip>();
				d.prefab = HeroPrefab(pc, d, clips);
				if (pc != PlayerClass.Songweaver)  // its notes and songs set their skill numbers: no state takes the notes' (1) while a song plays
					clips.Add(State("AttackOther", 0.3f, null, -1, "Attack"));  // a skill that sets no skill number
				foreach (BasicSkillInfo skill in d.skills) skill.playerClass = pc;
				d.paletteSwaps = new PaletteSwap[5];
				// Each palette swap gets sprites made with new and an override controller handed
				// its clip array directly. In Unity a Sprite comes only from Sprite.Create, and a
				// controller's animationClips can only be read. Here those objects simply hold the
				// values an imported asset would.
				for (int i = 0; i < 5; i++)
					d.paletteSwaps[i] = new PaletteSwap { baseColor = Color.Lerp(d.color, Color.white, i * 0.15f),
						animator = new AnimatorOverrideController { name = pc + "Palette" + i, animationClips = clips.ToArray() },
						characterSprite = new Sprite { name = pc + "Sprite" }, portrait = new Sprite { name = pc + "Portrait" }, pixelPortrait = new Sprite { name = pc + "PixelPortrait" } };
				classes.Add(d);
			}
			return classes;
		}

		// A class's hero as its prefab holds it: the class controls, attack and charge colliders, the skills in key order
		// (attack, skill, defend, second skill) with the prefabs they spawn, and the clips whose events the skills wait for.
		static GameObject HeroPrefab(PlayerClass pc, PlayerClassData d, List<AnimationClip> clips)
		{
			GameObject g;
			switch (pc)
			{
				case PlayerClass.Spellblade:
				{
					g = CharacterPrefab<PlayerControls>("Spellblade");
					var combo = Skill<SpellbladeNormalAttack_Combo>("spellblade_combo", 0, 1);
					combo.selfBuffs.Add(Buff("SpellbladeCombo", 1f));
					combo.selfBuffs[0].hiddenFromUI = true;  // the combo's counter: without useBuff it raises no buff, so shows no icon
					combo.prefab = Projectile<ProjectileLogic>("Tornado");
					combo.tornadoHints = new List<GameObject> { Placeholder("TornadoHint1"), Placeholder("TornadoHint2") };
					var swing = Skill<SpellBladeAoESwingSwordAttack>("spellblade_aoe", 20, 2);
					swing.attackRange = 1f;
					swing.attackRadius = 1.2f;
					swing.damageMultiplier = 2f;
					swing.prefab = Placeholder("SwingFX");
					var tornado = Skill<Tornado>("spellblade_tornado", 0, 3, ActivationType.Held);
					tornado.sustainCost = 5;
					tornado.timer = 0.3f;
					ChargeColliderManager ccm = ChargeCollider(g, false);
					ccm.skill = tornado;
					ccm.hitOnTick = true;
					d.skills = new List<BasicSkillInfo> { combo, swing, tornado };
					clips.Add(State("AreaSwing", 0.4f, null, 2, "Attack", Event("AnimationDelayedStartTrigger", 0.15f)));
					for (int i = 1; i <= 3; i++)  // one swing state per combo hit, all tagged with the combo's id
					{
						AnimationClip swingN = State("Combo" + i, 0.5f, "spellblade_combo", i, "Attack", Event("TriggerAttack", 0.1f));
						swingN.condition = "ComboCount";
						clips.Add(swingN);
					}
					break;
				}
				case PlayerClass.Druid:
				{
					g = CharacterPrefab<DruidControls>("Druid");
					var staff = Skill<SkillBasicMeleeAttack>("druid_staff", 0, 1);
					var leaf = Skill<SkillBasicRangedAttack>("druid_leaf", 10, 2);
					leaf.prefab = Projectile<ProjectileLogic>("Leaf");
					LeafLogic ll = leaf.prefab.AddComponent<LeafLogic>();
					ll.spriteChild = Child(leaf.prefab, "Sprite");
					var wolf = Skill<DruidWolfTransform>("druid_wolf", 10, 3, ActivationType.Toggled);
					wolf.sustainCost = 5;
					wolf.timer = 1f;
					wolf.wolfBuff = Buff("WolfForm", 0f, 10);
					d.skills = new List<BasicSkillInfo> { staff, leaf, wolf };
					clips.Add(State("Staff", 0.3f, null, 1, "Attack", Event("TriggerAttack", 0.1f)));
					clips.Add(State("Leaf", 0.3f, null, 2, "Attack", Event("AnimationContinueTriggerEvent", 0.1f, -1)));
					// The wolf's controller is made with new and given its one clip. Unity's
					// RuntimeAnimatorController exposes animationClips only for reading, and its
					// clips come from an animator asset.
					wolf.wolfAnimator = new RuntimeAnimatorController { name = "Wolf", animationClips = new[] { State("Bite", 0.3f, null, 1, "Attack", Event("TriggerAttack", 0.1f)) } };
					break;
				}
				case PlayerClass.Witch:
				{
					g = CharacterPrefab<PlayerControls>("Witch");
					var stab = Skill<WitchMeleeAttack>("witch_stab", 0, 1);
					var beam = Skill<BeamSkill>("witch_beam", 10, 2, ActivationType.Held);
					beam.sustainCost = 3;
					beam.timer = 0.2f;
					beam.beamWidthLevels = new List<Vector2> { new Vector2(0.5f, 0.5f) };
					beam.prefab = Engine.NewPrefab("Beam");
					beam.prefab.AddComponent<WitchBeamLogic>().damageLayerMask = LayerMask.GetMask("Enemy");
					var charge = Skill<WitchChargeAttack>("witch_chargestab", 15, 3);
					var blood = Skill<WitchBloodFieldSkill>("witch_bloodfield", 15, 4);
					blood.attackRadius = 1f;
					blood.prefab = Placeholder("BloodField");
					blood.prefab.AddComponent<CircleCollider2D>().isTrigger = true;
					WitchBloodField field = blood.prefab.AddComponent<WitchBloodField>();
					field.objects = new List<GameObject>();
					field.damageLayerMask = LayerMask.GetMask("Enemy");
					field.damageTargets = true;
					field.tick = 0.5f;
					field.duration = 5f;
					ChargeCollider(g, false).GetComponent<Collider2D>().enabled = false;
					d.skills = new List<BasicSkillInfo> { stab, beam, charge, blood };
					clips.Add(State("Stab", 0.3f, null, 1, "Attack", Event("TriggerAttack", 0.1f)));
					clips.Add(State("Beam", 0.2f, null, 2, "Attack", Event("AnimationContinueTriggerEvent", 0.1f, -1)));
					clips.Add(State("ChargeStab", 0.4f, null, 3, "Attack", Event("EnableChargeCollider", 0f), Event("AnimationContinueTriggerEvent", 0.3f, -1),
						Event("DisableChargeCollider", 0.4f)));
					clips.Add(State("BloodField", 0.3f, null, 4, "Attack", Event("AnimationDelayedStartTrigger", 0.1f)));
					break;
				}
				case PlayerClass.SunCultist:
				{
					g = CharacterPrefab<PlayerControls>("SunCultist");
					g.AddComponent<NetworkIdentity>();
					LinearSpawner trail = g.AddComponent<LinearSpawner>();
					trail.prefab = Placeholder("FlameTrail");
					trail.enabled = false;
					var swipe = Skill<SunCultistFlameSwipe>("suncultist_flameswipe", 0, 1);
					swipe.sustainCost = 5;
					swipe.prefab = Projectile<HomingProjectileLogic>("Flame");
					var chakram = Skill<SunCultistChakram>("suncultist_chakram", 15, 2, ActivationType.Held);
					chakram.prefab = Projectile<HomingProjectileLogic>("Chakram");
					chakram.prefab.GetComponent<ProjectileLogic>().bulletLifeTime = 3f;
					chakram.prefab.GetComponent<ProjectileLogic>().destroyOnCollide = false;
					LinearSpawner flames = chakram.prefab.AddComponent<LinearSpawner>();
					flames.prefab = trail.prefab;
					var tackle = Skill<SunCultistFlameTackle>("suncultist_flametackle", 10, 3);
					tackle.explodeOnFinish = true;
					tackle.attackRadius = 1.5f;
					tackle.prefab = Placeholder("FlameExplosion");
					ChargeCollider(g, false);
					var prayer = Skill<SunCultistSolarPrayer>("suncultist_solarprayer", 20, 4, ActivationType.Held);
					prayer.prefab = Projectile<SunCultistSolarPrayerReticle>("SolarReticle");
					SunCultistSolarPrayerFireball fireball = Projectile<SunCultistSolarPrayerFireball>("SolarFireball").GetComponent<SunCultistSolarPrayerFireball>();
					fireball.explosionLayerMask = LayerMask.GetMask("Enemy");
					fireball.bulletLifeTime = 0.3f;
					prayer.prefab.GetComponent<ProjectileLogic>().prefabToSpawn = fireball.gameObject;
					d.skills = new List<BasicSkillInfo> { swipe, chakram, tackle, prayer };
					clips.Add(State("FlameSwipe", 0.4f, null, 1, "Attack", Event("TriggerAttack", 0.1f), Event("AnimationContinueTriggerEvent", 0.35f, -1)));  // a flame flies once held past 0.32 s
					clips.Add(State("FlameTackle", 0.5f, null, 3, "Attack", Event("AnimationDelayedStartTrigger", 0.05f), Event("OnSpecialFinished", 0.45f)));
					break;
				}
				case PlayerClass.Songweaver:
				{
					g = CharacterPrefab<SongweaverControls>("Songweaver");
					SongweaverControls sw = g.GetComponent<SongweaverControls>();
					g.AddComponent<SongweaverChargeRemote>();
					sw.musicBarAnimator = Child(g, "MusicBar").AddComponent<Animator>();
					sw.buttonAnimators = new List<Animator>();
					d.skills = new List<BasicSkillInfo>();
					for (int i = 0; i < 3; i++)
					{
						sw.buttonAnimators.Add(Child(sw.musicBarAnimator.gameObject, "Note" + i).AddComponent<Animator>());
						var note = Skill<MusicNote>("songweaver_note" + i, 0, 1);
						note.noteIndex = i;
						d.skills.Add(note);
					}
					// songs 4n (one note n) and 4n+1+m (note n, then note m)
					for (int i = 0; i < 12; i++)
					{
						var song = Skill<SongweaverSong>("songweaver_song" + i, 10, 5);
						song.directAttackSong = i % 4 == 0;
						song.attackRadius = 2f;
						song.prefab = Placeholder("SongAura");
						song.chargesToRelease = new List<SongweaverCharge> { SongweaverChargeManagerPrefab().chargePrefabs[i % 3] };
						d.comboSkills.Add(song);
					}
					clips.Add(State("PlaySong", 0.3f, "song", -1, null, Event("OnSongStarted", 0.1f)));
					AnimationClip songClip = State("Song", 0.5f, "song", 5, "Attack", Event("OnReadyForSong", 0.4f));
					songClip.next = "SongEnd";  // played out with no song queued: the music bar closes
					clips.Add(songClip);
					clips.Add(State("SongEnd", 0.1f, null, -1, null, Event("EndSong", 0f)));
					break;
				}
				case PlayerClass.Snowdancer:
				{
					g = CharacterPrefab<SnowdancerControls>("Snowdancer");
					GameObject icy = Placeholder("IcyPatch");
					icy.AddComponent<DeleteMeInTime>().lifeTime = 3f;
					Set(g.GetComponent<SnowdancerControls>(), "icySurfacePrefab", icy);
					var storm = Skill<InnerStormSkill>("snowdancer_innerstorm", 15, 1, ActivationType.Held);
					storm.disableObjectsOnDeactivate = false;
					storm.prefab = Projectile<InnerStormProjectileLogic>("IceShard");
					storm.prefab.GetComponent<ProjectileLogic>().speed = 100f;
					storm.prefab.GetComponent<ProjectileLogic>().bulletLifeTime = 4f;
					storm.snowBuddyPrefab = Placeholder("SnowPuppet");
					storm.snowBuddyPrefab.AddComponent<SnowPuppet>();
					var dance = Skill<BasicSkillInfo>("snowdancer_snowdance", 20, 2);
					d.skills = new List<BasicSkillInfo> { storm, dance };
					clips.Add(State("GatherStorm", 0.3f, null, 1, "Attack"));
					clips.Add(State("SnowDanceStart", 0.3f, null, 2, "Attack", Event("BeginSnowDance", 0.05f)));  // not "SnowDance": the dance's bool of that name would restart it
					break;
				}
				default:  // the ritualist gathers orbs; no skill in the code spends them, so it fights with the generic swing
				{
					g = CharacterPrefab<PlayerControls>(pc.ToString());
					RitualistOrbManager orbs = g.AddComponent<RitualistOrbManager>();
					GameObject orb = Placeholder("RitualistOrb");
					Set(orbs, "orbPrefab", orb.AddComponent<RitualistOrb>());
					Set(orbs, "followTarget", g.transform);
					d.skills = new List<BasicSkillInfo> { Skill<SkillBasicMeleeAttack>("ritualist_swing", 0, 1) };
					clips.Add(State("Swing", 0.3f, null, 1, "Attack", Event("TriggerAttack", 0.1f)));
					break;
				}
			}
			g.layer = LayerMask.NameToLayer("Player");
			GameObject hit = Child(g, "AttackCollider");
			hit.AddComponent<CircleCollider2D>().isTrigger = true;
			hit.GetComponent<CircleCollider2D>().radius = 0.8f;
			hit.AddComponent<AttackColliderManager>();
			g.GetComponent<PlayerControls>().attackColliders = new List<GameObject> { hit };
			g.GetComponent<BaseStatsManager>().DamageImpactFX = Placeholder("Impact");
			g.GetComponent<BaseStatsManager>().chargingFlash = new AnimationCurve { keys = new[] { new Keyframe { time = 0f, value = 0f },
				new Keyframe { time = 0.5f, value = 1f }, new Keyframe { time = 1f, value = 0f } } };
			// An online game's server spawns the hero on the clients, which make it from the prefab registered under its asset id; its
			// position goes to the other games, its remote calls through its RemoteCall.
			if (g.GetComponent<NetworkIdentity>() == null)
			{
				g.AddComponent<NetworkIdentity>();
			}
			g.AddComponent<NetworkPlayerManager>();
			g.AddComponent<NetworkTransform>();
			g.AddComponent<RemoteCall>();
			ClientScene.RegisterPrefab(g);
			heroPrefab = g;
			return g;
		}

		static ChargeColliderManager ChargeCollider(GameObject hero, bool active)
		{
			GameObject c = Child(hero, "ChargeCollider");
			c.AddComponent<CircleCollider2D>().isTrigger = true;
			c.GetComponent<CircleCollider2D>().radius = 0.6f;
			ChargeColliderManager ccm = c.AddComponent<ChargeColliderManager>();
			ccm.bmm = hero.GetComponent<BaseMovementManager>();
			hero.GetComponent<BaseMovementManager>().chargeCollider = c;
			c.SetActive(active);
			return ccm;
		}

		static T Skill<T>(string id, int cost, int animation, ActivationType activation = ActivationType.Pressed) where T : BasicSkillInfo
		{
			T s = ScriptableObject.CreateInstance<T>();
			s.name = s.id = s.skillName = id;
			s.activateCost = cost;
			s.activationType = activation;
			s.skillAnimationIndexList = new List<int> { animation };
			s.audioBank = ScriptableObject.CreateInstance<AudioBank>();
			AttackSkillInfo a = s as AttackSkillInfo;
			if (a != null) { a.layerName = "Enemy"; a.layerMask = LayerMask.GetMask("Enemy"); }
			return s;
		}

		static BuffData Buff(string name, float duration, int strength = 0)
		{
			BuffData b = ScriptableObject.CreateInstance<BuffData>();
			b.name = b.buffName = name;
			b.duration = duration;
			b.tick = 0f;
			if (strength != 0) b.statChanges.Add(new StatValuePair { stat = Stat.Strength, mode = StatMode.Normal, value = strength });
			return b;
		}

		// A blank art placeholder.
		static GameObject Placeholder(string name)
		{
			GameObject g = Engine.NewPrefab(name);
			g.AddComponent<SpriteRenderer>();
			return g;
		}

		// A player's projectile: a body, a trigger and its logic, hitting the Enemy layer.
		static GameObject Projectile<T>(string name) where T : ProjectileLogic
		{
			GameObject g = Placeholder(name);
			g.AddComponent<Rigidbody2D>();
			g.AddComponent<CircleCollider2D>().isTrigger = true;
			g.GetComponent<CircleCollider2D>().radius = 0.3f;
			T p = g.AddComponent<T>();
			p.projectileType = ProjectileLogic.ProjectileType.Player;
			p.damageLayerMask = LayerMask.GetMask("Enemy");
			return g;
		}

		// A state of the hero's controller: entered by its trigger when SkillNumber holds its number (or by its name), back to Idle when played out.
		static AnimationClip State(string name, float length, string tag, int skillNumber, string trigger, params AnimationEvent[] events)
		{
			// The clip itself carries its state's transition: its tag, trigger, SkillNumber
			// condition and the Idle state it returns to, and its length is set here. In Unity,
			// AnimationClip has a read-only length and none of these members, since transitions
			// live in the Animator Controller. A negative skillNumber leaves condition null, so a
			// clip such as AttackOther with -1 is entered by its trigger or name alone.
			return new AnimationClip { name = name, length = length, tag = tag, trigger = trigger, condition = skillNumber < 0 ? null : "SkillNumber",
				conditionValue = skillNumber, next = "Idle", events = events };
		}

		static AnimationEvent Event(string function, float time, int parameter = 0)
		{
			return new AnimationEvent { functionName = function, time = time, intParameter = parameter };
		}

		// The songweaver's charge manager, with a charge of each type a song releases.
		static SongweaverChargeManager SongweaverChargeManagerPrefab()
		{
			if (chargeManagerPrefab != null) return chargeManagerPrefab;
			chargeManagerPrefab = Engine.NewPrefab("SongweaverChargeManager").AddComponent<SongweaverChargeManager>();
			chargeManagerPrefab.chargePrefabs = new List<SongweaverCharge>();
			System.Type[] kinds = { typeof(SongweaverChargeImpact), typeof(SongweaverChargeProtection), typeof(SongweaverChargeSpirit) };
			for (int i = 0; i < kinds.Length; i++)
			{
				GameObject c = Placeholder(kinds[i].Name);
				c.AddComponent<Animator>();
				SongweaverCharge charge = (SongweaverCharge)c.AddComponent(kinds[i]);
				charge.chargeType = i;
				charge.targetLayerMask = LayerMask.GetMask("Player");
				chargeManagerPrefab.chargePrefabs.Add(charge);
			}
			return chargeManagerPrefab;
		}

		// The wisp a player walks the hub as: a character object like the hero's.
		static GameObject WispPrefab()
		{
			if (wispPrefab == null) wispPrefab = CharacterPrefab<PlayerControls>("Wisp");
			return wispPrefab;
		}

		static GameObject CharacterPrefab<T>(string name) where T : PlayerControls
		{
			GameObject g = Engine.NewPrefab(name);
			g.tag = "Player";
			g.layer = LayerMask.NameToLayer("Player");
			GameObject arrow = Child(g, "AimArrow");
			GameObject feet = Child(g, "FootParticles");
			GameObject shadow = Child(g, "ShadowCaster");
			GameObject light = Child(g, "PointLight");
			GameObject spirit = Child(g, "SpiritFX");
			GameObject totem = Child(g, "TotemCollider");
			totem.SetActive(false);
			g.AddComponent<SpriteRenderer>();
			g.AddComponent<Rigidbody2D>();
			g.AddComponent<CircleCollider2D>();
			g.AddComponent<Animator>();
			g.AddComponent<AudioBankManager>();
			g.AddComponent<BaseStatsManager>().creatureType = CreatureType.PLAYER;
			T pc = g.AddComponent<T>();
			pc.aimArrowSprite = arrow.AddComponent<SpriteRenderer>();
			pc.footParticles = feet.AddComponent<ParticleSystem>();
			pc.shadowCaster = shadow.AddComponent<Light2D>();
			pc.pointLight = light.AddComponent<Light>();
			pc.attentionPrefab = AttentionPrefab();
			pc.spiritFX = spirit;
			pc.totemCollider = totem;
			totem.AddComponent<CircleCollider2D>().isTrigger = true;
			totem.AddComponent<ReviveTotemLogic>();
			pc.shadow = Child(g, "Shadow").AddComponent<SpriteRenderer>();
			pc.reviveFXPrefab = ReviveFXPrefab();
			g.GetComponent<BaseStatsManager>().DamageImpactFX = ImpactFXPrefab();
			return g;
		}

		// The burst of light where a character is revived or appears.
		static GameObject ReviveFXPrefab()
		{
			if (reviveFXPrefab != null) return reviveFXPrefab;
			reviveFXPrefab = Engine.NewPrefab("ReviveFX");
			reviveFXPrefab.AddComponent<ParticleSystem>();
			return reviveFXPrefab;
		}

		// The mark a character shows when its player presses interact with nothing to use.
		static GameObject AttentionPrefab()
		{
			GameObject a = Engine.NewPrefab("Attention");
			a.AddComponent<SpriteRenderer>();
			return a;
		}
	}
}
