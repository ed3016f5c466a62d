// The start: the night at camp (scenes "CampDesert" and the others the MapInfo files name), the canvas parts of the results,
// camp, cooking, revive and end-of-run screens, and the managers' dialogues and familiars, as the editor's scenes and prefabs
// would hold them. No game logic lives here.
using System.Collections.Generic;
using System.Linq;
using NodeCanvas;
using Pathfinding;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PlayerHost
{
	public static partial class Boot
	{
		// The camp stations and their actions: the cooking fire (action "Cook", which opens the cooking panel; one cook a night)
		// and two that any number may share.
		static readonly MetaFlag[] runConstellations = { MetaFlag.CONSTELLATION_ROSE, MetaFlag.CONSTELLATION_STAG, MetaFlag.CONSTELLATION_FIST, MetaFlag.CONSTELLATION_EYE };
		static readonly (string name, string action, int maxPlayers, Stat stat)[] campStations = { ("Cooking", "Cook", 1, Stat.Charm), ("Hunting", "Hunt", 4, Stat.Strength), ("Praying", "Pray", 4, Stat.Faith) };

		static partial void InstallCamp()
		{
			foreach (string theme in new[] { "Desert", "Mountain", "River", "Snow", "Jungle" })
				SceneManager.sceneBuilders["Camp" + theme] = () => BuildCamp("Camp" + theme, theme.ToLowerInvariant());
			Resources.Register("ProcGen/desert/Arena", ArenaChunk("desert", "arena", ArenaActionType.SpawnEnemies, ArenaWaveEndCondition.AllEnemiesDead));
			// The final encounter's boss arena (FinalEncounterMapInfo) and its boss; the boss's defeat brings the party's last
			// words, and their end begins the run's end (the basic ending's win).
			GameObject bossArena = ArenaChunk("desert", "boss", ArenaActionType.SpawnBossEnemy, ArenaWaveEndCondition.BossDead);
			var bossDead = new ArenaWave { waveEndCondition = ArenaWaveEndCondition.EndOfDialogue };
			bossDead.arenaActions.Add(new ArenaAction { actionType = ArenaActionType.Dialogue, dialogue = Resources.Load<NewDialogueGraphInfo>("Dialogues/BossDefeated") });
			bossArena.GetComponent<ArenaChunkInfo>().bossDeadWaves.Add(bossDead);
			Resources.Register("ProcGen/desert/BossArena", bossArena);
			GameObject boss = EnemyPrefab("boss");
			boss.GetComponent<BaseStatsManager>().stats.maxHealth = 300;
			Resources.Register("ProcGen/desert/Boss", boss);
			Resources.Register("Cooking/ResultDishes/ChilledFish", Dish("ChilledFish", CookingResult.Quality.GOOD, "Ice", "Fish", Stat.Strength, 1));
			Resources.Register("Cooking/ResultDishes/FishStew", Dish("FishStew", CookingResult.Quality.GREAT, "Fish", "Root", Stat.Endurance, 2));
		}

		// An arena's four walls and the sound they make.
		static GameObject ArenaWalls(GameObject g)
		{
			GameObject walls = Child(g, "Walls");
			GameObject sound = Child(walls, "WallSound");
			sound.AddComponent<AudioSource>();
			sound.AddComponent<ArenaWallSoundPlayer>();
			for (int i = 0; i < 4; i++)
			{
				GameObject w = Child(walls, "Wall" + i);
				w.transform.localPosition = i < 2 ? new Vector3(i == 0 ? -9f : 9f, 0f) : new Vector3(0f, i == 2 ? -5.5f : 5.5f);
				w.layer = LayerMask.NameToLayer("Obstacle");
				w.AddComponent<SpriteRenderer>();
				w.AddComponent<BoxCollider2D>().size = i < 2 ? new Vector2(1f, 11f) : new Vector2(18f, 1f);
			}
			return walls;
		}

		// An arena chunk (the desert map's main route holds one, the final encounter's a boss arena): walking into its trigger
		// raises its four walls (and their sound player), its wave comes (the theme's enemies, or the boss with its bar), and when
		// the wave is dead the walls fall and its reward shows.
		static GameObject ArenaChunk(string theme, string tag, ArenaActionType spawn, ArenaWaveEndCondition end)
		{
			GameObject g = Chunk(theme + " " + tag, 9f, theme, tag);
			BoxCollider2D zone = g.AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.size = new Vector2(6f, 6f);
			GameObject walls = ArenaWalls(g);
			GameObject reward = Child(g, "Reward");
			reward.AddComponent<SpriteRenderer>();
			ArenaChunkInfo a = g.AddComponent<ArenaChunkInfo>();
			a.wallSpawnParent = walls;
			a.playerStartLoc = Child(g, "PlayerStart").transform;
			a.rewardObject = reward;
			a.spawnFXPrefab = ReviveFXPrefab();
			var wave = new ArenaWave { waveEndCondition = end };
			wave.arenaActions.Add(new ArenaAction { actionType = spawn, tags = spawn == ArenaActionType.SpawnBossEnemy ? tag : theme, spawnLocation = new Vector2(0f, 3f), spawnRadius = 2f, minSpawns = 2, maxSpawns = 2 });
			a.arenaWaves.Add(wave);
			return g;
		}

		// A dish of one recipe of two ingredients (none: the bad dish that an unknown pair makes) that changes one stat.
		static CookingResult Dish(string name, CookingResult.Quality quality, string a, string b, Stat stat, int value)
		{
			CookingResult d = ScriptableObject.CreateInstance<CookingResult>();
			d.name = d.displayName = name;
			d.quality = quality;
			d.recipes = new[] { new CookingRecipe { Ingredient1 = a == null ? null : Resources.Load<CookingIngredient>("Cooking/Ingredients/" + a),
				Ingredient2 = b == null ? null : Resources.Load<CookingIngredient>("Cooking/Ingredients/" + b), effects = new[] { new StatValuePair { stat = stat, value = value } } } };
			return d;
		}

		// A figure at camp that a hero talks to with E: its trigger zone and its one dialogue.
		static void Talker(GameObject parent, string name, Vector3 position, string verb, NewDialogueGraphInfo dialogue)
		{
			GameObject g = Child(parent, name);
			g.transform.localPosition = position;
			g.AddComponent<SpriteRenderer>();
			BoxCollider2D zone = g.AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.size = new Vector2(2f, 2f);
			NewDialogueSelector s = g.AddComponent<NewDialogueSelector>();
			s.interactVerb = verb;
			s.dialogueOptions.Add(new NewDialogueOption { dialogueGraphs = new List<NewDialogueGraphInfo> { dialogue } });
		}

		// ---- scenes "Camp<Theme>" ----
		public static void BuildCamp(string scene, string theme)
		{
			GameObject sceneParent = SceneRoot(out GameObject mapGen);
			MapGenerator mg = mapGen.AddComponent<MapGenerator>();
			mg.isAStaticScene = true;
			mg.mapInfo = ScriptableObject.CreateInstance<MapInfo>();
			mg.mapInfo.chunkThemeTag = theme;
			mg.mapInfo.campScene = scene;
			sceneParent.AddComponent<SceneParent>();
			GameObject spawn = Child(sceneParent, "SpawnPoint");
			spawn.tag = "SpawnPoint";
			spawn.transform.localPosition = new Vector3(0f, -3f);
			GameObject fire = Child(sceneParent, "Bonfire");
			fire.tag = "CampBonfire";
			fire.AddComponent<Animator>();

			GameObject manager = Child(sceneParent, "CampManager");
			CampManager cm = manager.AddComponent<CampManager>();
			// Online, the cooked dish's dialogues name the camp's manager as their source: every game finds it by the network asset id
			// that the editor's prefab instance carries (the engine stand-in gives one by the name when registered).
			manager.AddComponent<UnityEngine.Networking.NetworkIdentity>();
			UnityEngine.Networking.ClientScene.RegisterPrefab(manager);
			cm.generalEventSelector = Child(manager, "GeneralEvent").AddComponent<NewDialogueSelector>();
			cm.enterCampMessage = Child(manager, "EnterCamp").AddComponent<NewDialogueSelector>();
			cm.exitCampMessage = Child(manager, "ExitCamp").AddComponent<NewDialogueSelector>();
			cm.spawnPointOverrides = new GameObject[4];
			for (int i = 0; i < 4; i++)
			{
				cm.spawnPointOverrides[i] = Child(manager, "PlayerSpot" + (i + 1));
				cm.spawnPointOverrides[i].transform.localPosition = new Vector3(-1.5f + i, -3f);
			}
			cm.campActivities = new List<CampActivity>();
			for (int i = 0; i < campStations.Length; i++)
			{
				var st = campStations[i];
				GameObject station = Child(sceneParent, st.name);
				station.transform.localPosition = new Vector3(-4f + 4f * i, 0f);
				BoxCollider2D zone = station.AddComponent<BoxCollider2D>();
				zone.isTrigger = true;
				zone.size = new Vector2(2f, 2f);
				CampActivity ca = station.AddComponent<CampActivity>();
				ca.interactVerb = st.action;
				ca.maxPlayers = st.maxPlayers;
				ca.eventSelector = Child(station, "Events").AddComponent<NewDialogueSelector>();
				ca.cameraPosMarkers = new[] { Child(station, "CameraPos") };
				ca.ts = ScriptableObject.CreateInstance<TribeStructure>();
				ca.ts.structureName = st.name;
				ca.ts.action = new TribeAction { actionName = st.action, badResult = Result(st.stat, 0, 0), avrgResult = Result(st.stat, 8, 1), greatResult = Result(st.stat, 14, 2) };
				cm.campActivities.Add(ca);
			}

			// The shopkeeper, right of the heroes' spots: E asks whether to browse, and "Browse" opens the upgrade shop.
			// The shop's wares are an asset that the shopkeeper's dialogue names by its path.
			Resources.Register("Shopkeepers/Default", UIManager.Instance.defaultShopkeeperData);
			Talker(sceneParent, "Shopkeeper", new Vector3(4f, -3f), "Talk", Resources.Load<NewDialogueGraphInfo>("Dialogues/Shopkeeper"));
			// A stray at the fire, left of the heroes' spots: "Take it along" makes it the party's familiar from the next level on.
			Talker(sceneParent, "Stray", new Vector3(-4f, -3f), "Pet", Resources.Load<NewDialogueGraphInfo>("Dialogues/Stray"));

			GameObject cam = BuildCamera();
			sceneParent.SetActive(true);
			cam.SetActive(true);
		}

		// A result reached with the stat at `need` (about) that raises it by `gain`.
		static TribeActionResult Result(Stat stat, int need, int gain)
		{
			var r = new TribeActionResult();
			r.playerStatReqs.Add(new StatValuePair { stat = stat, value = need });
			if (gain > 0) r.playerStatChanges.Add(new StatValuePair { stat = stat, value = gain });
			return r;
		}

		// ---- canvas parts ----
		static partial void AddCampCanvasParts(GameObject canvas, UIManager ui)
		{
			// The results card of each stat panel and the camp stat panels' name, number and six stats.
			foreach (StatPanel sp in ui.statPanels)
			{
				AdventureResultsUI r = sp.resultsUI;
				r.playerNameText = Child(r.gameObject, "Name", true).AddComponent<Text>();
				r.awardText = Child(r.gameObject, "Award", true).AddComponent<Text>();
				r.killsText = Child(r.gameObject, "Kills", true).AddComponent<Text>();
				r.deathsText = Child(r.gameObject, "Deaths", true).AddComponent<Text>();
				r.opalsText = Child(r.gameObject, "Opals", true).AddComponent<Text>();
				r.revivesText = Child(r.gameObject, "Revives", true).AddComponent<Text>();
				r.readyMarker = Child(r.gameObject, "Ready", true);
				r.gameObject.SetActive(false);
			}
			foreach (CampStatPanel cs in ui.campStatPanels)
			{
				cs.playerNumber = Child(cs.gameObject, "PlayerNumber", true).AddComponent<Image>();
				cs.playerName = Child(cs.gameObject, "PlayerName", true).AddComponent<Text>();
				cs.stats = new List<CampStat>();
				cs.statChangeAnims = new List<GameObject>();
				foreach (Stat s in new[] { Stat.Endurance, Stat.Spirit, Stat.Strength, Stat.Intellect, Stat.Faith, Stat.Charm })
				{
					GameObject row = Child(cs.gameObject, s.ToString(), true);
					cs.stats.Add(new CampStat { stat = s, text = row.AddComponent<Text>() });
					cs.statChangeAnims.Add(Child(row, "Change", true));
				}
				// The detailed stats beside it (six stats and the opals) and its buff rows (icon, duration, amount, stat).
				GameObject d = Child(cs.gameObject, "DetailedStats", true);
				cs.dsp = d.AddComponent<DetailedStatsPanel>();
				cs.dsp.dscs = new DetailedStatController[7];
				for (int i = 0; i < 7; i++)
				{
					GameObject row = Child(d, "Stat" + i, true);
					cs.dsp.dscs[i] = row.AddComponent<DetailedStatController>();
					cs.dsp.dscs[i].amountText = Child(row, "Amount", true).AddComponent<Text>();
					cs.dsp.dscs[i].derivedAmountText = Child(row, "Derived", true).AddComponent<Text>();
				}
				GameObject buffs = Child(d, "Buffs", true);
				buffs.AddComponent<GridLayoutGroup>();
				cs.dsp.buffDisplay = buffs.AddComponent<BuffInfoDisplay>();
				cs.dsp.buffDisplay.buffInfos = new BuffInfoRow[4];
				for (int i = 0; i < 4; i++)
				{
					GameObject row = Child(buffs, "BuffInfo" + i, true);
					BuffInfoRow b = cs.dsp.buffDisplay.buffInfos[i] = row.AddComponent<BuffInfoRow>();
					b.buffIcon = Child(row, "Icon", true).AddComponent<Image>();
					b.durationText = Child(row, "Duration", true).AddComponent<Text>();
					b.statAmount = Child(row, "Amount", true).AddComponent<Text>();
					b.statName = Child(row, "Name", true).AddComponent<Text>();
				}
			}
			if (ui.adventureBanner == null)
			{
				GameObject banner = Child(canvas, "AdventureBanner", true);
				ui.adventureBanner = banner.AddComponent<AdventureResultsBannerUI>();
				ui.adventureBanner.locationText = Child(banner, "Location", true).AddComponent<Text>();
				ui.adventureBanner.dayText = Child(banner, "Day", true).AddComponent<Text>();
				ui.adventureBanner.animator = banner.AddComponent<Animator>();
			}
			ui.adventureAwards = new List<AdventureAward> { new AdventureAward { title = "Hunter", priority = 2, trackedStat = "kills" },
				new AdventureAward { title = "Collector", priority = 1, trackedStat = "opalsCollected" } };
			ui.worldMapPanelPrefab.GetComponent<WorldMapManager>().finalEncounterLocation = Resources.Load<LocationInfo>("WorldMap/FinalEncounter");
			ui.campPanelPrefab = CampPanelPrefab();
			ui.cookingPanelPrefab = CookingPanelPrefab();

			// The boss bar: its fill, the trailing damage bar, the end point with its spark, and the flame.
			BossHealthBar boss = ui.bossHealthBar;
			boss.image = Child(boss.gameObject, "Fill", true).AddComponent<Image>();
			boss.damageBar = Child(boss.gameObject, "DamageBar", true).AddComponent<Image>();
			boss.damageBar.rectTransform.sizeDelta = new Vector2(1052f, 40f);
			boss.endPoint = Child(boss.gameObject, "EndPoint", true).GetComponent<RectTransform>();
			boss.sparkImage = Child(boss.endPoint.gameObject, "Spark", true).AddComponent<Image>();
			boss.flameImage = Child(boss.gameObject, "Flame", true).AddComponent<Image>();
			boss.gameObject.SetActive(false);

			// The end of a run: each hero's final myth (with the swap panel for a constellation that already holds one), new
			// constellations, the epilogue, the credits; the demo's myth splash.
			GameObject myths = UiPrefab("FinalMythsPanel");
			FinalMythsPanel fmp = myths.AddComponent<FinalMythsPanel>();
			GameObject mythPanel = Child(myths, "MythPanel", true);
			GameObject swap = Child(myths, "SwapPanel", true);
			ConstellationSwapPanel csp = swap.AddComponent<ConstellationSwapPanel>();
			csp.mythsPanel = fmp;
			foreach (string f in new[] { "titleText", "oldMythText", "newMythText", "oldHeroText", "newHeroText" })
				Set(csp, f, Child(swap, f, true).AddComponent<Text>());
			csp.oldMythAnimator = Child(swap, "OldMyth", true).AddComponent<Animator>();
			csp.newMythAnimator = Child(swap, "NewMyth", true).AddComponent<Animator>();
			swap.SetActive(false);
			mythPanel.SetActive(false);
			Set(fmp, "mythPanel", mythPanel);
			Set(fmp, "text", Child(mythPanel, "Text", true).AddComponent<Text>());
			Set(fmp, "playerNameText", Child(mythPanel, "PlayerName", true).AddComponent<Text>());
			Set(fmp, "portrait", Child(mythPanel, "Portrait", true).AddComponent<Image>());
			Set(fmp, "constellation", Child(mythPanel, "Constellation", true).AddComponent<Image>());
			Set(fmp, "csp", csp);
			ui.finalMythsPanelPrefab = myths;
			ui.unlocksPanelPrefab = UiPrefab("UnlocksPanel");
			ConstellationUnlockPanel cup = ui.unlocksPanelPrefab.AddComponent<ConstellationUnlockPanel>();
			cup.titleText = Child(cup.gameObject, "Title", true).AddComponent<Text>();
			cup.constellationImage = Child(cup.gameObject, "Constellation", true).AddComponent<Image>();
			for (int i = 0; i < 3; i++) cup.traitTexts.Add(Child(cup.gameObject, "Trait" + i, true).AddComponent<Text>());
			ui.epiloguePanelPrefab = UiPrefab<EpiloguePanel>("EpiloguePanel");
			ui.creditsPanelPrefab = UiPrefab("CreditsPanel");
			Text credits = Child(ui.creditsPanelPrefab, "Credits", true).AddComponent<Text>();
			credits.text = "Creative Director\nArt Director\nProgrammer\nDesigner";
			Set(ui.creditsPanelPrefab.AddComponent<CreditsPanel>(), "textToLocalize", new[] { credits });
			if (ui.mythSplashPanelPrefab == null)
			{
				ui.mythSplashPanelPrefab = UiPrefab("MythSplashPanel");
				MythSplashPanel msp = ui.mythSplashPanelPrefab.AddComponent<MythSplashPanel>();
				msp.resultImage = Child(msp.gameObject, "Result", true).AddComponent<Image>();
				msp.playerPortraitImage = Child(msp.gameObject, "Portrait", true).AddComponent<Image>();
				msp.resultSprites = new List<Sprite>();
				for (int i = 0; i < 9; i++) msp.resultSprites.Add(new Sprite { name = "MythResult" + i });
				msp.button = Child(msp.gameObject, "Button", true);
			}

			// The upgrade shop: a panel of four offer slots (left to right) for each player, and the shop's default shopkeeper.
			SkillUpgradePanel shop = ui.skillUpgradePanelPrefab.GetComponent<SkillUpgradePanel>();
			for (int i = 1; i <= 4; i++)
			{
				GameObject pp = Child(shop.gameObject, "PlayerPanel" + i, true);
				pp.AddComponent<Animator>();
				SkillUpgradePlayerPanel sup = pp.AddComponent<SkillUpgradePlayerPanel>();
				sup.slotsParent = Child(pp, "Slots", true);
				sup.arrowsParent = Child(pp, "Arrows", true);
				sup.closeText = Child(pp, "Close", true).AddComponent<Text>();
				sup.readyText = Child(pp, "Ready", true).AddComponent<Text>();
				sup.moneyText = Child(Child(pp, "Money", true), "Amount", true).AddComponent<Text>();
				for (int j = 0; j < 4; j++)
				{
					GameObject sg = Child(sup.slotsParent, "Slot" + j, true);
					sg.AddComponent<Animator>();
					SkillUpgradeSlot slot = sg.AddComponent<SkillUpgradeSlot>();
					slot.icon = Child(sg, "Icon", true).AddComponent<Image>();
					slot.iconBackground = Child(sg, "IconBackground", true).AddComponent<Image>();
					slot.background = sg.AddComponent<Image>();
					slot.titleText = Child(sg, "Title", true).AddComponent<Text>();
					slot.descriptionText = Child(sg, "Description", true).AddComponent<Text>();
					slot.costText = Child(sg, "Cost", true).AddComponent<Text>();
					slot.highlight = Child(sg, "Highlight", true).AddComponent<Image>();
					slot.buttonImage = Child(sg, "Button", true).AddComponent<Image>();
					if (j > 0) { slot.leftTarget = sup.slots[j - 1].gameObject; sup.slots[j - 1].rightTarget = sg; }
					sup.slots.Add(slot);
				}
				shop.upgradeTreePanels.Add(sup);
			}
			ui.defaultShopkeeperData = shop.defaultShopkeeperData = ScriptableObject.CreateInstance<UpgradeShopkeeperData>();

			// A fallen hero's revive bar and the pointers to totems off screen.
			ui.revivePanelPrefab = UiPrefab("RevivePanel");
			ui.revivePanelPrefab.AddComponent<RevivePanel>().fillImage = Child(ui.revivePanelPrefab, "Fill", true).AddComponent<Image>();
			GameObject pointers = Child(canvas, "DeathTotemPointers", true);
			DeathTotemPointerManager dtp = pointers.AddComponent<DeathTotemPointerManager>();
			for (int i = 0; i < 4; i++)
			{
				GameObject p = Child(pointers, "Pointer" + (i + 1), true);
				p.AddComponent<Image>();
				p.AddComponent<DeathTotemPointerLogic>().playerNumber = i;
				dtp.pointers.Add(p);
			}
		}

		// The camp panel: the activity panel that shows each station's result with its poor/average/great pictures.
		static GameObject CampPanelPrefab()
		{
			GameObject p = UiPrefab("CampPanel");
			CampPanel cp = p.AddComponent<CampPanel>();
			GameObject act = Child(p, "CampActivityPanel", true);
			cp.caPanel = act.AddComponent<CampActivityPanel>();
			cp.caPanel.Backgrounds = new NamedBackground[0];
			cp.caPanel.campActivities = new List<CampActivityPair>();
			foreach (var st in campStations)
			{
				GameObject v = Child(act, st.action, true);
				CampActivityVisualsController cavc = v.AddComponent<CampActivityVisualsController>();
				cavc.poorParent = Child(v, "Poor", true);
				cavc.averageParent = Child(v, "Average", true);
				cavc.greatParent = Child(v, "Great", true);
				cavc.spellbladeParents = cavc.witchParents = cavc.druidParents = cavc.ritualistParents = new GameObject[0];
				cavc.suncultistParents = cavc.songweaverParents = cavc.snowdancerParents = new GameObject[0];
				cp.caPanel.campActivities.Add(new CampActivityPair { activityName = st.action, cavc = cavc });
			}
			act.SetActive(false);
			return p;
		}

		// The cooking panel: a button per ingredient (left to right), the recipe stats, the two chosen ingredients and the
		// cooking animation, whose "Mixing" clip calls back when the dish is done.
		static GameObject CookingPanelPrefab()
		{
			GameObject p = UiPrefab("CookingPanel");
			p.AddComponent<Canvas>();
			CookingPanel cp = p.AddComponent<CookingPanel>();
			cp.recipeStatsPanel = Child(p, "RecipeStats", true);
			UI_CookingRecipeStats stats = cp.recipeStatsPanel.AddComponent<UI_CookingRecipeStats>();
			stats.dishNameText = Child(cp.recipeStatsPanel, "Dish", true).AddComponent<Text>();
			stats.effectText = Child(cp.recipeStatsPanel, "Effect", true).AddComponent<Text>();
			stats.dishImage = Child(cp.recipeStatsPanel, "Image", true).AddComponent<Image>();
			stats.animator = cp.recipeStatsPanel.AddComponent<Animator>();
			cp.ingredientSelectionPanel = Child(p, "Ingredients", true);
			CookingIngredientButton last = null;
			foreach (CookingIngredient ing in Resources.LoadAll<CookingIngredient>("Cooking/Ingredients"))
			{
				GameObject b = Child(cp.ingredientSelectionPanel, ing.name, true);
				b.AddComponent<Image>();
				b.AddComponent<Animator>();
				CookingIngredientButton cib = b.AddComponent<CookingIngredientButton>();
				cib.ingredient = ing;
				cib.panel = cp;
				if (last == null) cp.firstIngredientButton = cib;
				else { cib.leftTarget = last; last.rightTarget = cib; }
				last = cib;
			}
			cp.selectionDisplayPanel = Child(p, "Selection", true);
			for (int slot = 1; slot <= 2; slot++)
			{
				GameObject d = Child(cp.selectionDisplayPanel, "Ingredient" + slot, true);
				UI_CookingIngredientDisplay disp = d.AddComponent<UI_CookingIngredientDisplay>();
				disp.slot = slot;
				disp.ingredientImage = d.AddComponent<Image>();
				disp.animator = d.AddComponent<Animator>();
			}
			cp.cookingAnimationPanel = Child(p, "CookingAnimation", true);
			Animator anim = cp.cookingAnimationPanel.AddComponent<Animator>();
			anim.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Mixing", length = 2f,
				events = new[] { new AnimationEvent { functionName = "playCookingResultSound", time = 1.5f }, new AnimationEvent { functionName = "showCookingResultDialog", time = 2f } } } } };
			CookingAnimationPanel cap = cp.cookingAnimationPanel.AddComponent<CookingAnimationPanel>();
			Set(cap, "abm", cp.cookingAnimationPanel.AddComponent<AudioBankManager>());
			cp.cookingAnimationPanel.SetActive(false);
			return p;
		}

		// ---- manager values ----
		static partial void SetUpCampManagers(GameObject gameManager)
		{
			PlayerManager pm = gameManager.transform.Find("PlayerManager").GetComponent<PlayerManager>();
			pm.soloDeathDialogueGraph = Resources.Load<NewDialogueGraphInfo>("Dialogues/SoloDeath");
			// A party's death online opens its dialogue on every game by its id: the dialogue asset of the list.
			pm.multiDeathDialogueGraph = Resources.Load<NewDialogueGraphInfo>("Dialogues/MultiDeath");
			// On the final day the party's fall ends the run (the basic or the advanced ending's fail).
			pm.basicEndingDeathDialogueGraph = Resources.Load<NewDialogueGraphInfo>("Dialogues/BasicEndingDeath");
			pm.advancedEndingDeathDialogueGraph = Resources.Load<NewDialogueGraphInfo>("Dialogues/AdvancedEndingDeath");
			pm.dropOutDialogueGraph = Resources.Load<NewDialogueGraphInfo>("Dialogues/DropOut");
			pm.newLeaderDialogues = new List<NewDialogueGraphInfo> { Resources.Load<NewDialogueGraphInfo>("Dialogues/NewLeader") };

			// The upgrade shop's wares for each class: a cheap upgrade of its first skill and a dear one of its second.
			foreach (PlayerClassData cd in pm.playerClassDataList)
				for (int i = 0; i < cd.skills.Count && i < 2; i++)
				{
					UpgradeShopData u = ScriptableObject.CreateInstance<UpgradeShopData>();
					u.name = cd.skills[i].id + "Upgrade";
					u.tier = i + 1;
					u.cost = i == 0 ? 20 : 200;
					u.basicSkillInfo = cd.skills[i];
					u.iconSprite = new Sprite { name = u.name };
					u.skillUpgradeInfo = ScriptableObject.CreateInstance<SkillUpgradeInfo>();
					u.skillUpgradeInfo.name = u.name;
					u.skillUpgradeInfo.baseSkillInfo = cd.skills[i];
					u.skillUpgradeInfo.damageMultiplierBonus = 0.25f;
					cd.upgrades.Add(u);
				}

			// The constellations a run's heroes can join at its end (one for each of four heroes); the hub holds a statue for each.
			MetaUnlockData mud = gameManager.GetComponent<EndGameManager>().metaUnlockData;
			foreach (MetaFlag f in runConstellations)
			{
				ConstellationData cd = ScriptableObject.CreateInstance<ConstellationData>();
				cd.name = f.ToString();
				cd.flag = f;
				cd.constellationSprite = new Sprite { name = f + "Constellation" };
				mud.constellations.Add(cd);
			}
			// The night sky's fixed constellations: the home towns and lands a run unlocks (those open from the start are
			// unlocked at start) and the classes; the end of a run shows those that it unlocked.
			MetaFlag[] atStart = { MetaFlag.HOME_DESERT_VILLAGE, MetaFlag.HOME_FOREST_VILLAGE, MetaFlag.HOME_MOUNTAIN_VILLAGE, MetaFlag.BIOME_DESERT, MetaFlag.BIOME_FOREST, MetaFlag.BIOME_MOUNTAIN };
			foreach (MetaFlag f in atStart.Concat(new[] { MetaFlag.HOME_RIVER_VILLAGE, MetaFlag.BIOME_RIVER, MetaFlag.HOME_SNOW_VILLAGE, MetaFlag.BIOME_SNOW,
				MetaFlag.CHAR_SUNCULTIST, MetaFlag.CHAR_SONGWEAVER, MetaFlag.CHAR_SNOWDANCER }))
			{
				ConstellationData cd = ScriptableObject.CreateInstance<ConstellationData>();
				cd.name = f.ToString();
				cd.flag = f;
				cd.unlockedAtStart = atStart.Contains(f);
				cd.constellationSprite = new Sprite { name = f + "Constellation" };
				mud.staticConstellations.Add(cd);
			}

			// Every kind of familiar: its data and the creature that follows the leader.
			FamiliarManager fm = gameManager.transform.Find("FamiliarManager").GetComponent<FamiliarManager>();
			foreach (FamiliarType t in System.Enum.GetValues(typeof(FamiliarType)))
			{
				if (t == FamiliarType.NONE) continue;
				FamiliarData fd = ScriptableObject.CreateInstance<FamiliarData>();
				fd.name = fd.displayName = t.ToString();
				fd.type = t;
				fd.portrait = new Sprite { name = t + "Portrait" };
				fd.familiarBuff = new BuffData[0];
				fd.prefab = Engine.NewPrefab(t.ToString());
				fd.prefab.tag = "Familiar";
				fd.prefab.AddComponent<SpriteRenderer>();
				fd.prefab.AddComponent<Animator>();
				fd.prefab.AddComponent<Rigidbody2D>();
				fd.prefab.AddComponent<CircleCollider2D>();
				fd.prefab.AddComponent<BaseStatsManager>().creatureType = CreatureType.FAMILIAR;
				fd.prefab.AddComponent<BasicEnemyAI>().inRange = true;  // awake from its spawn beside the leader, before its first distance check
				fd.prefab.AddComponent<Seeker>();
				fd.prefab.AddComponent<Blackboard>();
				var leader = new NodeCanvas.Variables.BBGameObject { name = "leader" };
				fd.prefab.AddComponent<NodeCanvas.BehaviourTrees.BehaviourTreeOwner>().tasks = new List<NodeCanvas.Task>
				{
					new NodeCanvas.Actions.FindClosestWithTag { searchTag = "Player", saveObjectAs = leader },
					new NodeCanvas.Actions.MoveToTarget2D { target = leader, stopDistance = 1.5f },
				};
				fd.prefab.AddComponent<Familiar>().familiarData = fd;
				fm.familiarDataList.Add(fd);
				Resources.Register("Familiars/" + t, fd);  // an asset that a dialogue (the stray's) names by its path
			}
			fm.replaceFamiliarDialogue = Resources.Load<NewDialogueGraphInfo>("Dialogues/ReplaceFamiliar");

			// The ending movies (blank placeholders: the cutscene player plays them as named).
			GameManager gm = gameManager.GetComponent<GameManager>();
			foreach (string lang in new[] { "", "FR" })
			{
				var movies = new FinalCutscenes { basicWin = "BasicWin" + lang, basicFail = "BasicFail" + lang, advancedWin = "AdvancedWin" + lang, advancedFail = "AdvancedFail" + lang,
					realFinal = "RealFinal" + lang, realFinalBad = "RealFinalBad" + lang, charmed = "Charmed" + lang };
				if (lang == "") gm.finalCutscenes = movies; else gm.finalCutscenesFR = movies;
			}

			gameManager.GetComponent<MythGenerationManager>().mythFormulas = new List<string> { "@Prologue @Deeds" };

			CookingManager cook = gameManager.transform.Find("CookingManager").GetComponent<CookingManager>();
			cook.defaultIngredients = Resources.LoadAll<CookingIngredient>("Cooking/Ingredients");
			cook.fallbackBadDish = Dish("BurntMush", CookingResult.Quality.BAD, null, null, Stat.Spirit, -1);
			cook.recipeConfirmationDialogue = Resources.Load<NewDialogueGraphInfo>("Dialogues/CookConfirm");
			cook.knownRecipeResultDialogue = Resources.Load<NewDialogueGraphInfo>("Dialogues/CookKnown");
			cook.unknownRecipeResultDialogue = Resources.Load<NewDialogueGraphInfo>("Dialogues/CookNew");
			cook.ingredientUnlockedDialogue = Resources.Load<NewDialogueGraphInfo>("Dialogues/CookIngredient");
		}
	}
}
