/*
 * Tests that build small scenes by hand (game manager, heroes, hit targets, UI pieces) and step
 * them frame by frame through Engine to check class skills, enemy AI, arenas, the boss bar,
 * constellations, camp, cooking and familiars. Each test begins with Engine.Reset() and then calls
 * the builders it needs, in order. Most builders create a GameObject inactive, add components and
 * fill their fields, and only then activate it, so the components start with their fields already
 * set. The static ice, plain and salt fields are reassigned by each Kitchen call, so cooking tests
 * call Kitchen before reading them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestSetup;

// Jobs J28-J38: class skill sets, enemies, arenas, bosses, constellations, camp, cooking, familiars.
public class SkillsProgressTests
{
	// Counts the "Damage" messages that skills and projectiles send to what they hit.
	public class DamageProbe : MonoBehaviour
	{
		/// <summary>
		/// Incremented once per Damage message, whatever the DamageInfo holds, so a value of 1
		/// means exactly one hit.
		/// </summary>
		public int hits;
		/// <summary>
		/// Stays null until a Ping message arrives; the arena test reads it to see whether the
		/// second wave's InvokeFunction action has run.
		/// </summary>
		public string lastMessage;
		/// <summary>
		/// Kept private: Unity's SendMessage finds receivers by method name, so these names must
		/// match the message strings.
		/// </summary>
		void Damage(DamageInfo d) { hits++; }
		void Ping() { lastMessage = "Ping"; }
	}

	/// <summary>
	/// Release by default; Kitchen passes Demo to check the demo path. Tests that need a camp level
	/// overwrite lastLoadedLevel after this call, as the familiar camp test does.
	/// </summary>
	static GameManager Game(GameMode mode = GameMode.Release)
	{
		GameManager gm = Dormant<GameManager>("GameManager");
		gm.mode = mode;
		Set(typeof(GameManager), "instance", gm);
		GameManager.lastLoadedLevel = "Level";
		return gm;
	}

	// Something that can be hit: a collider on the Enemy layer with a probe.
	static DamageProbe Target(Vector3 pos)
	{
		var g = new GameObject("Target");
		// The layer matters: the fireball's explosionLayerMask is LayerMask.GetMask("Enemy"), so
		// its blast only finds colliders on this layer.
		g.layer = LayerMask.NameToLayer("Enemy");
		g.tag = "Enemy";
		g.transform.position = pos;
		// With radius 0.3, the far target's collider (centre at x = 6) stays outside a blast of
		// radius 2 at the origin, while the near one (centre about 1.41 away) is inside.
		g.AddComponent<CircleCollider2D>().radius = 0.3f;
		return g.AddComponent<DamageProbe>();
	}

	/// <summary>
	/// Built in memory with name and id equal. The single animation index 0 means any code that
	/// picks from skillAnimationIndexList finds an entry.
	/// </summary>
	static T Skill<T>(string id, int cost) where T : BasicSkillInfo
	{
		T s = ScriptableObject.CreateInstance<T>();
		s.name = id;
		s.id = id;
		s.activateCost = cost;
		s.skillAnimationIndexList = new List<int> { 0 };
		return s;
	}

	/// <summary>
	/// With no using System, Object here is UnityEngine.Object. By Unity's default,
	/// FindObjectsOfType returns only active objects, so destroyed or hidden ones drop out of the
	/// count.
	/// </summary>
	static int Count<T>() where T : Object => Object.FindObjectsOfType<T>().Length;

	// ---- J28 Ritualist ----
	static RitualistOrbManager Ritualist(InputAccess access)
	{
		// The hero is deactivated before the orb manager is added, so the manager first starts, on
		// reactivation, with orbPrefab and followTarget already set. The hero's own controls and
		// stats are then disabled, so during frame runs only the orb manager updates.
		Game();
		PlayerControls pc = Hero("Ritualist", Vector3.zero);
		pc.inputAccess = access;
		GameObject orbPrefab = Engine.NewPrefab("Orb");
		orbPrefab.AddComponent<RitualistOrb>();
		pc.gameObject.SetActive(false);
		RitualistOrbManager rom = pc.gameObject.AddComponent<RitualistOrbManager>();
		Set(rom, "orbPrefab", orbPrefab.GetComponent<RitualistOrb>());
		Set(rom, "followTarget", pc.transform);
		pc.gameObject.SetActive(true);
		pc.enabled = false;
		pc.baseStats.enabled = false;
		return rom;
	}

	[Fact]
	public void Ritualist_OrbsGatherUpToThreeAndASkillUsesOne()
	{
		Engine.Reset();
		RitualistOrbManager rom = Ritualist(InputAccess.AllowAll);

		// After 180 frames exactly three orbs are expected, not one per frame, which checks the
		// cap.
		Engine.RunFrames(180);
		Assert.Equal(3, Count<RitualistOrb>());
		Assert.True(rom.HasOrb);
		Assert.True(rom.GetComponent<Animator>().GetBool("HasOrb"));

		// The Step lets Unity finish destroying the used orb at the end of the frame, so the count
		// drops from 3 to 2.
		rom.UseOrb();
		Engine.Step();
		Assert.Equal(2, Count<RitualistOrb>());
	}

	/// <summary>
	/// Only one data row; the access value is set on the hero before the orb manager starts.
	/// </summary>
	[Theory]
	[InlineData(InputAccess.OnlyMenu)]
	public void Ritualist_NoOrbsGatherWhileAMenuHoldsInput(InputAccess access)
	{
		Engine.Reset();
		RitualistOrbManager rom = Ritualist(access);
		Engine.RunFrames(120);
		Assert.Equal(0, Count<RitualistOrb>());
		Assert.False(rom.HasOrb);
	}

	// ---- J29 Sun Cultist: solar prayer fireball ----
	static SunCultistSolarPrayerFireball Fireball(PlayerControls caster, BuffData selfBuff)
	{
		// Blast radius 2 and a 0.5 s destroyDelay. The components get their fields while the
		// object is inactive.
		var g = new GameObject("Fireball");
		g.SetActive(false);
		g.AddComponent<Rigidbody2D>();
		g.AddComponent<SpriteRenderer>();
		var fb = g.AddComponent<SunCultistSolarPrayerFireball>();
		fb.projectileType = ProjectileLogic.ProjectileType.Player;
		fb.explosionLayerMask = LayerMask.GetMask("Enemy");
		fb.radius = 2f;
		fb.destroyDelay = 0.5f;
		g.SetActive(true);
		// The self-buff target and buff are set before ShootProjectile, so they are in place when
		// the shot starts.
		fb.SelfBuffTarget = caster;
		fb.SelfBuff = selfBuff;
		fb.ShootProjectile(Vector2.zero, new DamageInfo(caster, Skill<AttackSkillInfo>("solar", 0)), new List<BuffData>());
		return fb;
	}

	[Fact]
	public void SunCultist_FireballBlastHitsAllAroundAndBuffsANearbyCaster()
	{
		Engine.Reset();
		Game();
		Players(1, true);
		PlayerControls caster = PlayerManager.GetPlayerInSlot(0).controls;
		BuffData buff = ScriptableObject.CreateInstance<BuffData>();
		buff.name = "SolarBlessing";
		buff.duration = 5f;
		DamageProbe near = Target(new Vector3(1f, 1f, 0)), far = Target(new Vector3(6f, 0, 0));

		SunCultistSolarPrayerFireball fb = Fireball(caster, buff);
		// The fireball is set off by sending it a Damage message with an empty DamageInfo. At the
		// 60 frames a second that the 11 * 60 and 4 * 60 counts in this file assume, the next 40
		// frames outlast the 0.5 s destroyDelay.
		fb.gameObject.SendMessage("Damage", new DamageInfo());
		Engine.RunFrames(40);

		// Worked case: the near target at (1, 1) is about 1.41 from the origin, within radius 2,
		// so it takes one hit; the far one at (6, 0) takes none.
		Assert.Equal(1, near.hits);
		Assert.Equal(0, far.hits);
		Assert.Contains(caster.activeEffects, e => e.id == "SolarBlessing");
		// Unity's overloaded == makes a destroyed object compare equal to null, so this checks
		// that the fireball was destroyed.
		Assert.True(fb == null);
	}

	// J30 Songweaver: HeroSkillTests plays a song by key.

	// ---- J31 Snowdancer: inner-storm shards ----
	[Fact]
	public void Snowdancer_ShardFreezesAndFliesIntoItsTarget()
	{
		Engine.Reset();
		Game();
		Players(1, true);
		var g = new GameObject("Shard");
		g.SetActive(false);
		g.AddComponent<Rigidbody2D>();
		var shard = g.AddComponent<InnerStormProjectileLogic>();
		// With destroyOnFinished off, the shard must still exist after its first 60 frames; it is
		// expected to vanish only after it approaches the target.
		shard.destroyOnFinished = false;
		g.SetActive(true);
		var dInfo = new DamageInfo();
		// Ties the shot to player slot 0, the one hero made by Players(1, true).
		dInfo.damageData.damageSourcePlayerSlot = 0;
		shard.ShootProjectile(Vector2.zero, dInfo, new List<BuffData>());
		// Checked right after the shot, before any frame, so ShootProjectile itself has to set the
		// freezing flag.
		Assert.True(shard.dInfo.damageData.isFreezing);
		Engine.RunFrames(60);
		Assert.True(shard != null);

		var target = new GameObject("StormTarget");
		target.transform.position = new Vector3(3f, 1f, 0);
		// The target at (3, 1) is about 3.16 units from the shard's start; 180 frames are given
		// for the shard to reach it and be destroyed.
		shard.ApproachTarget(target.transform);
		Engine.RunFrames(180);

		Assert.True(shard == null);
	}

	// ---- J32 Enemy AI ----
	static BasicEnemyAI Enemy(Vector3 pos)
	{
		return Creature<BasicEnemyAI>("Enemy", "Enemy", CreatureType.ENEMY, pos);
	}

	/// <summary>
	/// The camera is tagged MainCamera and sits at z = -10 over the origin; enemies near the origin
	/// count as close to it, and enemies far along x do not.
	/// </summary>
	static void EnemyWorld()
	{
		Game();
		Players(1, true);
		var cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 0, -10);
		cam.AddComponent<Camera>();
		new GameObject("EnemyAIManager").AddComponent<EnemyAIManager>();
	}

	[Fact]
	public void Enemy_RegistersAndSleepsFarFromTheCamera()
	{
		Engine.Reset();
		EnemyWorld();
		// Near is 5 units from the camera's x and y, far is 30.
		BasicEnemyAI near = Enemy(new Vector3(5, 0, 0)), far = Enemy(new Vector3(30, 0, 0));

		Engine.RunFrames(11 * 60);
		Assert.Contains(near, EnemyAIManager.AllEnemies);
		Assert.Contains(far, EnemyAIManager.AllEnemies);
		Assert.True(near.inRange);
		Assert.False(far.inRange);

		// Moved within about 2.8 units of the camera's x and y; 20 frames later the enemy is
		// expected to be in range again.
		far.transform.position = new Vector3(2, 2, 0);
		Engine.RunFrames(20);
		Assert.True(far.inRange);

		// Unity destroys at the end of the frame, so the Step is needed before AllEnemies is
		// expected to lose the enemy.
		Object.Destroy(far.gameObject);
		Engine.Step();
		Assert.DoesNotContain(far, EnemyAIManager.AllEnemies);
	}

	/// <summary>
	/// The bar is parented under the enemy's stats object (false keeps its local values), so the
	/// stats component can find it. Fill and trail both start full at 1.
	/// </summary>
	static EnemyHealthBar EnemyBar(BaseStatsManager owner)
	{
		var g = new GameObject("HealthBar");
		g.transform.SetParent(owner.transform, false);
		var bar = g.AddComponent<EnemyHealthBar>();
		var fill = new GameObject("Fill"); fill.AddComponent<RectTransform>();
		var trail = new GameObject("Trail"); trail.AddComponent<RectTransform>();
		bar.healthBar = fill.AddComponent<Image>();
		bar.damageBar = trail.AddComponent<Image>();
		bar.healthBar.fillAmount = bar.damageBar.fillAmount = 1f;
		bar.tickPrefab = Engine.NewPrefab("Tick").AddComponent<RectTransform>();
		return bar;
	}

	[Fact]
	public void EnemyHealthBar_ShowsOnDamageAndItsTrailFollows()
	{
		Engine.Reset();
		EnemyWorld();
		BasicEnemyAI enemy = Enemy(new Vector3(3, 0, 0));
		EnemyHealthBar bar = EnemyBar(enemy.baseStats);
		// After one frame the bar is expected to be linked as the stats' healthBar and hidden
		// until the first damage.
		Engine.Step();
		Assert.Same(bar, enemy.baseStats.healthBar);
		Assert.False(bar.gameObject.activeSelf);

		// Worked case: 40 of 100 gives a fill of 0.4 within 30 frames, while the trail still shows
		// 1; 60 frames later the trail has also fallen to 0.4. Values compare to 3 decimals.
		bar.UpdateHealthBar(40, 100);
		Engine.RunFrames(30);
		Assert.True(bar.gameObject.activeSelf);
		Assert.Equal(0.4f, bar.healthBar.fillAmount, 3);
		Assert.Equal(1f, bar.damageBar.fillAmount, 3);
		Engine.RunFrames(60);
		Assert.Equal(0.4f, bar.damageBar.fillAmount, 3);
	}

	// ---- J33 Arena ----
	static UIManager Ui()
	{
		// Stored as the UIManager static instance by name, with a boss bar that starts inactive.
		// Its images are children of the bar, and the trail image is 500 by 20.
		UIManager ui = Dormant<UIManager>("Canvas");
		Set(typeof(UIManager), "instance", ui);
		var bossBar = new GameObject("BossHealthBar");
		bossBar.SetActive(false);
		bossBar.AddComponent<RectTransform>();
		BossHealthBar b = bossBar.AddComponent<BossHealthBar>();
		System.Func<string, Image> img = n =>
		{
			var x = new GameObject(n);
			x.transform.SetParent(bossBar.transform, false);
			x.AddComponent<RectTransform>();
			return x.AddComponent<Image>();
		};
		b.image = img("Fill");
		b.damageBar = img("Trail");
		b.flameImage = img("Flame");
		// Orange and fully transparent; the boss-bar test expects alpha 1 while the health is
		// falling and 0 once the trail settles.
		b.flameImage.color = new Color(1f, 0.5f, 0f, 0f);
		b.sparkImage = img("Spark");
		var end = new GameObject("End");
		end.transform.SetParent(bossBar.transform, false);
		b.endPoint = end.AddComponent<RectTransform>();
		b.damageBar.rectTransform.sizeDelta = new Vector2(500, 20);
		ui.bossHealthBar = b;
		return ui;
	}

	[Fact]
	public void Arena_WallsRiseWavesRunInTurnAndTheRewardComesAtTheEnd()
	{
		Engine.Reset();
		Game();
		Players(0, true);
		Ui();
		var cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<CameraManager>();

		// The arena root stays inactive while its walls, reward, start point and waves are set, so
		// it first starts with all of them in place.
		var g = new GameObject("Arena");
		g.SetActive(false);
		g.AddComponent<BoxCollider2D>().isTrigger = true;
		var walls = new GameObject("Walls");
		walls.transform.SetParent(g.transform, false);
		var wall = new GameObject("Wall");
		wall.transform.SetParent(walls.transform, false);
		var wallSound = new GameObject("WallSound");
		wallSound.transform.SetParent(walls.transform, false);
		wallSound.AddComponent<ArenaWallSoundPlayer>();
		var reward = new GameObject("Reward");
		reward.transform.SetParent(g.transform, false);
		var start = new GameObject("Start");
		start.transform.SetParent(g.transform, false);
		DamageProbe listener = new GameObject("Listener").AddComponent<DamageProbe>();
		GameObject guardPrefab = Engine.NewPrefab("Guard");

		ArenaChunkInfo arena = g.AddComponent<ArenaChunkInfo>();
		arena.wallSpawnParent = walls;
		arena.rewardObject = reward;
		arena.playerStartLoc = start.transform;
		arena.spawnFXPrefab = Engine.NewPrefab("SpawnFX");
		arena.lockCamera = false;
		// Two waves in turn: the first spawns a guard and ends only when that guard is destroyed;
		// the second sends Ping to the listener and ends at once.
		arena.arenaWaves = new List<ArenaWave>
		{
			new ArenaWave { waveEndCondition = ArenaWaveEndCondition.PrefabDestroyed,
				arenaActions = new List<ArenaAction> { new ArenaAction { actionType = ArenaActionType.SpawnPrefab, prefab = guardPrefab } } },
			new ArenaWave { waveEndCondition = ArenaWaveEndCondition.Immediate,
				arenaActions = new List<ArenaAction> { new ArenaAction { actionType = ArenaActionType.InvokeFunction, triggerName = "Ping",
					objectsToActivate = new List<GameObject> { listener.gameObject } } } },
		};
		g.SetActive(true);
		// After activation and before the trigger, the walls and the reward are expected to be
		// hidden.
		Assert.False(wall.activeSelf);
		Assert.False(reward.activeSelf);

		arena.TriggerArena();
		Engine.RunFrames(4 * 60);
		Assert.True(arena.HasActivated());
		Assert.True(wall.activeSelf);
		// Found by name prefix, because Unity gives instantiated objects the prefab's name
		// followed by "(Clone)".
		GameObject guard = Object.FindObjectsOfType<GameObject>().First(o => o.name.StartsWith("Guard"));
		Engine.RunFrames(60);
		// One more second with the guard alive: the first wave has not ended, so no Ping yet.
		Assert.NotEqual("Ping", listener.lastMessage);

		// Destroying the guard ends the first wave. Within four seconds the second wave pings, and
		// with no waves left the walls drop and the reward shows.
		Object.Destroy(guard);
		Engine.RunFrames(4 * 60);
		Assert.Equal("Ping", listener.lastMessage);
		Assert.False(wall.activeSelf);
		Assert.True(reward.activeSelf);
	}

	// ---- J34 Boss bar ----
	[Fact]
	public void BossBar_ShowsFallsAndTrailsBehindTheBossHealth()
	{
		Engine.Reset();
		Game();
		BossHealthBar bar = Ui().bossHealthBar;

		// An update while the bar is hidden must not show it.
		UIManager.UpdateBossHealthBar(0.5f);
		Assert.False(bar.gameObject.activeSelf);

		UIManager.SetBossHealthBarVisible(true);
		Assert.True(bar.gameObject.activeSelf);
		// Worked case: 30 frames after the health falls to 0.4, the fill shows 0.4 while the trail
		// is still at 1 and the flame is opaque. Four seconds later the trail has caught up and
		// the flame has faded to 0.
		UIManager.UpdateBossHealthBar(0.4f);
		Engine.RunFrames(30);
		Assert.Equal(0.4f, bar.image.fillAmount, 3);
		Assert.Equal(1f, bar.damageBar.fillAmount, 3);
		Assert.Equal(1f, bar.flameImage.color.a, 3);

		Engine.RunFrames(4 * 60);
		Assert.Equal(0.4f, bar.damageBar.fillAmount, 3);
		Assert.Equal(0f, bar.flameImage.color.a, 3);

		UIManager.SetBossHealthBarVisible(false);
		Assert.False(bar.gameObject.activeSelf);
	}

	// ---- J35 Constellations ----
	[Fact]
	public void Constellations_CounterShowsFoundOverActive()
	{
		Engine.Reset();
		System.Func<MetaFlag, bool, ConstellationData> c = (flag, active) =>
		{
			ConstellationData d = ScriptableObject.CreateInstance<ConstellationData>();
			d.flag = flag;
			d.isActive = active;
			return d;
		};
		MetaUnlockData mud = ScriptableObject.CreateInstance<MetaUnlockData>();
		// Worked case: the active constellations are desert, spirits and animals, giving "/3";
		// forest is inactive and is not counted even though its flag is 1. Of the three active
		// ones, desert (1) and animals (2) have nonzero flags and spirits has 0, giving "2".
		mud.staticConstellations = new List<ConstellationData> { c(MetaFlag.BIOME_DESERT, true), c(MetaFlag.BIOME_FOREST, false) };
		mud.constellations = new List<ConstellationData> { c(MetaFlag.TALK_TO_SPIRITS, true), c(MetaFlag.TALK_TO_ANIMALS, true) };
		EventFlagManager.SetMetaFlagNoPlaythroughUnlock("BIOME_DESERT", 1);
		EventFlagManager.SetMetaFlagNoPlaythroughUnlock("BIOME_FOREST", 1);
		EventFlagManager.SetMetaFlagNoPlaythroughUnlock("TALK_TO_SPIRITS", 0);
		EventFlagManager.SetMetaFlagNoPlaythroughUnlock("TALK_TO_ANIMALS", 2);

		var g = new GameObject("ConstellationCounter");
		g.SetActive(false);
		var panel = g.AddComponent<ConstellationCounterPanel>();
		panel.metaUnlockData = mud;
		panel.counterText = new GameObject("Count").AddComponent<Text>();
		panel.totalText = new GameObject("Total").AddComponent<Text>();
		// The texts are read right after activation with no frame step, so the panel fills them
		// when it is enabled.
		g.SetActive(true);

		Assert.Equal("2", panel.counterText.text);
		Assert.Equal("/3", panel.totalText.text);
	}

	// ---- J36 Camp ----
	static CampManager Camp(params string[] activities)
	{
		// One selection entry per player slot. Each activity takes a single player, which lets a
		// test fill one with a guest.
		CampManager camp = Dormant<CampManager>("CampManager");
		CampManager.Instance = camp;
		camp.selectedActivities = new string[PlayerManager.PlayerSlotCount];
		camp.campActivities = new List<CampActivity>();
		foreach (string a in activities)
		{
			CampActivity ca = Dormant<CampActivity>(a);
			ca.maxPlayers = 1;
			camp.campActivities.Add(ca);
		}
		return camp;
	}

	[Fact]
	public void Camp_TurnWaitsUntilEveryPlayerHasChosen()
	{
		Engine.Reset();
		Game();
		Players(2, true);
		CampManager camp = Camp("Fish", "Pray");

		// The first argument is one-based: player 1's choice lands at index 0, and slot 0's
		// controls join the activity.
		CampManager.SelectActivity(1, "Fish");

		Assert.Equal("Fish", camp.selectedActivities[0]);
		Assert.True(string.IsNullOrEmpty(camp.selectedActivities[1]));
		Assert.True(camp.ActivitiesInUse);
		// campStarted is private and read by name. It stays false because the second player has
		// not chosen yet.
		Assert.False(Get<bool>(camp, "campStarted"));
		Assert.Contains(PlayerManager.GetPlayerInSlot(0).controls, camp.campActivities[0].pcs);

		CampManager.UnselectActivity(1, "Fish");
		Assert.False(camp.ActivitiesInUse);
	}

	[Theory]
	[InlineData("Fish")]
	[InlineData("Dance")]
	public void Camp_FullOrUnknownActivityIsRefused(string activity)
	{
		Engine.Reset();
		Game();
		Players(2, true);
		CampManager camp = Camp("Fish");
		// A guest takes the only place at Fish, so player 2's request is refused. "Dance" is
		// refused because it is not in the list. Either way index 1 stays empty.
		camp.campActivities[0].AddPlayer(Hero("Guest", Vector3.zero));

		CampManager.SelectActivity(2, activity);

		Assert.True(string.IsNullOrEmpty(camp.selectedActivities[1]));
		Assert.DoesNotContain(PlayerManager.GetPlayerInSlot(1).controls, camp.campActivities[0].pcs);
	}

	// ---- J37 Cooking ----
	static CookingIngredient ice, plain, salt;

	static CookingResult Dish(string name, CookingResult.Quality q, params CookingRecipe[] recipes)
	{
		CookingResult d = ScriptableObject.CreateInstance<CookingResult>();
		d.name = name;
		d.quality = q;
		d.recipes = recipes;
		return d;
	}

	/// <summary>
	/// A one-entry effect list with StatMode.Normal.
	/// </summary>
	static StatValuePair[] Effect(Stat stat, int value) => new[] { new StatValuePair { stat = stat, value = value, mode = StatMode.Normal } };

	/// <summary>
	/// Fresh meta and game saves, two registered ingredients and two registered dishes: Sorbet (ice
	/// and plain, GREAT, +2 strength) and IceCube (ice and ice, BAD, -1 agility). Burnt is the
	/// fallback for pairs with no recipe.
	/// </summary>
	static CookingManager Kitchen(GameMode mode = GameMode.Release)
	{
		Game(mode);
		SaveManager save = Dormant<SaveManager>("SaveManager");
		save.msd = new MetaSaveData();
		save.gsd = new GameSaveData();
		SaveManager.Instance = save;
		System.Func<string, CookingIngredient.IngredientType, CookingIngredient> ing = (n, t) =>
		{
			CookingIngredient i = ScriptableObject.CreateInstance<CookingIngredient>();
			i.name = n;
			i.type = t;
			return i;
		};
		ice = ing("Ice", CookingIngredient.IngredientType.ICE);
		plain = ing("Plain", CookingIngredient.IngredientType.NONE);
		salt = ScriptableObject.CreateInstance<CookingIngredient>();
		salt.name = "Salt";
		Resources.Register("Cooking/Ingredients/Ice", ice);
		Resources.Register("Cooking/Ingredients/Plain", plain);
		Resources.Register("Cooking/ResultDishes/Sorbet", Dish("Sorbet", CookingResult.Quality.GREAT,
			new CookingRecipe { Ingredient1 = ice, Ingredient2 = plain, effects = Effect(Stat.Strength, 2) }));
		Resources.Register("Cooking/ResultDishes/IceCube", Dish("IceCube", CookingResult.Quality.BAD,
			new CookingRecipe { Ingredient1 = ice, Ingredient2 = ice, effects = Effect(Stat.Agility, -1) }));

		var g = new GameObject("CookingManager");
		g.SetActive(false);
		CookingManager cm = g.AddComponent<CookingManager>();
		cm.fallbackBadDish = Dish("Burnt", CookingResult.Quality.BAD, new CookingRecipe { effects = Effect(Stat.Faith, -1) });
		cm.defaultIngredients = new CookingIngredient[0];
		cm.metaData = new CookingMetaData { RecipesUnlocked = new List<CookingRecipe>(), IngredientsUnlocked = new List<CookingIngredient>() };
		g.SetActive(true);
		// Disabled after activation, so its own frame updates stay off while tests call its
		// methods directly.
		cm.enabled = false;
		return cm;
	}

	static void CookingPanelUi()
	{
		UIManager ui = Ui();
		var dialogue = new GameObject("DialoguePanel");
		dialogue.SetActive(false);
		dialogue.AddComponent<Canvas>().sortingOrder = 5;
		ui.dialoguePanel = dialogue.AddComponent<DialoguePanel>();
		var g = new GameObject("CookingPanel");
		g.SetActive(false);
		g.AddComponent<Canvas>();
		CookingPanel panel = g.AddComponent<CookingPanel>();
		panel.recipeStatsPanel = new GameObject("RecipeStats");
		panel.ingredientSelectionPanel = new GameObject("Selection");
		panel.selectionDisplayPanel = new GameObject("SelectionDisplay");
		panel.cookingAnimationPanel = new GameObject("Animation");
		// Starts hidden; the cooking test expects cooking to show it.
		panel.cookingAnimationPanel.SetActive(false);
		panel.animationController = g.AddComponent<Animator>();
		ui.cookingPanel = panel;
	}

	[Fact]
	public void Cooking_DishFeedsEveryPlayerAndUnlocksTheRecipe()
	{
		Engine.Reset();
		CookingManager cm = Kitchen();
		List<PlayerData> party = Players(2, true);
		CookingPanelUi();
		int str0 = party[0].stats.strength, str1 = party[1].stats.strength;

		cm.Reset();
		cm.setCookingPlayer(2);
		cm.currentRecipe.ingredient1 = plain;
		cm.currentRecipe.ingredient2 = ice;
		// The ingredients are in the reverse order of Sorbet's recipe, and Sorbet is still
		// expected.
		cm.currentRecipe.resultDish = cm.getResultDish(plain, ice);
		cm.cookCurrentRecipe();

		Assert.Equal("Sorbet", cm.currentRecipe.resultDish.name);
		Assert.Equal(str0 + 2, party[0].stats.strength);
		Assert.Equal(str1 + 2, party[1].stats.strength);
		Assert.True(cm.isRecipeUnlocked(ice, plain));
		Assert.Equal(1, cm.unlockedRecipes);
		// Saved as "ICE-NONE", ice's type first, even though plain was ingredient1. The same
		// string goes into both the meta save and the playthrough unlocks.
		Assert.Equal(new List<string> { "ICE-NONE" }, SaveManager.Instance.msd.cookingMetaData.RecipesUnlocked);
		Assert.Equal(new List<string> { "ICE-NONE" }, SaveManager.Instance.gsd.playthroughUnlocks.cookingMetaData.RecipesUnlocked);
		Animator anim = UIManager.Instance.cookingPanel.animationController;
		// The animator gets a bool named "quality_" plus the dish's quality.
		Assert.True(anim.GetBool("quality_GREAT"));
		Assert.False(anim.GetBool("quality_BAD"));
		Assert.True(UIManager.Instance.cookingPanel.cookingAnimationPanel.activeSelf);
	}

	/// <summary>
	/// Indexes into { ice, plain, salt }: (0, 1) and (1, 0) are ice with plain in either order,
	/// giving Sorbet; (1, 1) is plain with plain, which has no recipe and falls back to Burnt.
	/// </summary>
	[Theory]
	[InlineData(0, 1, "Sorbet")]
	[InlineData(1, 0, "Sorbet")]
	[InlineData(1, 1, "Burnt")]
	public void Cooking_PairPicksItsDishInEitherOrderElseTheBadDish(int a, int b, string dish)
	{
		Engine.Reset();
		CookingManager cm = Kitchen();
		CookingIngredient[] i = { ice, plain, salt };
		Assert.Equal(dish, cm.getResultDish(i[a], i[b]).name);
	}

	/// <summary>
	/// "none-ice" expects Sorbet, so case and order are ignored. "NONE-NONE" has no recipe and
	/// gives Burnt. "ICE" has no second part and gives null, hence the ?. on the name.
	/// </summary>
	[Theory]
	[InlineData("ICE-NONE", "Sorbet")]
	[InlineData("none-ice", "Sorbet")]
	[InlineData("NONE-NONE", "Burnt")]
	[InlineData("ICE", null)]
	public void Cooking_SavedMixStringNamesItsDish(string mix, string dish)
	{
		Engine.Reset();
		CookingManager cm = Kitchen();
		Assert.Equal(dish, cm.GetResultFromMixString(mix)?.name);
	}

	[Fact]
	public void Cooking_UnlocksCountGoodDishesOnceAndSurviveASaveRoundTrip()
	{
		Engine.Reset();
		CookingManager cm = Kitchen();
		var sorbet = new CookingRecipe { Ingredient1 = ice, Ingredient2 = plain };
		var sorbetBack = new CookingRecipe { Ingredient1 = plain, Ingredient2 = ice };
		var cube = new CookingRecipe { Ingredient1 = ice, Ingredient2 = ice };

		// The first unlock returns true; the reversed pair returns false as already known; IceCube
		// returns false. Still, two entries are stored, while only the GREAT dish counts: unlocked
		// 1 of total 1.
		Assert.True(cm.unlockRecipe(sorbet));
		Assert.False(cm.unlockRecipe(sorbetBack));
		Assert.False(cm.unlockRecipe(cube));
		Assert.Equal(1, cm.unlockedRecipes);
		Assert.Equal(2, cm.metaData.RecipesUnlocked.Count);
		Assert.Equal(1, cm.totalRecipes);

		// Locking everything and copying back from the meta data brings back both pairs, IceCube
		// included, and the count of good dishes stays 1.
		cm.lockAllRecipes();
		cm.copyFromMetaData();
		Assert.True(cm.isRecipeUnlocked(plain, ice));
		Assert.True(cm.isRecipeUnlocked(ice, ice));
		Assert.Equal(1, cm.unlockedRecipes);
	}

	[Fact]
	public void Cooking_DemoNeverWritesTheMetaSave()
	{
		Engine.Reset();
		// In Demo mode the recipe is unlocked in memory, but the meta save's list stays empty.
		CookingManager cm = Kitchen(GameMode.Demo);
		cm.unlockRecipe(new CookingRecipe { Ingredient1 = ice, Ingredient2 = plain });
		Assert.True(cm.isRecipeUnlocked(ice, plain));
		Assert.Empty(SaveManager.Instance.msd.cookingMetaData.RecipesUnlocked);
	}

	// ---- J38 Familiar ----
	static FamiliarData FamiliarKind(FamiliarType type, BuffData buff)
	{
		FamiliarData fd = ScriptableObject.CreateInstance<FamiliarData>();
		fd.name = type + "Data";
		fd.type = type;
		// With no buff, an empty array rather than null.
		fd.familiarBuff = buff == null ? new BuffData[0] : new[] { buff };
		GameObject prefab = Engine.NewPrefab(type + "Familiar");
		prefab.tag = "Familiar";
		prefab.AddComponent<Familiar>().familiarData = fd;
		fd.prefab = prefab;
		return fd;
	}

	static FamiliarManager Familiars(params FamiliarData[] kinds)
	{
		var g = new GameObject("FamiliarManager");
		g.SetActive(false);
		FamiliarManager fm = g.AddComponent<FamiliarManager>();
		fm.familiarDataList = kinds.ToList();
		g.SetActive(true);
		return fm;
	}

	[Fact]
	public void Familiar_JoinsBesideTheLeaderAndBuffsEveryPlayer()
	{
		Engine.Reset();
		Game();
		List<PlayerData> party = Players(2, true);
		PlayerManager.currentLeader = party[0];
		// Worked case: with the leader at (4, 2), the familiar is expected at (4, 1), one unit
		// below.
		party[0].controls.transform.position = new Vector3(4, 2, 0);
		BuffData buff = ScriptableObject.CreateInstance<BuffData>();
		buff.name = "Purr";
		FamiliarData cat = FamiliarKind(FamiliarType.CATBLACKWHITE, buff);
		// A body the distance check can teleport; its own movement stays off.
		cat.prefab.AddComponent<Rigidbody2D>();
		cat.prefab.AddComponent<DummyPlayer>().enabled = false;
		FamiliarManager fm = Familiars(cat);

		fm.acquireFamiliar(cat);

		PartyData party0 = PlayerManager.Instance.partyData;
		Assert.True(party0.isFamiliarActive);
		Assert.Equal(FamiliarType.CATBLACKWHITE, party0.familiar);
		Assert.NotNull(fm.familiarInst);
		Assert.Equal(new Vector3(4, 1, 0), fm.familiarInst.transform.position);
		Assert.All(party, p => Assert.Contains(p.longTermBuffs, b => b.id == "Purr"));

		// It keeps up with the leader every time the leader gets far away, not just the first.
		foreach (float x in new[] { 30f, 60f })
		{
			// Each jump is 30 units; after 90 frames the familiar is expected exactly at (x, 1),
			// so it is moved there rather than walked.
			party[0].controls.transform.position = new Vector3(x, 2, 0);
			Engine.RunFrames(90);
			Assert.Equal(new Vector3(x, 1, 0), fm.familiarInst.transform.position);
		}

		// The Step lets Unity finish destroying the familiar before the count is read.
		fm.familiarDied();
		fm.releaseFamiliar();
		Engine.Step();
		Assert.False(party0.isFamiliarActive);
		Assert.Equal(FamiliarType.NONE, party0.familiar);
		Assert.Equal(0, Count<Familiar>());
		Assert.All(party, p => Assert.Empty(p.longTermBuffs));
	}

	[Fact]
	public void Familiar_InCampIsRecordedButNotSpawned()
	{
		Engine.Reset();
		Game();
		Players(1, true);
		FamiliarData cat = FamiliarKind(FamiliarType.CATBLACKWHITE, null);
		FamiliarManager fm = Familiars(cat);
		// Set after Game, which wrote "Level", so acquireFamiliar sees a camp level.
		GameManager.lastLoadedLevel = "CampDesert";

		fm.acquireFamiliar(cat);

		Assert.True(PlayerManager.Instance.partyData.isFamiliarActive);
		Assert.Null(fm.familiarInst);
		Assert.Equal(0, Count<Familiar>());
	}

	[Fact]
	public void Familiar_ChosenInSettingsStartsTheRun()
	{
		Engine.Reset();
		// A new Guid in the folder name gives each run a data folder of its own.
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tprog-prefs-" + System.Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(dir);
		Application.persistentDataPath = dir;
		Game();
		Players(1, true);
		FamiliarData cat = FamiliarKind(FamiliarType.CATBLACKWHITE, null);
		FamiliarManager fm = Familiars(cat);
		SettingsManager sm = Dormant<SettingsManager>("SettingsManager");
		SettingsManager.instance = sm;
		var uf = new SettingsManager.UnlockableFamiliar { name = "Cat", familiarType = FamiliarType.CATBLACKWHITE };
		// The private list of unlockable familiars is set by name.
		Set(sm, "unlockableFamiliars", new List<SettingsManager.UnlockableFamiliar> { uf });

		// No familiar is unlocked until HasBackerFamiliar is 1; after that, exactly the one entry
		// is.
		Assert.Empty(SettingsManager.GetUnlockedFamiliars());
		PlayerPrefs.SetInt("HasBackerFamiliar", 1);
		Assert.Same(uf, Assert.Single(SettingsManager.GetUnlockedFamiliars()));

		// With no familiar chosen, starting the run leaves the party without a familiar.
		FamiliarManager.InitStartingFamiliar();
		Assert.False(PlayerManager.Instance.partyData.isFamiliarActive);

		SettingsManager.SetChosenFamiliar(uf);
		FamiliarManager.InitStartingFamiliar();
		Assert.True(PlayerManager.Instance.partyData.isFamiliarActive);
		Assert.Equal(FamiliarType.CATBLACKWHITE, PlayerManager.Instance.partyData.familiar);
		// The chosen entry's type is matched to the data in the manager's list, and that data
		// becomes newFamiliar.
		Assert.Same(cat, fm.newFamiliar);
	}
}
