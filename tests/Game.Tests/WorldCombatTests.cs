/*
 * Boots the game into the Graveyard and builds heroes, enemies, skills, buffs and projectiles in
 * code. These test the world map, party spawning, hero input, stats and damage, buffs, and class
 * skills. Most tests begin with BootGame; the stick-curve and derived-stat tests only reset the
 * engine. Heroes come either from a prefab built here with the child objects PlayerControls
 * reaches for (Hero) or from the booted class list (ClassHero). Both kinds join a slot and spawn
 * through PlayerManager.SpawnCharacterForSlot. Tests then advance frames with simulated keys and
 * mouse, or send "Damage" messages straight to a creature, and read back stats, positions and
 * statics.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs J18-J27: world map, adventure map, party, hero control, stats/damage/death, buffs, skills (shared, Spellblade, Druid, Witch).
public class WorldCombatTests
{
	// ---- shared setup ----
	internal static void BootGame()
	{
		Engine.Reset();
		string dir = Path.Combine(System.AppContext.BaseDirectory, "WorldCombat");
		// The per-test folder is wiped, so Prepare starts from nothing, as a fresh install would.
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		PlayerHost.Host.Prepare(dir);
		GameManager.levelToLoad = string.Empty;  // as in a fresh program: other tests leave it set
		PlayerHost.Boot.Start();
		// Waits up to 1500 frames for the Graveyard to be active with its manager and with no
		// LoadNextScene object left. The loop itself never fails, so the Assert below checks the
		// scene after 30 more settling frames.
		for (int f = 0; f < 1500 && !(SceneManager.GetActiveScene().name == "Graveyard" && GraveyardManager.Instance != null
			&& Object.FindObjectOfType<LoadNextScene>() == null); f++)
			Engine.Step();
		Engine.RunFrames(30);
		Assert.Equal("Graveyard", SceneManager.GetActiveScene().name);
		// Clearing the open panel and allowing all input leaves a state in which keys reach the
		// heroes rather than a menu.
		UIManager.Instance.CurrentPanel = null;
		PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
		// Spawn point name is emptied so spawning uses the default point;
		// J20_NamedSpawnPointWinsOverTheDefault sets it to pick a named one.
		GameManager.spawnPointName = string.Empty;
		// The graveyard's own colliders (ground, start zone that turns heroes into wisps) are switched off:
		// a test's heroes meet only what the test places. Joining players go to the test, not the graveyard.
		foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>()) c.enabled = false;
		ControllerManager.EraseOnPlayerSlotJoined();
	}

	// Every class spawns the full hero prefab (fresh class assets, so the boot's shared list is left alone).
	static void UseHeroPrefabForAllClasses()
	{
		// One prefab object is shared by every class entry, so every class spawns an identical
		// hero.
		GameObject prefab = HeroPrefab<PlayerControls>();
		var list = new List<PlayerClassData>();
		foreach (PlayerClassData old in PlayerManager.Instance.playerClassDataList)
		{
			PlayerClassData cd = ScriptableObject.CreateInstance<PlayerClassData>();
			cd.playerClass = old.playerClass;
			cd.prefab = prefab;
			list.Add(cd);
		}
		PlayerManager.Instance.playerClassDataList = list;
	}

	/// <summary>
	/// Every prefab made here gets a SpriteRenderer.
	/// </summary>
	static GameObject Prefab(string name) { GameObject p = Engine.NewPrefab(name); p.AddComponent<SpriteRenderer>(); return p; }

	static GameObject Child(GameObject parent, string name)
	{
		var g = new GameObject(name);
		// With worldPositionStays false the child keeps a zero local position, so it sits exactly
		// at the parent.
		g.transform.SetParent(parent.transform, false);
		return g;
	}

	// A hero prefab holding what PlayerControls and BaseStatsManager reach for, as the editor prefab would.
	static GameObject HeroPrefab<T>() where T : PlayerControls
	{
		GameObject p = Prefab("Hero");
		p.tag = "Player";
		p.layer = LayerMask.NameToLayer("Player");
		p.AddComponent<Rigidbody2D>();
		p.AddComponent<CircleCollider2D>().radius = 0.2f;
		p.AddComponent<Animator>();
		p.AddComponent<AudioBankManager>();
		BaseStatsManager bsm = p.AddComponent<BaseStatsManager>();
		bsm.creatureType = CreatureType.PLAYER;
		bsm.DamageImpactFX = Prefab("Impact");
		T pc = p.AddComponent<T>();
		pc.aimArrowSprite = Child(p, "AimArrow").AddComponent<SpriteRenderer>();
		pc.shadowCaster = Child(p, "Shadow").AddComponent<Light2D>();
		pc.pointLight = Child(p, "Light").AddComponent<Light>();
		pc.spiritFX = Child(p, "Spirit");
		pc.totemCollider = Child(p, "Totem");
		// The totem child gets its own trigger collider and revive logic, so another hero can
		// stand on it after this hero dies.
		pc.totemCollider.AddComponent<CircleCollider2D>().isTrigger = true;
		pc.totemCollider.AddComponent<ReviveTotemLogic>();
		// The totem starts inactive; J22_HeroDiesIntoATotemAndIsRevivedAtHalfHealth checks that
		// death switches it on and revival switches it off again.
		pc.totemCollider.SetActive(false);
		pc.footParticles = Child(p, "Feet").AddComponent<ParticleSystem>();
		pc.attentionPrefab = Prefab("Attention");
		pc.reviveFXPrefab = Prefab("ReviveFX");
		pc.afterImagePrefab = Prefab("AfterImage");
		return p;
	}

	static PlayerControls Hero(int slot, Vector2 pos, params BasicSkillInfo[] skills) { return Hero<PlayerControls>(slot, pos, skills); }

	static T Hero<T>(int slot, Vector2 pos, params BasicSkillInfo[] skills) where T : PlayerControls
	{
		PlayerClassData cd = ScriptableObject.CreateInstance<PlayerClassData>();
		// The class is cast from the slot number, so slot 0 gets class value 0, slot 1 value 1,
		// and so on.
		cd.playerClass = (PlayerClass)slot;
		cd.prefab = HeroPrefab<T>();
		// The params array is copied into a new list; called with no skills, the hero gets an
		// empty skill list.
		cd.skills = new List<BasicSkillInfo>(skills);
		var pd = new PlayerData();
		PlayerManager.AddPlayerData(pd, slot);
		pd.AssignClassData(cd);
		if (slot == 0) Press(KeyCode.E);  // joins with keyboard and mouse, as a player does
		PlayerManager.Instance.SpawnCharacterForSlot(slot, pos);
		// Two frames run after the spawn before pd.controls is read and cast to T.
		Engine.RunFrames(2);
		return (T)pd.controls;
	}

	// The start program's hero of a class, joined by keyboard and mouse in slot 0.
	internal static T ClassHero<T>(PlayerClass playerClass, Vector2 pos) where T : PlayerControls
	{
		var pd = new PlayerData();
		PlayerManager.AddPlayerData(pd, 0);
		// The class data comes from the booted list, so the hero has that class's real prefab and
		// skills. Find yields null if the class is missing.
		pd.AssignClassData(PlayerManager.Instance.playerClassDataList.Find(c => c.playerClass == playerClass));
		Press(KeyCode.E);
		PlayerManager.Instance.SpawnCharacterForSlot(0, pos);
		Engine.RunFrames(2);
		// With charging off, energy moves only by costs and drains, so tests can expect exact
		// values, for example the Druid going 22 to 12 to 2.
		pd.controls.baseStats.allowEnergyCharge = false;
		return (T)pd.controls;
	}

	/// <summary>
	/// Holds the key for one frame and releases it for one, so every call costs two frames.
	/// </summary>
	internal static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.Step();
	}

	internal static BaseStatsManager Enemy(Vector2 pos, int maxHealth = 100, int endurance = 1)
	{
		var g = new GameObject("Enemy");
		// The enemy stays inactive while its components and stats are filled in, so they are set
		// before it wakes.
		g.SetActive(false);
		g.tag = "Enemy";
		g.layer = LayerMask.NameToLayer("Enemy");
		g.transform.position = pos;
		g.AddComponent<SpriteRenderer>();
		g.AddComponent<Animator>();
		// A kinematic body is not pushed around by hero contact; the blood field test turns this
		// off for its enemy.
		g.AddComponent<Rigidbody2D>().isKinematic = true;
		g.AddComponent<CircleCollider2D>().radius = 0.3f;
		BaseStatsManager bsm = g.AddComponent<BaseStatsManager>();
		bsm.creatureType = CreatureType.ENEMY;
		bsm.DamageImpactFX = Prefab("Impact");
		bsm.stats.maxHealth = maxHealth;
		bsm.stats.endurance = endurance;
		// Unscaled health keeps MaxHealth at the value passed. J22_EnemyHealthScalesWithPartySize
		// turns this back off to see 100 become 150 with two heroes.
		bsm.stats.doNotScaleHealth = true;
		g.SetActive(true);
		return bsm;
	}

	static T Skill<T>(string id, int cost = 10) where T : BasicSkillInfo
	{
		T s = ScriptableObject.CreateInstance<T>();
		// Name and id are both the given id, which tests compare against ActiveSkill.id and active
		// effect ids.
		s.name = s.id = id;
		s.activateCost = cost;
		s.skillAnimationIndexList = new List<int> { 1, 2, 3 };
		s.audioBank = ScriptableObject.CreateInstance<AudioBank>();
		AttackSkillInfo a = s as AttackSkillInfo;
		// Only attack skills get the Enemy layer name and mask; other skill types are returned
		// without them.
		if (a != null) { a.layerName = "Enemy"; a.layerMask = LayerMask.GetMask("Enemy"); }
		return s;
	}

	static BuffData Buff(string name, float duration, Stat stat = Stat.Strength, int value = 0, StatMode mode = StatMode.Normal)
	{
		BuffData b = ScriptableObject.CreateInstance<BuffData>();
		b.name = name;
		b.duration = duration;
		// A zero tick gives a plain timed buff; J23_TickBuffHealsEachTick sets its own tick
		// afterwards.
		b.tick = 0;
		// A value of zero adds no stat change, which leaves a buff with only a name and a
		// duration.
		if (value != 0) b.statChanges.Add(new StatValuePair { stat = stat, mode = mode, value = value });
		return b;
	}

	static BuffData DerivedBuff(string name, float duration, DerivedStat stat, int value)
	{
		BuffData b = Buff(name, duration);
		b.derivedStatChanges.Add(new DerivedStatValuePair { stat = stat, mode = StatMode.Normal, value = value });
		return b;
	}

	// Takes the hero off the keyboard and mouse so a test sets its aim itself.
	static void Aim(PlayerControls pc, Vector2 dir)
	{
		// Blocking all input stops the keyboard and mouse from overwriting AimingInput. The frame
		// that follows lets the hero take up the aim.
		pc.inputAccess = InputAccess.BlockAll;
		pc.AimingInput = dir;
		Engine.RunFrames(1);
	}

	static DamageInfo Hit(Vector2 from, Vector2 to, int amount, float knockback = 0, float stun = 0)
	{
		// The hit has no source object and is physical. Knockback and stun default to zero, so a
		// plain Hit only deals damage.
		return new DamageInfo(null, AttackType.Physical, from, to, amount, knockback, null, 0, stun);
	}

	// ---- J18 world map ----
	static LocationInfo Location(string name, WorldMapLocationType type)
	{
		LocationInfo li = ScriptableObject.CreateInstance<LocationInfo>();
		// The same name goes into both the object name, which Layout prints, and locationName,
		// which the world map tests read.
		li.name = li.locationName = name;
		li.locationType = type;
		return li;
	}

	static WorldMapManager SetUpWorldMap(int seed)
	{
		WorldMapManager map = UIManager.Instance.worldMapManager;
		map.seed = seed;
		map.homeTownLocations = new List<LocationInfo>();
		map.landmarkLocations = new List<LocationInfo>();
		// The map gets one city, Home, and one adventure location, Dunes; the open-map test
		// expects the current location to be Home.
		map.cityLocations = new List<LocationInfo> { Location("Home", WorldMapLocationType.city) };
		map.adventureLocations = new List<LocationInfo> { Location("Dunes", WorldMapLocationType.adventure) };
		var cal = new GameObject("Calendar");
		cal.transform.SetParent(UIManager.Instance.transform, false);
		cal.AddComponent<UICalendarManager>();
		CalendarLogic.timeOfDay = TimeOfDay.Night;
		// One frame runs after the calendar object is added under the UI, before the map is
		// generated.
		Engine.RunFrames(1);
		return map;
	}

	[Fact]
	public void J18_WorldMapOpensAsTheMenuPanelAndClosesBack()
	{
		BootGame();
		WorldMapManager map = SetUpWorldMap(1234);
		map.GenerateWorldMap();

		UIManager.ShowWorldMap();
		Assert.True(map.gameObject.activeSelf);
		Assert.IsType<WorldMapManager>(UIManager.Instance.CurrentPanel);
		// Opening the map as the current panel narrows global input to menus only; closing it must
		// restore AllowAll.
		Assert.Equal(InputAccess.OnlyMenu, PlayerManager.GetGlobalInputAccess());
		Assert.NotNull(map.GetCurrentLocation());
		Assert.Equal("Home", map.GetCurrentLocation().locationInfo.locationName);

		UIManager.CloseWorldMap();
		Assert.False(map.gameObject.activeSelf);
		Assert.Null(UIManager.Instance.CurrentPanel);
		Assert.Equal(InputAccess.AllowAll, PlayerManager.GetGlobalInputAccess());
	}

	static string Layout(WorldMapManager map)
	{
		var s = new System.Text.StringBuilder();
		foreach (WorldMapHexInfo hex in map.worldMap)
			s.Append((int)hex.tileType).Append(hex.locationInfo ? hex.locationInfo.name : "-").Append(',');
		return s.ToString();
	}

	[Fact]
	public void J18_SameWorldSeedGivesTheSameMap()
	{
		BootGame();
		WorldMapManager map = SetUpWorldMap(77);
		map.GenerateWorldMap();
		string first = Layout(map);
		// The seed is set again before each regeneration, so both runs start from the value the
		// test names.
		map.seed = 77;
		map.GenerateWorldMap();
		Assert.Equal(first, Layout(map));
		map.seed = 78;
		map.GenerateWorldMap();
		// A neighbouring seed must give a different layout.
		Assert.NotEqual(first, Layout(map));
	}

	// ---- J19 adventure map ----
	[Theory]
	[InlineData("CampJungle", "CampJungle")]
	[InlineData("", "CampDesert")]
	public void J19_StaticSceneSetsTheCampAndFinishesLoading(string campScene, string expected)
	{
		BootGame();
		// The flag is raised first, so the later check that it is false shows the static
		// MapGenerator cleared it.
		GameManager.LevelIsLoading = true;
		var logs = new List<string>();
		Application.logMessageReceived += (text, stack, type) => logs.Add(text);
		var g = new GameObject("MapGen");
		// The generator stays inactive until isAStaticScene and the map info are set, so it wakes
		// with them in place.
		g.SetActive(false);
		MapGenerator mg = g.AddComponent<MapGenerator>();
		mg.isAStaticScene = true;
		mg.mapInfo = ScriptableObject.CreateInstance<MapInfo>();
		mg.mapInfo.campScene = campScene;
		g.SetActive(true);
		Engine.RunFrames(2);
		// The second data row shows an empty camp scene falling back to CampDesert.
		Assert.Equal(expected, GameManager.campLevelToLoad);
		Assert.False(GameManager.LevelIsLoading);
		Assert.Contains("Loaded a static scene!", logs);
	}

	// ---- J20 party ----
	[Fact]
	public void J20_SpawnsThePartyAtTheSpawnPointAndPushesInputAccess()
	{
		BootGame();
		UseHeroPrefabForAllClasses();
		PlayerManager.Instance.AssignPlayerClasses(new List<int> { 0, 1 });
		var sp = new GameObject("SpawnPoint");
		sp.tag = "SpawnPoint";
		sp.transform.position = new Vector3(3, 2);
		// Charisma 9 on the second player makes that player the leader, which GetLeader is checked
		// against below.
		PlayerManager.Players[1].stats.charisma = 9;

		PlayerManager.Instance.OnLevelLoadComplete();
		Engine.RunFrames(2);

		Assert.Equal(2, PlayerManager.PlayerCount);
		// The spawn point is at (3, 2); slot 0 lands at (2.5, 2.5) and slot 1 at (3.5, 2.5), one
		// unit apart.
		Assert.Equal(new Vector2(2.5f, 2.5f), (Vector2)PlayerManager.Players[0].controls.transform.position);
		Assert.Equal(new Vector2(3.5f, 2.5f), (Vector2)PlayerManager.Players[1].controls.transform.position);
		Assert.Same(PlayerManager.Players[1], PlayerManager.GetLeader());
		PlayerManager.SetGlobalInputAccess(InputAccess.BlockAll);
		// Setting global input access must reach every spawned hero's own inputAccess.
		Assert.All(PlayerManager.Players, pd => Assert.Equal(InputAccess.BlockAll, pd.controls.inputAccess));

		PlayerManager.DropOutPlayer(PlayerManager.Players[1]);
		Engine.RunFrames(1);
		Assert.Equal(1, PlayerManager.PlayerCount);
		// Once a single player is left, that player cannot drop out.
		Assert.False(PlayerManager.CanDropOut(0));
	}

	[Theory]
	[InlineData(5, 7, 7, 2)]
	[InlineData(7, 7, 1, 1)]
	public void J20_LeaderIsHighestCharismaTiesKeepTheEarlierSlot(int c1, int c2, int c3, int leader)
	{
		BootGame();
		// Slots 0, 1 and 2 get the charisma values in row order. In the first row slots 1 and 2
		// tie at 7 and the earlier one, slot 1, wins; its playerNumber is 2.
		int[] ch = { c1, c2, c3 };
		for (int i = 0; i < 3; i++)
		{
			var pd = new PlayerData();
			PlayerManager.AddPlayerData(pd, i);
			pd.stats.charisma = ch[i];
		}
		Assert.Equal(leader, PlayerManager.GetLeader().playerNumber);
	}

	[Fact]
	public void J20_NamedSpawnPointWinsOverTheDefault()
	{
		BootGame();
		foreach (string n in new[] { "SpawnPoint", "Gate" })
		{
			var sp = new GameObject(n);
			sp.tag = "SpawnPoint";
			sp.transform.position = n == "Gate" ? new Vector3(10, 0) : Vector3.zero;
		}
		GameManager.spawnPointName = "Gate";
		UseHeroPrefabForAllClasses();
		PlayerManager.Instance.AssignPlayerClasses(new List<int> { 0 });
		PlayerManager.Instance.OnLevelLoadComplete();
		// The Gate point at (10, 0) wins over SpawnPoint at the origin. The lone hero lands at
		// (9.5, 0.5), the same offset slot 0 gets in the party test.
		Assert.Equal(new Vector2(9.5f, 0.5f), (Vector2)PlayerManager.Players[0].controls.transform.position);
	}

	// ---- J21 hero control ----
	[Fact]
	public void J21_KeysMoveTheHeroAndTheAttackButtonSwings()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.Ritualist, Vector2.zero);
		float x0 = pc.transform.position.x;
		Input.SetKey(KeyCode.D, true);
		Engine.RunFrames(30);
		Input.SetKey(KeyCode.D, false);
		// Thirty frames of D must move the hero more than 0.2 to the right, and the walked
		// distance must be tracked.
		Assert.True(pc.transform.position.x > x0 + 0.2f);
		Assert.True(pc.pData.trackingInfo.distanceWalked > 0);

		// The swing lands through the attack clip's TriggerAttack event, by the damage its skill computes.
		BaseStatsManager e = Enemy((Vector2)pc.transform.position + new Vector2(0.6f, 0)), twin = Enemy(new Vector2(0, -30));
		int energy = pc.baseStats.stats.Energy;
		Input.SetMouseButton(0, true);
		Engine.RunFrames(2);
		Input.SetMouseButton(0, false);
		Engine.RunFrames(20);
		twin.SendMessage("Damage", new DamageInfo(pc, pc.skillManager.activeSkills[0].skillInfo));
		Assert.True(e.stats.Health < e.stats.MaxHealth);
		Assert.Equal(twin.stats.MaxHealth - twin.stats.Health, e.stats.MaxHealth - e.stats.Health);
		// The basic swing must cost no energy.
		Assert.Equal(energy, pc.baseStats.stats.Energy);
		Assert.True(pc.pData.trackingInfo.buttonsPressed >= 1);
	}

	[Theory]
	[InlineData(0.1f, 0f)]
	[InlineData(0.55f, 0.25f)]
	[InlineData(1f, 1f)]
	public void J21_StickDeadZoneAndSquaredCurve(float raw, float expected)
	{
		Engine.Reset();
		// The rows fit a 0.1 dead zone rescaled over the rest of the range and then squared: (0.55
		// − 0.1) / 0.9 = 0.5, and 0.5 squared is 0.25. The sign of the input is kept.
		Vector2 v = PlayerControls.CleanDirectionInput(new Vector2(0, -raw));
		Assert.Equal(0f, v.x, 4);
		Assert.Equal(-expected, v.y, 4);
	}

	// ---- J22 stats, damage, death, revive ----
	[Fact]
	public void J22_DerivedStatsFollowTheCoreStats()
	{
		Engine.Reset();
		var s = new BaseStatData { endurance = 10, faith = 20, strength = 9, intellect = 7, agility = 3, spirit = 10 };
		// Deriving with these flags also fills Health up to the new MaxHealth, 80.
		s.DeriveStats(true, true);
		Assert.Equal(80, s.MaxHealth);
		Assert.Equal(80, s.Health);
		Assert.Equal(110, s.MaxEnergy);
		Assert.Equal(4, s.PhysAttack);
		Assert.Equal(3, s.MagAttack);
		Assert.Equal(2, s.PhysDefense);
		Assert.Equal(3300f, s.Speed);
		Assert.Equal(0.7f, s.EnergyRecoveryRate, 4);
	}

	[Fact]
	public void J22_HeroDiesIntoATotemAndIsRevivedAtHalfHealth()
	{
		BootGame();
		PlayerControls helper = Hero(0, Vector2.zero);
		PlayerControls pc = Hero(1, new Vector2(3, 0));
		// 1000 damage from the left is far past any hero's health, so the hero dies and health
		// clamps at 0.
		pc.SendMessage("Damage", Hit(new Vector2(-1, 0), Vector2.zero, 1000));
		Engine.RunFrames(1);
		Assert.True(pc.baseStats.stats.dead);
		Assert.Equal(0, pc.baseStats.stats.Health);
		Assert.True(pc.totemCollider.activeSelf);
		Assert.True(pc.GetComponent<CircleCollider2D>().isTrigger);
		Assert.Equal(1, pc.pData.trackingInfo.deaths);
		Assert.NotNull(Object.FindObjectOfType<MinimapTotemIcon>());
		// Death shows the totem pointer for the dead hero's slot 1 only.
		Assert.True(DeathTotemPointerManager.instance.pointers[1].activeSelf);
		Assert.False(DeathTotemPointerManager.instance.pointers[0].activeSelf);

		// The other hero walks onto the totem and holds confirm until the bar fills.
		Input.SetKey(KeyCode.D, true);
		// The helper starts at the origin and walks right toward the totem at x = 3 for up to 200
		// frames, until the dead hero records an attached totem.
		for (int f = 0; f < 200 && pc.attachedTotemObject == null; f++) Engine.Step();
		Input.SetKey(KeyCode.D, false);
		Assert.NotNull(pc.attachedTotemObject);
		int revives = pc.baseStats.stats.revivesRemaining;
		Input.SetKey(KeyCode.E, true);
		for (int f = 0; f < 300 && pc.baseStats.stats.dead; f++) Engine.Step();
		Input.SetKey(KeyCode.E, false);
		Assert.False(pc.baseStats.stats.dead);
		Assert.False(pc.totemCollider.activeSelf);
		// Revival gives half of MaxHealth by integer division and uses up one of the revives
		// remaining.
		Assert.Equal(pc.baseStats.stats.MaxHealth / 2, pc.baseStats.stats.Health);
		Assert.Equal(1, helper.pData.trackingInfo.revivedOther);
		Assert.Equal(revives - 1, pc.baseStats.stats.revivesRemaining);
	}

	[Theory]
	[InlineData(50, 10, 8)]      // defence 10 takes a fifth of itself, 2
	[InlineData(500, 10, 1)]     // never below 1
	[InlineData(5000, 100, 10)]  // nor below a tenth of the hit
	public void J22_DamageIsReducedByDefence(int endurance, int damage, int taken)
	{
		BootGame();
		BaseStatsManager e = Enemy(Vector2.zero, 100, endurance);
		int before = e.stats.Health;
		e.SendMessage("Damage", Hit(new Vector2(-1, 0), Vector2.zero, damage));
		Assert.Equal(taken, before - e.stats.Health);
	}

	[Fact]
	public void J22_HitPushesAwayFromTheSourceAndGivesIFrames()
	{
		BootGame();
		PlayerControls pc = Hero(0, Vector2.zero);
		int h0 = pc.baseStats.stats.Health;
		// This hit carries knockback 100 and stun 0.2. The identical hit straight after it changes
		// nothing, because the first hit left invulnerability frames.
		pc.SendMessage("Damage", Hit(new Vector2(-1, 0), Vector2.zero, 5, 100, 0.2f));
		int h1 = pc.baseStats.stats.Health;
		Assert.True(h1 < h0);
		pc.SendMessage("Damage", Hit(new Vector2(-1, 0), Vector2.zero, 5));
		Assert.Equal(h1, pc.baseStats.stats.Health);
		Engine.RunFrames(10);
		// The source is at x = −1, so the push carries the hero right along x and leaves y at 0.
		Assert.True(pc.transform.position.x > 0.1f);
		Assert.Equal(0f, pc.transform.position.y, 2);
		Engine.RunFrames(40);
		// After 50 frames in all, the invulnerability has run out and the same hit lands again.
		pc.SendMessage("Damage", Hit(new Vector2(-1, 0), Vector2.zero, 5));
		Assert.True(pc.baseStats.stats.Health < h1);
	}

	[Fact]
	public void J22_EnemyHealthScalesWithPartySize()
	{
		BootGame();
		Hero(0, new Vector2(-5, 0));
		Hero(1, new Vector2(-5, 2));
		BaseStatsManager e = Enemy(Vector2.zero, 100);
		e.stats.doNotScaleHealth = false;
		e.stats.DeriveStats(false, true);
		// With two heroes in the party and scaling back on, a base of 100 derives to 150, and
		// current health fills to match.
		Assert.Equal(150, e.stats.MaxHealth);
		Assert.Equal(150, e.stats.Health);
	}

	// ---- J23 buffs ----
	[Fact]
	public void J23_TimedBuffRaisesAStatAndExpires()
	{
		BootGame();
		PlayerControls pc = Hero(0, Vector2.zero);
		int atk = pc.baseStats.stats.PhysAttack;
		pc.AddActiveEffect(new BuffEffect(Buff("Might", 0.5f, Stat.Strength, 10)));
		// Strength +10 shows as PhysAttack +5.
		Assert.Equal(atk + 5, pc.baseStats.stats.PhysAttack);
		// A second buff with the same name must not stack: one effect stays and the attack gain
		// stays at 5.
		pc.AddActiveEffect(new BuffEffect(Buff("Might", 0.5f, Stat.Strength, 10)));
		Assert.Single(pc.activeEffects);
		Assert.Equal(atk + 5, pc.baseStats.stats.PhysAttack);
		// Forty frames outlast the 0.5 s duration, so the effect is gone and attack returns to its
		// old value.
		Engine.RunFrames(40);
		Assert.Empty(pc.activeEffects);
		Assert.Equal(atk, pc.baseStats.stats.PhysAttack);
	}

	[Fact]
	public void J23_TickBuffHealsEachTick()
	{
		BootGame();
		PlayerControls pc = Hero(0, Vector2.zero);
		pc.baseStats.stats.Health = 10;
		BuffData regen = Buff("Regen", 1.05f);
		regen.tick = 0.5f;
		regen.healthChangeAmount = 4;
		pc.AddActiveEffect(new BuffEffect(regen));
		// Ticks at 0.5 s and 1.0 s fall inside the 1.05 s duration, so two heals of 4 take health
		// from 10 to 18.
		Engine.RunFrames(70);
		Assert.Equal(18, pc.baseStats.stats.Health);
	}

	[Fact]
	public void J23_FlatMaxBuffsRaiseTheirMaximums_HealthHealsOnlyTheDifference()
	{
		BootGame();
		PlayerControls pc = Hero(0, Vector2.zero);
		int max = pc.baseStats.stats.MaxEnergy;
		pc.AddActiveEffect(new BuffEffect(DerivedBuff("Focus", 5f, DerivedStat.MaxEnergy, 15)));
		Assert.Equal(max + 15, pc.baseStats.stats.MaxEnergy);

		max = pc.baseStats.stats.MaxHealth;
		pc.baseStats.stats.Health = 10;
		pc.AddActiveEffect(new BuffEffect(DerivedBuff("Vigour", 0.5f, DerivedStat.MaxHealth, 20)));
		Assert.Equal(max + 20, pc.baseStats.stats.MaxHealth);
		// Raising the maximum by 20 heals only those 20, so health goes from 10 to 30 rather than
		// to full.
		Assert.Equal(30, pc.baseStats.stats.Health);
		Engine.RunFrames(40);  // the buff ends, and the wound stays
		Assert.Equal(max, pc.baseStats.stats.MaxHealth);
		Assert.Equal(30, pc.baseStats.stats.Health);
	}

	// ---- J24 shared skill framework ----
	[Theory]
	[InlineData(20, 5, 30, 15)]
	public void J24_ActivationCostsEnergyLessTheUpgradeReduction(int cost, int reduction, int energy, int left)
	{
		BootGame();
		var self = Buff("Rush", 0.5f, Stat.Agility, 5);
		var s = Skill<BasicSkillInfo>("plain", cost);
		s.selfBuffs.Add(self);
		PlayerControls pc = Hero(0, Vector2.zero, s);
		pc.baseStats.allowEnergyCharge = false;
		pc.baseStats.stats.Energy = energy;
		// Cost 20 less reduction 5 is 15, so energy 30 drops to 15. The skill's self buff Rush is
		// applied to the caster.
		ActiveSkill a = s.ActivateSkill(pc, new SkillUpgradeAggregateData { activeCostReduction = reduction });
		Assert.Equal("plain", a.id);
		Assert.Equal(left, pc.baseStats.stats.Energy);
		Assert.Contains(pc.activeEffects, e => e.id == "Rush");
	}

	[Fact]
	public void J24_AreaSwingHitsEnemiesInsideItsRadiusOnly()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.Spellblade, Vector2.zero);
		BaseStatsManager near = Enemy(new Vector2(1.5f, 0)), far = Enemy(new Vector2(4f, 0));
		// The mouse is placed at the screen point of world (3, 0), so the hero aims along +x
		// toward both enemies.
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(3, 0, 0)));  // aims right
		Engine.RunFrames(1);
		Input.SetMouseButton(1, true);  // skill: the area swing lands on its clip's delayed-start event
		Engine.RunFrames(2);
		Input.SetMouseButton(1, false);
		Engine.RunFrames(20);
		Assert.True(near.stats.Health < near.stats.MaxHealth);
		// Only the enemy at 1.5 is inside the swing; the one at 4 must keep full health.
		Assert.Equal(far.stats.MaxHealth, far.stats.Health);
	}

	static ProjectileLogic Projectile(Vector2 pos)
	{
		GameObject p = Prefab("Bolt");
		p.AddComponent<Rigidbody2D>();
		p.AddComponent<CircleCollider2D>().isTrigger = true;
		ProjectileLogic pl = p.AddComponent<ProjectileLogic>();
		pl.damageLayerMask = LayerMask.GetMask("Enemy");
		pl.bulletLifeTime = 1f;
		pl.speed = 200;
		// The built object is kept as a template, and the returned ProjectileLogic belongs to an
		// instance at pos.
		return Object.Instantiate(p, pos, Quaternion.identity).GetComponent<ProjectileLogic>();
	}

	[Fact]
	public void J24_ProjectileHitsAColliderDamagesBuffsAndIsDestroyed()
	{
		BootGame();
		PlayerControls target = Hero(0, new Vector2(1.5f, 0));
		var slow = Buff("Slow", 2f, Stat.Agility, -1);
		ProjectileLogic bolt = Projectile(Vector2.zero);
		// The bolt is retargeted to the Player layer, so the hero standing 1.5 to the right is
		// what it hits.
		bolt.damageLayerMask = LayerMask.GetMask("Player");
		bolt.bulletLifeTime = 2f;
		Engine.RunFrames(1);
		int h0 = target.baseStats.stats.Health;
		bolt.ShootProjectile(Vector2.right, Hit(Vector2.zero, Vector2.zero, 12), new List<BuffData> { slow });
		// Steps up to 90 frames while the bolt exists; a destroyed Unity object tests false.
		for (int i = 0; i < 90 && bolt; i++) Engine.Step();
		Assert.False(bolt);
		Assert.True(target.baseStats.stats.Health < h0);
		Assert.Contains(target.activeEffects, a => a.id == "Slow");
	}

	[Fact]
	public void J24_ProjectileExpiresAfterItsLifetime()
	{
		BootGame();
		Hero(0, new Vector2(0, -5));
		ProjectileLogic bolt = Projectile(Vector2.zero);
		bolt.bulletLifeTime = 0.5f;
		Engine.RunFrames(1);
		// A tiny upward speed keeps the bolt near the origin and away from the hero below, so only
		// its 0.5 s lifetime can end it: alive at 20 frames, gone by 40.
		bolt.ShootProjectile(Vector2.up * 0.01f, Hit(Vector2.zero, Vector2.zero, 1), null);
		Engine.RunFrames(20);
		Assert.True(bolt);
		Engine.RunFrames(20);
		Assert.False(bolt);
	}

	[Fact]
	public void J24_DashHeadsForANearbyEnemyEvasiveThenEndsAfterItsTime()
	{
		BootGame();
		var dash = Skill<Dash>("dash", 5);
		PlayerControls pc = Hero(0, Vector2.zero, dash);
		// The enemy stands slightly right of straight up, so an x gain during the dash shows it
		// steered toward the enemy.
		Enemy(new Vector2(0.35f, 3));
		Aim(pc, Vector2.up);
		Assert.NotNull(dash.ActivateSkill(pc, null));
		// During the dash the hero is on the PlayerEvasion layer and invulnerable; after 40 frames
		// both are back to normal.
		Assert.Equal(LayerMask.NameToLayer("PlayerEvasion"), pc.gameObject.layer);
		Assert.True(pc.baseStats.isInvulnerable);
		Engine.RunFrames(10);
		Assert.True(pc.transform.position.y > 0.5f);
		Assert.True(pc.transform.position.x > 0.05f);
		Engine.RunFrames(30);
		Assert.False(pc.dashBeingApplied);
		Assert.Equal(LayerMask.NameToLayer("Player"), pc.gameObject.layer);
		Assert.False(pc.baseStats.isInvulnerable);
	}

	// ---- J25 Spellblade ----
	[Fact]
	public void J25_ThirdComboHitSpawnsATornado()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.Spellblade, Vector2.zero);
		// Each press lands after the last tap has ended, while its state, tagged with the combo's id, still plays.
		for (int i = 1; i <= 3; i++)
		{
			Input.SetMouseButton(0, true);
			Engine.RunFrames(2);
			Input.SetMouseButton(0, false);
			Engine.RunFrames(18);
			Assert.Equal(i, pc.animator.GetInteger("ComboCount"));
		}
		ProjectileLogic tornado = Object.FindObjectOfType<ProjectileLogic>();
		Assert.NotNull(tornado);
		Assert.Equal(1.5f, tornado.bulletLifeTime);
		// Besides the tornado, exactly two sprites whose names start with TornadoHint must exist.
		Assert.Equal(2, System.Array.FindAll(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name.StartsWith("TornadoHint")).Length);
	}

	// ---- J26 Druid ----
	[Fact]
	public void J26_WolfFormDrainsEnergyAndEndsWhenItRunsOut()
	{
		BootGame();
		DruidControls druid = ClassHero<DruidControls>(PlayerClass.Druid, Vector2.zero);
		druid.baseStats.stats.Energy = 22;
		int attack = druid.baseStats.stats.GetAttack(AttackType.Physical);
		Press(KeyCode.Space);  // defend: the wolf form, 10 energy, then 5 a second
		Assert.True(druid.IsTransformed);
		// The form costs 10 up front, so 22 becomes 12, and physical attack rises while it lasts.
		Assert.Equal(12, druid.baseStats.stats.Energy);
		Assert.True(druid.baseStats.stats.GetAttack(AttackType.Physical) > attack);
		Engine.RunFrames(130);
		// At 5 a second, two seconds of draining take 12 down to 2.
		Assert.Equal(2, druid.baseStats.stats.Energy);
		Engine.RunFrames(60);
		// The next drain of 5 cannot be paid from 2; within 60 frames the form ends and attack
		// returns to its old value.
		Assert.False(druid.IsTransformed);
		Assert.Equal(attack, druid.baseStats.stats.GetAttack(AttackType.Physical));
	}

	// ---- J27 Witch ----
	[Fact]
	public void J27_BloodFieldsArePooledAndHurtEnemiesInside()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.Witch, Vector2.zero);
		pc.baseStats.stats.Energy = 50;
		List<GameObject> pool = pc.skillObjPool["witch_bloodfield"];
		// The blood field pool holds two objects before any cast.
		Assert.Equal(2, pool.Count);

		Press(KeyCode.LeftShift);  // second skill: a blood field, 15 energy
		GameObject firstCast = pool[0];
		Assert.True(firstCast.activeSelf);
		// A cast costs 15, so 50 becomes 35.
		Assert.Equal(35, pc.baseStats.stats.Energy);
		BaseStatsManager e = Enemy(firstCast.transform.position);
		e.GetComponent<Rigidbody2D>().isKinematic = false;
		Engine.RunFrames(60);
		Assert.True(e.stats.Health < e.stats.MaxHealth);
		Press(KeyCode.LeftShift);
		Engine.RunFrames(30);
		Press(KeyCode.LeftShift);
		Assert.Equal(2, pool.Count);
		// After three casts the pool still holds two objects, and the first cast's object has
		// moved to index 1, so objects are reused rather than added.
		Assert.Same(firstCast, pool[1]);
	}

	[Fact]
	public void J27_BeamDrainsWhileHeld()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.Witch, Vector2.zero);
		BeamSkill beam = (BeamSkill)pc.skillManager.activeSkills[1].skillInfo;
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(3, 0, 0)));  // aims right

		// Held, it costs 10, then 3 every 0.2 s while it burns what it points at.
		pc.baseStats.stats.Energy = 40;
		BaseStatsManager e = Enemy(new Vector2(3, 0));
		Input.SetMouseButton(1, true);
		Engine.RunFrames(30);
		Assert.True(beam.GetBeam(pc).gameObject.activeSelf);
		// Thirty frames held cost 10 on start and two payments of 3, so 40 becomes 24.
		Assert.Equal(40 - 10 - 2 * 3, pc.baseStats.stats.Energy);
		Assert.True(e.stats.Health < e.stats.MaxHealth);
		Input.SetMouseButton(1, false);
		Engine.RunFrames(20);
		// Twenty frames after release, the beam object is switched off.
		Assert.False(beam.GetBeam(pc).gameObject.activeSelf);
	}

	[Fact]
	public void J27_ChargeStabIsInvulnerableAndAimsAtTheNearestEnemy()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.Witch, Vector2.zero);
		Enemy(new Vector2(3, 0.4f));
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(3, 0, 0)));  // aims right
		Engine.RunFrames(1);
		Input.SetKey(KeyCode.Space, true);  // defend: the charge stab
		Engine.RunFrames(1);
		Input.SetKey(KeyCode.Space, false);
		Assert.True(pc.baseStats.isInvulnerable);
		Engine.RunFrames(10);
		// The mouse aims at (3, 0) while the enemy stands at (3, 0.4), so movement up in y shows
		// the stab turned toward the enemy rather than the cursor.
		Assert.True(pc.transform.position.y > 0.2f);
	}
}
