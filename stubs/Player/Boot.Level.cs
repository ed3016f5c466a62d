// The start: the level scenes (home towns, villages, specials and the generated adventure map "MapGenPlayground"), the chunk
// and enemy prefabs the map generator picks by tag, and the canvas's world map panel, calendar and minimap HUD, as the
// editor's scenes and prefabs would hold them (blank placeholders for art).
using System.Collections.Generic;
using NodeCanvas;
using NodeCanvas.Actions;
using NodeCanvas.Conditions;
using NodeCanvas.Variables;
using Pathfinding;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PlayerHost
{
	public static partial class Boot
	{
		// The hand-made level scenes the game loads by name (the home vote's intro levels, as the title screen names them, and
		// the villages and specials), with the chunk theme and camp of their map info.
		static readonly string[,] staticLevels =
		{
			{ "DesertIntro", "desert", "CampDesert" }, { "ForestIntro", "jungle", "CampJungle" }, { "MountainIntro", "mountain", "CampMountain" },
			{ "RiverIntro", "river", "CampRiver" }, { "SnowIntro", "snow", "CampSnow" },
			{ "DesertVillage", "desert", "CampDesert" }, { "DesertSpecialSolarium", "desert", "CampDesert" },
			{ "JungleVillage", "jungle", "CampJungle" }, { "CaveSilkhood", "jungle", "CampJungle" },
			{ "MountainVillage", "mountain", "CampMountain" }, { "MountainValley", "mountain", "CampMountain" }, { "MountainSpecialVolcano", "mountain", "CampMountain" },
			{ "RiverVillage", "river", "CampRiver" }, { "SnowVillage", "snow", "CampSnow" },
		};
		static readonly string[] themes = { "general", "desert", "jungle", "mountain", "river", "snow" };
		const string GeneratedLevel = "MapGenPlayground";

		static partial void InstallLevels()
		{
			for (int i = 0; i < staticLevels.GetLength(0); i++)
			{
				string name = staticLevels[i, 0], theme = staticLevels[i, 1], camp = staticLevels[i, 2];
				SceneManager.sceneBuilders[name] = () => BuildLevel(StaticMapInfo(name, theme, camp));
			}
			SceneManager.sceneBuilders[GeneratedLevel] = () => BuildLevel(null);
			foreach (string theme in themes) RegisterThemePrefabs(theme);
			windPrefab = WindPrefab();
		}

		static MapInfo StaticMapInfo(string name, string theme, string camp)
		{
			MapInfo info = ScriptableObject.CreateInstance<MapInfo>();
			info.name = name + "MapInfo";
			info.chunkThemeTag = theme;
			info.campScene = camp;
			return info;
		}

		// A level scene: the scene parent with its map generator (and A* ground and air grids), an enemy AI registry and the
		// camera (whose manager makes the camera target). A hand-made level (map info given) holds its spawn point and its way
		// out to the world map; a generated one gets its spawn point and way out (to camp) from its start and end chunks.
		static void BuildLevel(MapInfo staticInfo)
		{
			GameObject sceneParent = SceneRoot(out GameObject mapGen);
			sceneParent.AddComponent<SceneParent>();
			AstarPath astar = mapGen.AddComponent<AstarPath>();
			astar.astarData.graphs = new NavGraph[] { new GridGraph { nodeSize = 0.5f }, new GridGraph { nodeSize = 1f } };
			MapGenerator mg = mapGen.AddComponent<MapGenerator>();
			mg.isAStaticScene = staticInfo != null;
			mg.mapInfo = staticInfo ?? Resources.Load<MapInfo>("MapInfo/DevTestMapInfo");
			mg.windPrefab = windPrefab;
			Child(sceneParent, "EnemyAIManager").AddComponent<EnemyAIManager>();
			if (staticInfo != null)
			{
				Child(sceneParent, "SpawnPoint").tag = "SpawnPoint";
				GameObject portal = Child(sceneParent, "Portal");
				portal.transform.localPosition = new Vector3(0f, 4f);
				AddPortal(portal, false);
				AddStoryLevelParts(staticInfo, sceneParent);
			}
			GameObject cam = BuildCamera();
			sceneParent.SetActive(true);
			cam.SetActive(true);
		}

		static void AddPortal(GameObject g, bool goToCamp)
		{
			g.AddComponent<SpriteRenderer>();
			BoxCollider2D zone = g.AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.size = new Vector2(2f, 2f);
			PortalObject p = g.AddComponent<PortalObject>();
			p.goToCamp = goToCamp;
			p.interactVerb = goToCamp ? "Camp" : "World Map";
		}

		// ---- chunk and enemy prefabs, by theme; their paths are listed in Resources/runtimeTagInfo ----
		static void RegisterThemePrefabs(string theme)
		{
			string dir = "ProcGen/" + theme + "/";
			GameObject start = Chunk(theme + " start", 6f, theme, "start");
			Child(start, "SpawnPoint").tag = "SpawnPoint";
			start.AddComponent<MiniMapIcon>().icon = new Sprite { name = "StartIcon" };
			Resources.Register(dir + "Start", start);
			GameObject end = Chunk(theme + " end", 6f, theme, "end");
			AddPortal(Child(end, "Portal"), true);
			end.AddComponent<MiniMapIcon>().icon = new Sprite { name = "EndIcon" };
			Resources.Register(dir + "End", end);
			Resources.Register(dir + "Background", Tagged(theme + " background", theme, "background"));
			Resources.Register(dir + "Decoration", Tagged(theme + " decoration", theme, "decoration"));
			GameObject block = Tagged(theme + " blocking small", theme, "blocking", "small");
			block.layer = LayerMask.NameToLayer("Obstacle");
			block.AddComponent<BoxCollider2D>().size = new Vector2(2.5f, 2.5f);
			Resources.Register(dir + "BlockingSmall", block);
			GameObject group = Tagged(theme + " enemies", theme, "enemies");
			group.AddComponent<EnemyGroupSpawner>().enemyList = new List<EnemySpawnInfo> { new EnemySpawnInfo(theme, 3f, 1, 2) };
			Resources.Register(dir + "Enemies", group);
			Resources.Register(dir + "Enemy", EnemyPrefab(theme));
			// The event chunk of the main route: a shrine whose interaction starts the shrine dialogue (Resources/Dialogues).
			GameObject shrine = Chunk(theme + " shrine", 4f, theme, "event");
			Talker(shrine, "Shrine", Vector3.zero, "Pray", Resources.Load<NewDialogueGraphInfo>("Dialogues/Shrine"));
			shrine.GetComponentInChildren<NewDialogueSelector>().deactivateOnFinished = true;
			Resources.Register(dir + "Shrine", shrine);
			// The props of the side routes: a pot that a hit breaks, a bush that rustles when a hero walks in, a stun trap.
			GameObject pot = Tagged(theme + " pot", theme, "props");
			pot.tag = "Breakable";
			pot.AddComponent<BoxCollider2D>();
			pot.AddComponent<SmashableObject>();
			Resources.Register(dir + "Pot", pot);
			GameObject bush = Tagged(theme + " bush", theme, "props");
			bush.AddComponent<Animator>();
			bush.AddComponent<BoxCollider2D>().isTrigger = true;
			OnTouchTrigger touch = bush.AddComponent<OnTouchTrigger>();
			touch.onEnter = true;
			touch.onEnterLayer = LayerMask.GetMask("Player");
			Resources.Register(dir + "Bush", bush);
			GameObject trap = Tagged(theme + " stun trap", theme, "props");
			trap.AddComponent<BoxCollider2D>().isTrigger = true;
			trap.AddComponent<StunTrigger>().layer = LayerMask.GetMask("Player", "Enemy");
			Resources.Register(dir + "StunTrap", trap);
		}

		static Wind windPrefab;

		// The wind that crosses a map whose MapInfo has wind: a trigger the map generator sizes and moves from edge to edge.
		static Wind WindPrefab()
		{
			GameObject g = Engine.NewPrefab("Wind");
			g.AddComponent<Rigidbody2D>();
			g.AddComponent<BoxCollider2D>().isTrigger = true;
			return g.AddComponent<Wind>();
		}

		static GameObject Tagged(string name, params string[] tags)
		{
			GameObject g = Engine.NewPrefab(name);
			g.AddComponent<SpriteRenderer>();
			g.AddComponent<MHTag>().tags = new List<string>(tags);
			return g;
		}

		static GameObject Chunk(string name, float radius, params string[] tags)
		{
			GameObject g = Tagged(name, tags);
			Chunk c = g.AddComponent<Chunk>();
			c.radius = radius;
			c.width = c.height = radius * 2f;
			return g;
		}

		// An enemy: stats, AI with a melee skill whose attack clip sends TriggerEnemyAttack, path seeker, body, and a behaviour
		// tree that finds the closest hero, and within the blackboard's aggro range aggroes, walks up to it and attacks.
		static GameObject EnemyPrefab(string theme)
		{
			GameObject g = Tagged(theme + " enemy", "enemy", theme);
			g.tag = "Enemy";
			g.layer = LayerMask.NameToLayer("Enemy");
			g.AddComponent<Rigidbody2D>();
			g.AddComponent<CircleCollider2D>().radius = 0.3f;
			g.AddComponent<AudioBankManager>();
			var clip = new AnimationClip { name = "Attack", length = 0.5f, tag = "EnemyAttack",
				events = new[] { new AnimationEvent { functionName = "TriggerEnemyAttack", time = 0.25f }, new AnimationEvent { functionName = "OnSpecialFinishedEvent", time = 0.5f } } };
			g.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "EnemyController", animationClips = new[] { clip } };
			BaseStatsManager stats = g.AddComponent<BaseStatsManager>();
			stats.creatureType = CreatureType.ENEMY;
			stats.stats.maxHealth = 30;
			stats.stats.strength = 4;
			stats.DamageImpactFX = ImpactFXPrefab();
			SkillBasicMeleeAttack attack = ScriptableObject.CreateInstance<SkillBasicMeleeAttack>();
			attack.name = attack.id = "EnemyAttack";
			attack.activateCost = 0;
			attack.skillAnimationIndexList = new List<int> { 1 };
			attack.audioBank = ScriptableObject.CreateInstance<AudioBank>();
			attack.layerName = "Player";
			attack.layerMask = LayerMask.GetMask("Player");
			attack.attackRadius = 0.8f;
			attack.attackRange = 0.5f;
			BasicEnemyAI ai = g.AddComponent<BasicEnemyAI>();
			ai.AttackColliders = new List<GameObject>();
			ai.skillManager.allCharacterSkills.Add(attack);
			g.AddComponent<Seeker>();
			Blackboard bb = g.AddComponent<Blackboard>();
			bb.SetDataValue("aggroRange", 6f);
			var target = new BBGameObject { name = "target" };
			g.AddComponent<NodeCanvas.BehaviourTrees.BehaviourTreeOwner>().tasks = new List<Task>
			{
				new FindClosestWithTag { searchTag = "Player", saveObjectAs = target },
				new CheckDistanceToGameObject { checkTarget = target, distance = new BBFloat { name = "aggroRange" } },
				new ExecuteFunction { functionName = "OnAggro", gameObjectParameter = target },
				new MoveToTarget2D { target = target, stopDistance = 0.9f },
				new ExecuteFunction { functionName = "OnAttack", stringParameter = "EnemyAttack" },
				new Wait { waitTime = 1.5f },
			};
			return g;
		}

		// The spark where a hit lands.
		static GameObject ImpactFXPrefab()
		{
			if (impactFXPrefab == null) impactFXPrefab = Engine.NewPrefab("ImpactFX");
			return impactFXPrefab;
		}
		static GameObject impactFXPrefab;

		// ---- canvas parts: the world map panel's tiles, cursors and locations, the calendar, the minimap HUD ----
		static partial void AddLevelCanvasParts(GameObject canvas, UIManager ui)
		{
			GameObject p = ui.worldMapPanelPrefab;
			WorldMapManager wm = p.GetComponent<WorldMapManager>();
			wm.tilesParent = Child(p, "Tiles", true);
			wm.linesParent = Child(p, "Lines", true);
			wm.tileChild2 = Child(p, "TileLayer2", true);
			wm.selectionCirclesParent = Child(p, "SelectionCircles", true);
			wm.cursorsParent = Child(p, "Cursors", true);
			for (int i = 0; i < 4; i++) wm.cursors.Add(Child(wm.cursorsParent, "Cursor" + (i + 1), true));
			foreach (GameObject c in wm.cursors) c.AddComponent<Image>();
			for (int i = 0; i < 11; i++) wm.tileSprites.Add(new Sprite { name = "WorldTile" + i });
			for (int i = 0; i < 3; i++) wm.selectionCircles.Add(new Sprite { name = "SelectionCircle" + i });
			wm.tilePrefab = WorldMapTilePrefab();
			wm.linePrefab = UiPrefab<UIDrawLine>("Line");
			wm.linePrefab.AddComponent<Image>();
			foreach (string n in new[] { "DesertVillage", "MountainVillage", "JungleVillage", "RiverVillage", "SnowVillage" })
				wm.homeTownLocations.Add(Resources.Load<LocationInfo>("WorldMap/" + n));
			wm.cityLocations.AddRange(wm.homeTownLocations);
			foreach (string n in new[] { "MountainValley", "CaveSilkhood", "DesertSpecialSolarium", "MountainSpecialVolcano" })
				wm.landmarkLocations.Add(Resources.Load<LocationInfo>("WorldMap/" + n));
			foreach (string n in new[] { "DesertAdventure", "JungleAdventure", "MountainAdventure", "RiverAdventure", "SnowAdventure" })
				wm.adventureLocations.Add(Resources.Load<LocationInfo>("WorldMap/" + n));
			wm.randomNameData = Resources.Load<WorldMapRandomNameData>("WorldMap/RandomNames");

			GameObject cal = Child(canvas, "Calendar", true);
			UICalendarManager cm = cal.AddComponent<UICalendarManager>();
			cm.calendarAnimator = cal.AddComponent<Animator>();
			cm.timeOfDayRingAnimator = Child(cal, "TimeOfDayRing", true).AddComponent<Animator>();
			cm.dayBoxesAnimator = Child(cal, "DayBoxes", true).AddComponent<Animator>();
			cm.currentDayText = DayBox(cal, "CurrentDay");
			cm.futureDaysText = new List<Text>();
			for (int i = 1; i <= 5; i++) cm.futureDaysText.Add(DayBox(cm.dayBoxesAnimator.gameObject, "Day" + i));
			GameObject dcp = Child(canvas, "DayChangePanel", true);
			// The day banner: a confirm from every player fades it out, and the fade's end closes it.
			dcp.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "DayChangeController", animationClips = new[] {
				new AnimationClip { name = "FadeOut", length = 0.5f, events = new[] { new AnimationEvent { functionName = "OnFadeOutComplete", time = 0.45f } } } } };
			cm.dayChangePanel = dcp.AddComponent<DayChangePanel>();
			Set(cm.dayChangePanel, "titleText", Child(dcp, "Title", true).AddComponent<Text>());
			dcp.SetActive(false);

			GameObject mm = Child(canvas, "MiniMap", true);
			MiniMapLogic ml = mm.AddComponent<MiniMapLogic>();
			ml.miniMapAnimator = mm.AddComponent<Animator>();
			ml.background = Child(mm, "Background", true);
			ml.background.AddComponent<Image>();
			ml.background.SetActive(false);
			GameObject parent = Child(mm, "MapParent", true);
			ml.mapParent = parent.GetComponent<RectTransform>();
			ml.mapImage = Child(parent, "Map", true).AddComponent<RawImage>();
			GameObject fog = Child(parent, "Fog", true);
			ml.fogMapImage = fog.AddComponent<RawImage>();
			fog.AddComponent<Mask>();
			ml.playerIcon = Child(fog, "PlayerIcon", true);
			ml.playerIcon.AddComponent<Image>();
			ml.fogRevealTexture = new Texture2D(16, 16) { name = "FogReveal" };
			ml.outlineTexture = new Texture2D(4, 4) { name = "Outline" };
			ml.tileTexture = new Texture2D(4, 4) { name = "Tile" };
		}

		// A day of the calendar: its number in a box that also holds the sun cult mark.
		static Text DayBox(GameObject parent, string name)
		{
			GameObject box = Child(Child(parent, name + "Slot", true), name, true);
			Child(box, "SunCult_Image", true).AddComponent<Image>();
			return Child(box, "Number", true).AddComponent<Text>();
		}

		// A hex of the world map: its base image, terrain layer, selection circle, name plate with its confirm button, the
		// four players' confirmation marks and three modifier icons with their description plate.
		static GameObject WorldMapTilePrefab()
		{
			GameObject t = UiPrefab("WorldMapTile");
			t.AddComponent<Image>();
			WorldMapTileInfo info = t.AddComponent<WorldMapTileInfo>();
			info.layer2SpriteObject = Child(t, "Layer2", true);
			info.layer2SpriteObject.AddComponent<Image>();
			info.selectionCircleSpriteObject = Child(t, "SelectionCircle", true);
			info.selectionCircleSpriteObject.AddComponent<Image>();
			GameObject plate = Child(t, "Nameplate", true);
			info.nameplateTransform = plate.transform;
			info.locationNameText = Child(plate, "Name", true).AddComponent<Text>();
			info.AButtonObject = Child(plate, "AButton", true);
			info.AButtonObject.AddComponent<Image>();
			info.bss = info.AButtonObject.AddComponent<ButtonSpriteSwapper>();
			info.bss.useEmptyKeyboardImage = true;
			info.bss.keyText = Child(info.AButtonObject, "Key", true).AddComponent<Text>();
			info.confirmationIcons = new List<Image>();
			for (int i = 1; i <= 4; i++) info.confirmationIcons.Add(Child(t, "Confirm" + i, true).AddComponent<Image>());
			info.modIcons = new List<Image>();
			for (int i = 1; i <= 3; i++) info.modIcons.Add(Child(t, "Mod" + i, true).AddComponent<Image>());
			info.modDescritionPlate = Child(t, "ModPlate", true);
			info.modDescriptionsText = Child(info.modDescritionPlate, "Text", true).AddComponent<Text>();
			info.waterEdges = new List<GameObject>();
			return t;
		}
	}
}
