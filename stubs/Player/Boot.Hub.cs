// The start: the scenes "Graveyard" (the hub) and "TitleScreen", and the UI canvas's menus (pause, options, key bindings,
// message pop-up), as the editor's scenes and prefabs would hold them.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerHost
{
	public static partial class Boot
	{
		// ---- scene "Graveyard" ----
		public static void BuildGraveyard()
		{
			GameObject sceneParent = SceneRoot(out GameObject mapGen);
			GameObject manager = Child(sceneParent, "GraveyardManager");
			GameObject start = Child(manager, "StartPosition");
			start.transform.localPosition = new Vector3(1.73f, -3.2f);
			GameObject ground = Child(sceneParent, "Ground");
			GameObject roa = Child(sceneParent, "Roa");
			GameObject dream = Child(sceneParent, "DreamVillageTrigger");

			MapGenerator mg = mapGen.AddComponent<MapGenerator>();
			mg.isAStaticScene = true;
			MapInfo info = ScriptableObject.CreateInstance<MapInfo>();
			info.name = "GraveyardMapInfo";
			info.chunkThemeTag = "graveyard";
			info.campScene = "CampDesert";
			mg.mapInfo = info;
			mapGen.AddComponent<AstarPath>().astarData.graphs = new NavGraph[] { new GridGraph { nodeSize = 0.5f }, new GridGraph { nodeSize = 1f } };
			Child(sceneParent, "EnemyAIManager").AddComponent<EnemyAIManager>();
			// The health an arena wave drops when its enemies are dead (the graveyard's tagged items, Resources/runtimeTagInfo).
			Resources.Register("ProcGen/graveyard/HealthSmall", Tagged("HealthSmall", "health", "small"));
			sceneParent.AddComponent<SceneParent>();
			ground.AddComponent<BoxCollider2D>();
			GameObject village = DreamVillage(sceneParent, dream);
			// The hub's spots: the title menu's Load Game, New Game and Online, the options, the exit, and far up a hero's revive
			// statue for each constellation a run can give.
			Spot(sceneParent, "LoadGameStatue", -2.27f, 0f, GraveyardTrigger.GraveyardTriggerType.SceneLoad, "Load Game", GraveyardManager.GraveyardMenuTarget.LoadGame);
			Spot(sceneParent, "NewGameStatue", 1.73f, 0f, GraveyardTrigger.GraveyardTriggerType.SceneLoad, "New Game", GraveyardManager.GraveyardMenuTarget.NewGame);
			Spot(sceneParent, "OnlineStatue", 5.73f, 0f, GraveyardTrigger.GraveyardTriggerType.SceneLoad, "Online", GraveyardManager.GraveyardMenuTarget.Online);
			Spot(sceneParent, "OptionsStatue", -2.27f, -3.2f, GraveyardTrigger.GraveyardTriggerType.OptionsMenu, "Options");
			Spot(sceneParent, "ExitGameStatue", 5.73f, -3.2f, GraveyardTrigger.GraveyardTriggerType.ExitGame, "Exit Game");
			for (int i = 0; i < runConstellations.Length; i++)
				SkyConstellation(Spot(sceneParent, "HeroStatue" + (i + 1), -2.27f + 4f * i, 4f, GraveyardTrigger.GraveyardTriggerType.HeroRevive, "Revive"),
					runConstellations[i]).hasDynamicData = true;
			// High in the sky, out of the wisps' way, the fixed constellations a run's end unlocks (the meta unlock data's home towns,
			// lands and classes not open from the start), each with its statue placed: the end of a run pans to those it unlocked.
			int sky = 0;
			foreach (ConstellationData cd in GameManager.Instance.EndGameManager.metaUnlockData.staticConstellations)
			{
				if (cd.unlockedAtStart) continue;
				GameObject g = Child(sceneParent, cd.flag + "Constellation");
				g.transform.localPosition = new Vector3(-10.27f + 4f * sky++, 30f);
				GraveyardTrigger t = g.AddComponent<GraveyardTrigger>();
				t.constellationAnimator = Child(g, "Constellation").AddComponent<Animator>();
				SkyConstellation(t, cd.flag);
				GameObject statue = Object.Instantiate(HeroStatuePrefab());
				statue.transform.SetParent(g.transform);
				statue.transform.localPosition = Vector3.zero;
			}

			GameObject canvas = CanvasRoot("GraveyardCanvas");
			GameObject title = Child(canvas, "TitlePanel", true);
			GameObject arena = Child(canvas, "ArenaPanel", true);
			GameObject current = Child(arena, "CurrentScore", true);
			GameObject best = Child(arena, "HighestScore", true);
			arena.SetActive(false);  // shown while heroes fight in the arena
			GameObject press = Child(canvas, "PressStartPanel", true);
			press.SetActive(false);
			canvas.AddComponent<GraveyardCanvas>().heroMythPanelPrefab = HeroMythPanelPrefab();
			title.AddComponent<Animator>();

			// The start zone: leaving (Cancel) works only there.
			BoxCollider2D startZone = manager.AddComponent<BoxCollider2D>();
			startZone.isTrigger = true;
			startZone.offset = start.transform.localPosition;
			GraveyardManager gy = manager.AddComponent<GraveyardManager>();
			gy.startPosition = start.transform;
			gy.reviveFXPrefab = ReviveFXPrefab();
			gy.heroStatuePrefab = HeroStatuePrefab();
			gy.graveyardTitlePanel = title;
			gy.graveyardGroundObject = ground;
			gy.roaObject = roa;
			gy.dreamVillageTrigger = dream;
			gy.graveyardObjsToActivate = new[] { roa, dream };
			gy.dreamVillageObjsToActivate = new[] { village };
			// The arena above the statues (open once the meta flags say so; only heroes may enter), its wave score, and the endless
			// arena that follows it once Ashur has fallen.
			GameObject arenaChunk = HubArena(Child(sceneParent, "GraveyardArena"), false);
			arenaChunk.transform.localPosition = new Vector3(1.73f, 12f);
			gy.graveyardArenaPrefab = graveyardArenaPrefab = graveyardArenaPrefab ?? HubArena(Engine.NewPrefab("GraveyardArena"), false);
			EndlessArenaManager endless = Child(sceneParent, "EndlessArenaManager").AddComponent<EndlessArenaManager>();
			endless.currentArena = arenaChunk;
			endless.endlessArenaPrefab = endlessArenaPrefab = endlessArenaPrefab ?? HubArena(Engine.NewPrefab("EndlessArena"), true);
			// The hub's dialogues are dialogue assets of the list (src/Resources/Dialogues), as online each game opens them by their id.
			gy.diedInArenaDialogue = Resources.Load<NewDialogueGraphInfo>("Dialogues/DiedInArena");
			gy.enterDreamVillageDialogue = Resources.Load<NewDialogueGraphInfo>("Dialogues/EnterDreamVillage");
			gy.ArenaPanel = arena;
			gy.pressStartPanel = press;
			gy.currentArenaScoreText = current.AddComponent<Text>();
			gy.highestArenaScoreText = best.AddComponent<Text>();
			PlayerClassData wisp = ScriptableObject.CreateInstance<PlayerClassData>();
			wisp.name = "WispPlayer";
			wisp.defaultName = "Wisp";
			wisp.prefab = WispPrefab();
			Set(gy, "wispClassData", wisp);
			gy.roaGreetingFirst = Resources.Load<NewDialogueGraphInfo>("Dialogues/RoaGreetingFirst");
			gy.roaGreetingFirstOldFan = Resources.Load<NewDialogueGraphInfo>("Dialogues/RoaGreetingFirstOldFan");
			// The game-end dialogues, by playthroughs and the arena's state.
			gy.roaScriptedDialogues = new NewDialogueGraphInfo[5];
			for (int i = 0; i < 5; i++)
				gy.roaScriptedDialogues[i] = Resources.Load<NewDialogueGraphInfo>("Dialogues/RoaGameEnd" + (i + 1));

			GameObject cam = BuildCamera();
			sceneParent.SetActive(true);
			canvas.SetActive(true);
			cam.SetActive(true);
		}

		static GameObject graveyardArenaPrefab, endlessArenaPrefab, arenaEncounterPrefab;

		// The dream village's trigger (a wisp enters it with E; a hero is told it can't) and, where it stands, the village with its
		// teleporter back (E), shown once the party is there.
		static GameObject DreamVillage(GameObject sceneParent, GameObject dream)
		{
			dream.transform.localPosition = new Vector3(-7.27f, -3.2f);
			BoxCollider2D zone = dream.AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.size = new Vector2(2f, 2f);
			DreamVillageTriggerEnabler enabler = dream.AddComponent<DreamVillageTriggerEnabler>();
			enabler.wispSelector = Selector(dream, "Dream", Resources.Load<NewDialogueGraphInfo>("Dialogues/DreamVillageWisp"));
			enabler.heroSelector = Selector(dream, "Dream", Resources.Load<NewDialogueGraphInfo>("Dialogues/DreamVillageHero"));
			GameObject village = Child(sceneParent, "DreamVillage");
			village.transform.localPosition = dream.transform.localPosition;
			village.SetActive(false);
			GameObject back = Child(village, "Teleporter");
			back.transform.localPosition = new Vector3(-3f, 0f);
			back.AddComponent<BoxCollider2D>().isTrigger = true;
			back.AddComponent<DreamVillageTeleporter>();
			Selector(back, "Wake", Resources.Load<NewDialogueGraphInfo>("Dialogues/DreamVillageBack"));
			return village;
		}

		static NewDialogueSelector Selector(GameObject g, string verb, NewDialogueGraphInfo dialogue)
		{
			NewDialogueSelector s = g.AddComponent<NewDialogueSelector>();
			s.interactVerb = verb;
			s.dialogueOptions.Add(new NewDialogueOption { dialogueGraphs = new List<NewDialogueGraphInfo> { dialogue } });
			return s;
		}

		// The hub's arena (walls, the spot where the heroes stand, the centre the boss's phases face): a wave of enemies, then the
		// boss encounter, then the message that clears it. The endless arena holds the wave of enemies again and again.
		static GameObject HubArena(GameObject g, bool endless)
		{
			BoxCollider2D zone = g.AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.offset = new Vector2(0f, -5f);
			zone.size = new Vector2(8f, 2f);
			GameObject walls = ArenaWalls(g);
			Child(g, "ArenaCenter");
			GameObject start = Child(g, "PlayerStart");
			start.transform.localPosition = new Vector3(0f, -3f);
			ArenaChunkInfo a = g.AddComponent<ArenaChunkInfo>();
			a.wallSpawnParent = walls;
			a.playerStartLoc = start.transform;
			a.spawnFXPrefab = ReviveFXPrefab();
			a.isGraveyardArena = !endless;
			a.heroesMustBeRevivedDialogue = Resources.Load<NewDialogueGraphInfo>("Dialogues/HeroesMustBeRevived");
			a.arenaWaves.Add(EncounterWave(ArenaEncounterPrefab()));
			if (!endless)
			{
				g.AddComponent<GraveyardArena>();
				a.arenaWaves.Add(EncounterWave(BossEncounterPrefab()));
			}
			var cleared = new ArenaWave { waveEndCondition = ArenaWaveEndCondition.Immediate };
			cleared.arenaActions.Add(new ArenaAction { actionType = ArenaActionType.InvokeFunction, triggerName = endless ? "EndlessArenaCleared" : "OnGraveyardArenaCleared",
				objectsToActivate = new List<GameObject> { g } });
			a.arenaWaves.Add(cleared);
			return g;
		}

		// A wave that spawns an encounter and lasts until the encounter is gone.
		static ArenaWave EncounterWave(GameObject encounter)
		{
			var wave = new ArenaWave { waveEndCondition = ArenaWaveEndCondition.PrefabDestroyed };
			wave.arenaActions.Add(new ArenaAction { actionType = ArenaActionType.SpawnPrefab, prefab = encounter });
			return wave;
		}

		// An arena wave's encounter: two of the graveyard's enemies at a spot above the centre; when they are dead, health drops, and
		// the heroes gather at the centre for the next wave.
		static GameObject ArenaEncounterPrefab()
		{
			if (arenaEncounterPrefab != null) return arenaEncounterPrefab;
			GameObject e = arenaEncounterPrefab = Engine.NewPrefab("ArenaEncounter");
			GameObject layout = Child(e, "Layout");
			GameObject spot = Child(layout, "EnemySpot");
			spot.transform.localPosition = new Vector3(0f, 2f);
			GameObject prefabs = Child(e, "PrefabSet");
			GameObject spawns = Child(e, "SpawnSet");
			spot.AddComponent<EndlessLayoutEntry>();
			GameObject enemy = EnemyPrefab("graveyard");
			enemy.GetComponent<BaseStatsManager>().destroyOnDeath = true;
			EndlessPrefabSet set = prefabs.AddComponent<EndlessPrefabSet>();
			set.entries.Add(new EndlessPrefabSetEntry { prefab = enemy, count = 2 });
			EndlessSpawnSet spawnSet = spawns.AddComponent<EndlessSpawnSet>();
			spawnSet.entries.Add(new EndlessSpawnSetEntry());
			EndlessEncounter enc = e.AddComponent<EndlessEncounter>();
			Set(enc, "layouts", new List<EndlessLayout> { layout.AddComponent<EndlessLayout>() });
			Set(enc, "prefabSets", new List<EndlessPrefabSet> { set });
			Set(enc, "spawnSets", new List<EndlessSpawnSet> { spawnSet });
			Set(enc, "spawnFXPrefab", ReviveFXPrefab());
			GameObject glow = Engine.NewPrefab("ArenaTriggerGlow");
			glow.AddComponent<Animator>();
			Set(enc, "endTriggerFXPrefab", glow);
			return e;
		}

		// The boss encounter, the hub arena's second wave: its phase manager starts each phase behind a flash whose "Active" clip
		// must play to its end. The first phase comes back (its heart's health kept) until its heart falls, then the final one.
		static GameObject BossEncounterPrefab()
		{
			GameObject e = Engine.NewPrefab("BossEncounter");
			e.AddComponent<BossEncounter>();
			GameObject pm = Child(e, "BossPhaseManager");
			Animator flash = Child(pm, "Flash").AddComponent<Animator>();
			flash.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Active", length = 0.5f } } };
			BossPhaseManager bpm = pm.AddComponent<BossPhaseManager>();
			Set(bpm, "flashAnimator", flash);
			Set(bpm, "phasePrefabs", new List<BossPhase> { BossPhasePrefab("BossPhase1", 12) });
			Set(bpm, "finalPhase", BossPhasePrefab("BossPhaseFinal", 18));
			return e;
		}

		// A phase: the boss (its animator powers down when the phase is beaten) and the heart that keeps the phase going.
		static BossPhase BossPhasePrefab(string name, int health)
		{
			GameObject phase = Engine.NewPrefab(name);
			GameObject boss = Child(phase, "Boss");
			boss.transform.localPosition = new Vector3(0f, 4f);
			GameObject heart = Child(phase, "Heart");
			heart.transform.localPosition = new Vector3(0f, 1f);
			BossPhase bp = phase.AddComponent<BossPhase>();
			bp.spawnFXPrefab = ReviveFXPrefab();
			bp.playerPosition = new Vector2(0f, -2f);
			boss.AddComponent<SpriteRenderer>();
			bp.bossAnimator = boss.AddComponent<Animator>();
			GameObject objective = EnemyPrefab("boss heart");
			objective.GetComponent<BaseStatsManager>().stats.maxHealth = health;
			objective.GetComponent<BaseStatsManager>().destroyOnDeath = true;
			BossPhaseSpawner spawner = heart.AddComponent<BossPhaseSpawner>();
			Set(spawner, "prefab", objective);
			Set(spawner, "keepsPhaseAlive", true);
			Set(spawner, "removeAfterPhase", true);
			return bp;
		}

		// A hub spot: a trigger zone with its statue's animator and menu label.
		static GraveyardTrigger Spot(GameObject parent, string name, float x, float y, GraveyardTrigger.GraveyardTriggerType type, string verb,
			GraveyardManager.GraveyardMenuTarget target = GraveyardManager.GraveyardMenuTarget.NewGame)
		{
			GameObject g = Child(parent, name);
			g.transform.localPosition = new Vector3(x, y);
			GameObject text = Child(g, "MenuText");
			BoxCollider2D zone = g.AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.size = new Vector2(3f, 2f);
			GraveyardTrigger t = g.AddComponent<GraveyardTrigger>();
			t.type = type;
			t.sceneToLoad = type == GraveyardTrigger.GraveyardTriggerType.SceneLoad ? "TitleScreen" : "";
			t.mainMenuTarget = target;
			t.interactVerb = verb;
			t.constellationAnimator = Child(g, "Constellation").AddComponent<Animator>();
			text.AddComponent<Animator>();
			t.mainMenuText = text.AddComponent<AnimatedButton>();
			return t;
		}

		// A spot's constellation in the night sky: its stars, their connections and its drawing.
		static Constellation SkyConstellation(GraveyardTrigger spot, MetaFlag flag)
		{
			Constellation constellation = spot.gameObject.AddComponent<Constellation>();
			constellation.metaFlag = flag;
			constellation.stars = Child(spot.gameObject, "Stars");
			constellation.connections = Child(spot.gameObject, "Connections");
			constellation.connections.AddComponent<Image>();
			constellation.drawing = Child(spot.gameObject, "Drawing");
			constellation.drawing.AddComponent<Image>();
			return constellation;
		}

		// The statue a revive spot raises for a hero's constellation (a fixed constellation's is placed).
		static GameObject heroStatuePrefab, heroMythPanelPrefab;

		static GameObject HeroStatuePrefab()
		{
			if (heroStatuePrefab != null) return heroStatuePrefab;
			GameObject g = heroStatuePrefab = Engine.NewPrefab("HeroStatue");
			g.AddComponent<SpriteRenderer>();
			GraveHeroStatue s = g.AddComponent<GraveHeroStatue>();
			s.anim = g.AddComponent<Animator>();
			s.newStatueFX = Child(g, "NewStatueFX");
			s.newStatueFX.AddComponent<ParticleSystem>();
			return g;
		}

		// A constellation's detail view: title, myth text, portrait or icon, two traits, stats, upgrades and the "become hero" button.
		static GameObject HeroMythPanelPrefab()
		{
			if (heroMythPanelPrefab != null) return heroMythPanelPrefab;
			GameObject p = heroMythPanelPrefab = UiPrefab("HeroMythPanel");
			ConstellationDetailViewPanel d = p.AddComponent<ConstellationDetailViewPanel>();
			d.titleText = Child(p, "Title", true).AddComponent<Text>();
			d.mainText = Child(p, "MythText", true).AddComponent<Text>();
			d.PortraitGroup = Child(p, "PortraitGroup", true);
			d.portraitImage = Child(d.PortraitGroup, "Portrait", true).AddComponent<Image>();
			d.IconGroup = Child(p, "IconGroup", true);
			d.IconImage = Child(d.IconGroup, "Icon", true).AddComponent<Image>();
			d.traitControllers = new[] { Child(p, "Trait1", true).AddComponent<TraitController>(), Child(p, "Trait2", true).AddComponent<TraitController>() };
			d.statsPanel = Child(p, "Stats", true).AddComponent<DetailedStatsPanel>();
			// Its rows: endurance, spirit, strength, intellect, faith, charisma and opals, each with the value it gives.
			d.statsPanel.dscs = new DetailedStatController[7];
			for (int i = 0; i < 7; i++)
			{
				DetailedStatController row = d.statsPanel.dscs[i] = Child(d.statsPanel.gameObject, "Stat" + i, true).AddComponent<DetailedStatController>();
				row.amountText = Child(row.gameObject, "Amount", true).AddComponent<Text>();
				row.derivedAmountText = Child(row.gameObject, "Derived", true).AddComponent<Text>();
			}
			d.upgradeDisplay = Child(p, "Upgrades", true).AddComponent<AbilityUpgradeDisplay>();
			GameObject button = Child(p, "BecomeHero", true);
			button.AddComponent<Image>();
			d.becomeHeroButton = button.AddComponent<Button>();
			return p;
		}

		// ---- scene "TitleScreen" ----
		// The title menu brings its own UI canvas and Rewired input manager (the hub's were destroyed by GameManager.Reset_Internal),
		// a camera, the menu buttons (chosen by name), the load panel with its save slots, the class select panel with a column per
		// player, and the home-town vote that follows it.
		public static void BuildTitleScreen()
		{
			GameObject input = Object.Instantiate(RewiredPrefab());
			GameObject ui = Object.Instantiate(CanvasPrefab());
			GameObject cam = BuildCamera();
			GameObject canvas = CanvasRoot("TitleCanvas");
			GameObject title = Child(canvas, "TitlePanel", true);
			title.AddComponent<CanvasGroup>();
			GameObject load = Child(canvas, "LoadPanel", true);
			load.SetActive(false);
			GameObject dev = Child(canvas, "DevMode", true);
			GameObject select = Child(canvas, "ClassSelectPanel", true);
			select.SetActive(false);

			TitleManager tm = canvas.AddComponent<TitleManager>();
			canvas.AddComponent<AudioBankManager>();
			tm.titleMusic = canvas.AddComponent<AudioSource>();
			tm.titleBG = canvas.AddComponent<AudioSource>();
			tm.titlePanel = title;
			tm.loadPanel = load;
			tm.devMode = dev;
			tm.buttons = new List<AnimatedButton>();
			Column(tm.buttons, System.Array.ConvertAll(new[] { "Load Game", "New Game", "Online", "Options", "Feedback", "Exit Game" },
				name => (AnimatedButton)MenuButton<AnimatedButton>(title, name)));
			tm.newGameButtonAnimator = tm.buttons[1].GetComponent<Animator>();
			tm.openingCutscene = "Opening";
			tm.openingCutsceneFR = "OpeningFR";
			tm.desertIntroLevel = "DesertIntro";
			tm.mountainIntroLevel = "MountainIntro";
			tm.forestIntroLevel = "ForestIntro";
			tm.riverIntroLevel = "RiverIntro";
			tm.snowIntroLevel = "SnowIntro";
			tm.homeSelectPanel = HomeSelectPanelPrefab();

			LoadGamePanel lgp = load.AddComponent<LoadGamePanel>();
			Set(lgp, "tm", tm);
			SaveSlots(lgp);

			ClassSelectPanel csp = select.AddComponent<ClassSelectPanel>();
			csp.tm = tm;
			csp.classSelectors = new ClassSelector[4];
			for (int i = 0; i < 4; i++)
				csp.classSelectors[i] = ClassColumn(select, i);
			ClassSelectParts(csp);
			tm.csp = csp;
			AddLobby(canvas, tm);

			input.SetActive(true);
			ui.SetActive(true);
			cam.SetActive(true);
			canvas.SetActive(true);
		}

		// A load panel's five save slots.
		static void SaveSlots(LoadGamePanel panel)
		{
			var slots = new SaveSlot[SaveManager.MAX_SAVES];
			for (int i = 0; i < slots.Length; i++)
			{
				GameObject g = Child(panel.gameObject, "SaveSlot" + (i + 1), true);
				g.AddComponent<Animator>();
				SaveSlot slot = slots[i] = g.AddComponent<SaveSlot>();
				slot.emptyLabel = Child(g, "NewGame", true);
				slot.locationText = Child(g, "Location", true).AddComponent<Text>();
				slot.dateText = Child(g, "Date", true).AddComponent<Text>();
				for (int n = 0; n < 4; n++)
				{
					slot.playerNameTexts.Add(Child(g, "Player" + (n + 1), true).AddComponent<Text>());
					slot.joinPrompts.Add(Child(g, "JoinPrompt" + (n + 1), true));
				}
			}
			Set(panel, "slots", slots);
		}

		// A player's column: join message, portrait, class name/type/description with arrows, the name field (section 2), five palette
		// buttons (section 3) and the confirm button with its ready text (section 4).
		static ClassSelector ClassColumn(GameObject panel, int slot)
		{
			GameObject g = Child(panel, "ClassSelector" + (slot + 1), true);
			g.AddComponent<Animator>();
			ClassSelector cs = g.AddComponent<ClassSelector>();
			cs.joinGameMsg = Child(g, "JoinGame", true);
			cs.portrait = Child(g, "Portrait", true).AddComponent<Image>();
			cs.characterSprite = Child(g, "Character", true).AddComponent<Image>();
			cs.PlayerNumberImage = Child(g, "PlayerNumber", true).AddComponent<Image>();
			cs.sections = new GameObject[5];
			for (int i = 0; i < 5; i++)
				cs.sections[i] = Child(g, "Section" + i, true);
			cs.inputTypeText = Child(cs.sections[0], "InputType", true).AddComponent<Text>();
			cs.className = Child(cs.sections[1], "ClassName", true).AddComponent<Text>();
			cs.classType = Child(cs.sections[1], "ClassType", true).AddComponent<Text>();
			cs.classDesc = Child(cs.sections[1], "ClassDesc", true).AddComponent<Text>();
			cs.arrows = new[] { Child(cs.sections[1], "LeftArrow", true).AddComponent<Image>(), Child(cs.sections[1], "RightArrow", true).AddComponent<Image>() };
			cs.playerName = Child(cs.sections[2], "InputField", true).AddComponent<InputField>();
			cs.playerName.onEndEdit.AddListener(cs.OnNameEntered);
			for (int i = 0; i < 5; i++)
			{
				GameObject b = Child(cs.sections[3], "Palette" + (i + 1), true);
				UI_PaletteColor pc = b.AddComponent<UI_PaletteColor>();
				pc.index = i;
				pc.image = b.AddComponent<Image>();
				b.AddComponent<Shadow>();
				b.AddComponent<CustomButtonHandler>();
				pc.cursor = Child(b, "Cursor", true).AddComponent<Image>();
				cs.paletteColors.Add(pc);
			}
			cs.confirmButton = Child(cs.sections[4], "ConfirmButton", true);
			cs.confirmButton.AddComponent<Image>();
			cs.confirmButton.AddComponent<Button>();
			cs.confirmButton.AddComponent<CanvasGroup>();
			cs.readyText = Child(cs.sections[4], "ReadyText", true);
			return cs;
		}

		// The home-town vote: a button per home town, four player cursors.
		static GameObject HomeSelectPanelPrefab()
		{
			GameObject p = UiPrefab("HomeSelectionPanel");
			HomeSelectionPanel hsp = p.AddComponent<HomeSelectionPanel>();
			var buttons = new List<AnimatedButton>();
			foreach (HomeTown town in System.Enum.GetValues(typeof(HomeTown)))
			{
				if (town == HomeTown.None) continue;
				AnimatedButton b = MenuButton<AnimatedButton>(p, town.ToString());
				b.allowMultipleSelection = true;
				HomeTownButton htb = b.gameObject.AddComponent<HomeTownButton>();
				htb.homeTown = town;
				htb.BG_banner = Child(b.gameObject, "Banner", true).AddComponent<Image>();
				htb.descriptionText = Child(b.gameObject, "Description", true).AddComponent<Text>();
				htb.villageImage = Child(b.gameObject, "Village", true).AddComponent<Image>();
				htb.villageImageBG = Child(b.gameObject, "VillageBG", true).AddComponent<Image>();
				htb.villageName = Child(b.gameObject, "Name", true).AddComponent<Text>();
				htb.villageName.text = town.ToString().Substring(4);
				htb.lockedTextColor = Color.gray;
				hsp.hometownButtons.Add(htb);
				buttons.Add(b);
			}
			Column(hsp.animatedButtons, buttons.ToArray());
			for (int i = 0; i < 4; i++)
				hsp.playerCursors.Add(Child(p, "Cursor" + (i + 1), true).AddComponent<Image>());
			return p;
		}

		// ---- the UI canvas's menus ----
		// The pause menu with the level's and the hub's options, which share one key-binding menu, and the message pop-up prefab.
		static partial void AddHubCanvasParts(GameObject canvas, UIManager ui)
		{
			KeyBindingPanel kb = KeyBindingMenu(canvas);
			OptionsPanel options = OptionsMenu(canvas, "OptionsPanel", kb);
			OptionsPanel hubOptions = OptionsMenu(canvas, "GraveyardOptionsPanel", kb);
			Set(kb, "optionsPanel", options);
			Set(kb, "graveyardOptionsPanel", hubOptions);
			GameObject pause = Child(canvas, "PausePanel", true);
			pause.SetActive(false);
			ui.pausePanel = pause.AddComponent<PausePanel>();
			ui.pausePanel.optionsPanel = options;
			ui.pausePanel.graveyardOptionsPanel = hubOptions;
			Column(ui.pausePanel.animatedButtons, MenuButton<AnimatedButton>(pause, "Resume"), MenuButton<AnimatedButton>(pause, "Options"),
				MenuButton<AnimatedButton>(pause, "DropOut"));
			ui.messagePanelPrefab = MessagePanelPrefab();
		}

		static T MenuButton<T>(GameObject parent, string name) where T : AnimatedButton
		{
			GameObject b = Child(parent, name, true);
			b.AddComponent<Image>();
			b.AddComponent<Animator>();
			return b.AddComponent<T>();
		}

		// Adds the buttons to a panel's list, each one's up and down leading to its neighbours.
		static void Column(List<AnimatedButton> list, params AnimatedButton[] buttons)
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].upTarget = i > 0 ? buttons[i - 1] : null;
				buttons[i].downTarget = i + 1 < buttons.Length ? buttons[i + 1] : null;
			}
			list.AddRange(buttons);
		}

		static OptionsPanel OptionsMenu(GameObject canvas, string name, KeyBindingPanel kb)
		{
			GameObject p = Child(canvas, name, true);
			p.SetActive(false);
			OptionsPanel o = p.AddComponent<OptionsPanel>();
			o.keybindingPanel = kb;
			OptionsScrollingSelector Row(string n)
			{
				OptionsScrollingSelector s = MenuButton<OptionsScrollingSelector>(p, n);
				s.optionText = Child(s.gameObject, "Value", true).AddComponent<Text>();
				return s;
			}
			o.masterVolume = Row("MasterVolume");
			o.musicVolume = Row("MusicVolume");
			o.sfxVolume = Row("SFXVolume");
			o.resolution = Row("Resolution");
			o.verticalSync = Row("VerticalSync");
			o.fullScreen = Row("FullScreen");
			o.difficulty = Row("Difficulty");
			o.language = Row("Language");
			o.keybindingButton = MenuButton<AnimatedButton>(p, "KeyBindings");
			o.backButton = MenuButton<AnimatedButton>(p, "Back");
			Column(o.animatedButtons, o.masterVolume, o.musicVolume, o.sfxVolume, o.resolution, o.verticalSync, o.fullScreen, o.difficulty, o.language,
				o.keybindingButton, o.backButton);
			return o;
		}

		// One column per player: its input type, then a row per bindable action (nine, and the keyboard's four move directions).
		static KeyBindingPanel KeyBindingMenu(GameObject canvas)
		{
			GameObject root = Child(canvas, "KeyBindingPanel", true);
			root.SetActive(false);
			KeyBindingPanel kb = root.AddComponent<KeyBindingPanel>();
			kb.bindingBlocker = Child(root, "BindingBlocker", true);
			var players = new KeybindingPlayerPanel[4];
			for (int n = 0; n < 4; n++)
			{
				GameObject pg = Child(root, "Player" + (n + 1), true);
				KeybindingPlayerPanel p = players[n] = pg.AddComponent<KeybindingPlayerPanel>();
				Set(p, "playerNumber", n + 1);
				Set(p, "kbp", kb);
				Set(p, "playerLabel", Child(pg, "Label", true).AddComponent<Text>());
				Set(p, "noControllersObject", Child(pg, "NoControllers", true));
				RectTransform Rt(string name) => Child(pg, name, true).GetComponent<RectTransform>();
				p.playerSelectHighlight = Rt("Highlight");
				p.highlightLeftArrow = Rt("LeftArrow");
				p.highlightRightArrow = Rt("RightArrow");
				p.selectorTransform = Rt("Selector");
				p.selectorBackgroundTransform = Rt("SelectorBackground");
				p.blocker = Rt("Blocker");
				p.scrollParent = Rt("Scroll");
				var rows = new List<AnimatedButton> { MenuButton<OptionsScrollingSelector>(pg, "InputType") };
				for (int i = 0; i < 13; i++)
				{
					OptionsKeybindingSelector sel = MenuButton<OptionsKeybindingSelector>(p.scrollParent.gameObject, "Row" + i);
					sel.labelText = Child(sel.gameObject, "Name", true).AddComponent<Text>();
					sel.keyText = Child(sel.gameObject, "Key", true).AddComponent<Text>();
					p.keybindingSelectors.Add(sel);
					rows.Add(sel);
				}
				Column(p.animatedButtons, rows.ToArray());
			}
			Set(kb, "keybindingPlayerPanels", players);
			return kb;
		}

		// The pop-up: title, text, an OK button and two choice buttons (0..2), four player cursors.
		static GameObject MessagePanelPrefab()
		{
			GameObject p = UiPrefab("MessagePanel");
			MessagePanel m = p.AddComponent<MessagePanel>();
			m.panelObject = Child(p, "Panel", true);
			m.title = Child(m.panelObject, "Title", true).AddComponent<Text>();
			m.description = Child(m.panelObject, "Description", true).AddComponent<Text>();
			m.choiceBg = Child(m.panelObject, "ChoiceBackground", true).AddComponent<Image>();
			var buttons = new List<AnimatedButton>();
			foreach (string n in new[] { "OK", "Yes", "No" })
			{
				AnimatedButton b = MenuButton<AnimatedButton>(m.panelObject, n);
				b.allowMultipleSelection = n != "OK";  // every player answers a team choice
				Child(b.gameObject, "Text", true).AddComponent<Text>().text = n;
				buttons.Add(b);
			}
			Column(m.animatedButtons, buttons[0]);
			Column(m.animatedButtons, buttons[1], buttons[2]);
			for (int i = 0; i < 4; i++)
				m.playerCursors.Add(Child(m.panelObject, "Cursor" + (i + 1), true).AddComponent<Image>());
			m.panelObject.SetActive(false);
			return p;
		}
	}
}
