using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestSetup;

// The end of an adventure (results, camp, cooking), revives, a boss's first phase and the end of a run, through the start program.
public class CampEndTests : System.IDisposable
{
	// The final encounter's adventure outlives Engine.Reset; other tests' map generators must not pick it up. Nor must the
	// next test find the hub's greeting still showing.
	public void Dispose() { WorldMapManager.adventureMapInfo = null; WorldMapManager.adventureMapSeed = 0; NoDialogueShowing(); }

	// The booted game (start program) with one hero of the first class, who joined with the keyboard: in the hub, or in a
	// level of the start program (by default a village).
	static PlayerData Run(string level = "DesertVillage")
	{
		WorldCombatTests.BootGame();
		var pd = new PlayerData();
		PlayerManager.AddPlayerData(pd, 0);
		pd.AssignClassData(PlayerManager.Instance.playerClassDataList[0]);
		WorldCombatTests.Press(KeyCode.E);
		if (level == "Graveyard")
		{
			PlayerManager.Instance.SpawnCharacterForSlot(0, Vector2.zero);
			Engine.RunFrames(2);
			return pd;
		}
		if (WorldMapManager.adventureMapInfo != null) GameManager.LoadSceneFromWorldMap(level);  // a generated adventure
		else GameManager.LoadLevel(level, string.Empty);
		Until(() => SceneManager.GetActiveScene().name == level && pd.controls != null && !GameManager.LevelIsLoading, 600);
		Engine.RunFrames(60);
		// A first start's one-time message is still up: the hero dismisses it.
		if (UIManager.Instance.OverlayPanel == UIManager.Instance.startUpPanel) WorldCombatTests.Press(KeyCode.E);
		return pd;
	}

	[Fact]
	public void PortalShowsTheResultsAndAllReadyLeadsToCamp()
	{
		// A generated adventure: its end chunk holds the way out to camp; the hero stands left of it and walks in.
		WorldMapManager.adventureMapInfo = Resources.Load<MapInfo>("MapInfo/DesertMapInfo");
		WorldMapManager.adventureMapSeed = 1234;
		PlayerData pd = Run("MapGenPlayground");
		pd.trackingInfo.kills = 3;
		pd.stats.opals = 12;
		GameObject portal = System.Array.Find(Object.FindObjectsOfType<PortalObject>(), p => p.goToCamp).gameObject;
		pd.controls.TeleportTo(portal.transform.position + new Vector3(-3f, 0f));
		CameraManager.Instance.TeleportToTarget(pd.controls.transform);  // the camera's bounds would pull the hero back
		Engine.RunFrames(2);

		Hold(KeyCode.D, () => pd.controls.interactables.Contains(portal));
		WorldCombatTests.Press(KeyCode.E);
		AdventureResultsUI card = UIManager.Instance.statPanels[0].resultsUI;
		Until(() => card.showing, 400);
		Assert.Equal("Hunter", card.awardText.text);
		Assert.Equal("3", card.killsText.text);
		Assert.Equal("MapGenPlayground", SceneManager.GetActiveScene().name);

		WorldCombatTests.Press(KeyCode.E);
		Until(() => SceneManager.GetActiveScene().name == "CampDesert" && CampManager.Instance != null && UIManager.Instance.campPanel.gameObject.activeSelf, 600);
		Assert.False(card.showing);
		Assert.Equal(pd.playerName, UIManager.Instance.campStatPanels[0].playerName.text);
	}

	[Theory]
	[InlineData(StatMode.Normal, 1)]
	[InlineData(StatMode.Percentage, 50)]
	public void CampNightWithACookEndsInADishAndTheWorldMap(StatMode mode, int value)
	{
		PlayerData pd = Run("CampDesert");
		Until(() => UIManager.Instance.campPanel.gameObject.activeSelf, 300);
		GameObject cook = GameObject.Find("Cooking");
		int strength = pd.stats.strength, camped = CampManager.campedTimes;

		Input.SetKey(KeyCode.W, true);
		Hold(KeyCode.A, () => pd.controls.interactables.Contains(cook));
		Input.SetKey(KeyCode.W, false);
		WorldCombatTests.Press(KeyCode.E);
		Assert.Equal("Cooking", CampManager.Instance.selectedActivities[0]);
		Until(() => UIManager.Instance.cookingPanel != null && UIManager.Instance.cookingPanel.gameObject.activeSelf, 300);
		WorldCombatTests.Press(KeyCode.E);  // Fish
		WorldCombatTests.Press(KeyCode.D);
		WorldCombatTests.Press(KeyCode.E);  // Ice
		Assert.Equal("ChilledFish", CookingManager.Instance.currentRecipe.resultDish.name);
		CookingManager.Instance.currentRecipe.resultDish.recipes[0].effects[0] = new StatValuePair { stat = Stat.Strength, mode = mode, value = value };
		Answer("CookConfirm", "Root");  // Cook
		Answer("CookConfirm", "Answer0");  // the pot bubbles
		Until(() => UIManager.Instance.cookingPanel.cookingAnimationPanel.activeSelf, 300);
		Assert.Equal(strength + (mode == StatMode.Percentage ? strength / 2 : 1), pd.stats.strength);
		Answer("CookNew", "Root");  // the Mixing clip's end brings the new recipe's dialogue
		Until(() => UIManager.IsWorldMapShown(), 900);
		Assert.Equal(camped + 1, CampManager.campedTimes);
		Assert.True(CookingManager.Instance.isRecipeUnlocked(CookingManager.Instance.currentRecipe.ingredient1, CookingManager.Instance.currentRecipe.ingredient2));
	}

	// Waits for a dialogue node to show and answers it with confirm (a first confirm while its text still runs shows it all).
	internal static void Answer(string graph, string node)
	{
		System.Func<bool> showing = () => NewDialogueManager.CurrentDialogueGraph != null && NewDialogueManager.CurrentDialogueGraph.dialogueGraphId == graph
			&& NewDialogueManager.CurrentDialogueNode != null && NewDialogueManager.CurrentDialogueNode.newDialogueInfo.ID == node
			&& UIManager.Instance.OverlayPanel is DialoguePanel;
		Until(showing, 600);
		for (int i = 0; i < 2; i++)
		{
			Engine.RunFrames(60);
			if (!showing()) break;
			WorldCombatTests.Press(KeyCode.E);
		}
	}

	// The party's fall on the final day (the final morning sets it up; a deadly blow as the cheat window's "Damage Players" sends
	// it): the start program's ending death dialogue begins the run's end, and the hero's final myth shows.
	static void FallOnTheFinalDay(PlayerData pd)
	{
		SaveManager.Instance.gsd.temporaryMetaSave = SaveManager.Instance.msd;  // as the run's last save holds it
		GameManager.SetUpFinalDayEvents();
		Vector3 at = pd.controls.transform.position;
		pd.controls.SendMessage("Damage", new DamageInfo(pd.controls.transform, AttackType.Unblockable, at, at, 1000));
		Answer("BasicEndingDeath", "Root");
		MythShown();
	}

	static void MythShown() => Until(() => UIManager.Instance.CurrentPanel is FinalMythsPanel && UIManager.Instance.CurrentPanel.transform.Find("MythPanel").gameObject.activeSelf, 900);

	[Fact]
	public void FinalDaysFallEndsTheRun_MythUnlocksGameEndAndTheHub()
	{
		PlayerData pd = Adventure("DesertMapInfo");
		FallOnTheFinalDay(pd);
		Assert.Equal(EndingType.BasicFail, GameManager.Instance.ending);
		Assert.True(ConstellationPanel.EndGameMode);
		WorldCombatTests.Press(KeyCode.E);
		// The first run's end unlocks the river's tribe and land: a panel for each.
		Until(() => UIManager.Instance.CurrentPanel is ConstellationUnlockPanel, 300);
		// The camera pans to its constellation in the hub's sky and lights it; then the panel shows it.
		GraveyardTrigger river = GraveyardManager.Instance.Constellations.Find(c => c.metaFlag == MetaFlag.HOME_RIVER_VILLAGE).GetComponent<GraveyardTrigger>();
		Until(() => river.constellationAnimator.GetBool("Active"), 300);
		Until(() => ((ConstellationUnlockPanel)UIManager.Instance.CurrentPanel).titleText.text == "The River Tribe", 300);
		Engine.RunFrames(2);
		WorldCombatTests.Press(KeyCode.E);
		Until(() => UIManager.Instance.CurrentPanel is ConstellationUnlockPanel && ((ConstellationUnlockPanel)UIManager.Instance.CurrentPanel).titleText.text == "The River", 300);
		Engine.RunFrames(2);
		WorldCombatTests.Press(KeyCode.E);
		Until(() => !ConstellationPanel.EndGameMode, 600);  // GameEnd: the meta save takes the run's constellations
		Assert.Contains(GameManager.Instance.EndGameManager.metaUnlockData.constellations, c => EventFlagManager.GetMetaFlag(c.flag.ToString()) == 1);
		Assert.Equal(1, SaveManager.Instance.msd.playthroughsCompleted);
		// Back in the hub: Roa's game-end dialogue for the first playthrough, then the hub resets for a wisp to join.
		Answer("RoaGameEnd1", "Root");
		Until(() => PlayerManager.PlayerCount == 0 && SceneManager.GetActiveScene().name == "Graveyard" && !EventManager.IsProcessingEvents, 600);
	}

	[Fact]
	public void FinalMythIsWrittenFromTheRunsHomeDeedsAndTraits()
	{
		PlayerData pd = Adventure("DesertMapInfo");
		pd.traitQueue.Add(new TraitQueueInfo(Resources.Load<TraitData>("Traits/Patient"), 1));  // as the shrine's "Wait in silence" queues it
		FallOnTheFinalDay(pd);
		string myth = UIManager.Instance.CurrentPanel.transform.Find("MythPanel/Text").GetComponent<UnityEngine.UI.Text>().text;
		Assert.Contains(pd.playerName + " came out of the desert tribes", myth);
		Assert.Contains(pd.playerName + " waited in silence", myth);
		Assert.Contains(pd.playerName + " fell on the last day", myth);
	}

	// A generated adventure of the map info (seed 1234).
	static PlayerData Adventure(string mapInfo)
	{
		WorldMapManager.adventureMapInfo = Resources.Load<MapInfo>("MapInfo/" + mapInfo);
		WorldMapManager.adventureMapSeed = 1234;
		try { return Run("MapGenPlayground"); } finally { WorldMapManager.adventureMapInfo = null; }
	}

	// A generated adventure of the map info, with its arena: the hero stands left of the arena and walks right into its trigger.
	static ArenaChunkInfo EnterArena(string mapInfo)
	{
		PlayerData pd = Adventure(mapInfo);
		ArenaChunkInfo arena = Object.FindObjectOfType<ArenaChunkInfo>();
		Assert.False(arena.wallSpawnParent.transform.Find("Wall0").gameObject.activeSelf);
		pd.controls.TeleportTo(arena.transform.position + new Vector3(-5f, 0f));
		CameraManager.Instance.TeleportToTarget(pd.controls.transform);  // the camera's bounds would pull the hero back
		Engine.RunFrames(2);
		Hold(KeyCode.D, () => arena.HasActivated());
		return arena;
	}

	[Fact]
	public void ArenaRaisesItsWallsOnEntryAndOpensWithItsRewardWhenItsWaveIsDead()
	{
		ArenaChunkInfo arena = EnterArena("DesertMapInfo");
		GameObject wall = arena.wallSpawnParent.transform.Find("Wall0").gameObject;
		Until(() => wall.activeSelf, 300);
		BasicEnemyAI[] wave = null;
		Until(() => (wave = System.Array.FindAll(Object.FindObjectsOfType<BasicEnemyAI>(), e => Vector2.Distance(e.transform.position, arena.transform.position) < 6f)).Length == 2, 300);
		Assert.False(arena.rewardObject.activeSelf);
		GameManager.Instance.SendMessage("KillAllEnemies");  // the cheat window's "Kill All Enemies"
		Until(() => arena.rewardObject.activeSelf, 600);
		Assert.False(wall.activeSelf);
	}

	[Fact]
	public void FinalEncountersBossArenaShowsTheBossBarAndItsBoss_ItsDefeatEndsTheRun()
	{
		ArenaChunkInfo arena = EnterArena("FinalEncounterMapInfo");
		Until(() => UIManager.Instance.bossHealthBar.gameObject.activeSelf, 300);
		BasicEnemyAI boss = System.Array.Find(Object.FindObjectsOfType<BasicEnemyAI>(), e => e.name.StartsWith("boss enemy") && Vector2.Distance(e.transform.position, arena.transform.position) < 6f);
		Assert.NotNull(boss);
		SaveManager.Instance.gsd.temporaryMetaSave = SaveManager.Instance.msd;  // as the run's last save holds it
		boss.SendMessage("Damage", new DamageInfo(null, AttackType.Physical, boss.transform.position, boss.transform.position, 1000));
		Answer("BossDefeated", "Root");  // the boss arena's last words
		MythShown();
		Assert.Equal(EndingType.BasicWin, GameManager.Instance.ending);
	}

	[Fact]
	public void ShopkeeperOpensTheShop_AnAffordableUpgradeIsBought_ADearOneRefused()
	{
		PlayerData pd = Run("CampDesert");
		Until(() => UIManager.Instance.campPanel.gameObject.activeSelf, 300);
		pd.stats.opals = 30;
		GameObject keeper = GameObject.Find("Shopkeeper");
		Hold(KeyCode.D, () => pd.controls.interactables.Contains(keeper));
		WorldCombatTests.Press(KeyCode.E);
		Answer("Shopkeeper", "Root");  // Browse
		Answer("Shopkeeper", "Answer0");
		Until(() => UIManager.Instance.CurrentPanel is SkillUpgradePanel, 300);
		SkillUpgradePlayerPanel panel = ((SkillUpgradePanel)UIManager.Instance.CurrentPanel).upgradeTreePanels[0];

		WorldCombatTests.Press(KeyCode.E);  // the first slot: 20
		Assert.Equal(10, pd.stats.opals);
		Assert.Contains(panel.slots[0].upgradeData.skillUpgradeInfo, pd.skillUpgrades);
		WorldCombatTests.Press(KeyCode.D);
		WorldCombatTests.Press(KeyCode.E);  // the second: 200
		Assert.Equal(10, pd.stats.opals);
		Assert.Equal(SkillUpgradeState.NotAvailable, panel.slots[1].state);
	}

	[Fact]
	public void StrayAtCampJoinsAsTheFamiliarAndFollowsInTheNextLevel()
	{
		PlayerData pd = Run("CampDesert");
		Until(() => UIManager.Instance.campPanel.gameObject.activeSelf, 300);
		GameObject stray = GameObject.Find("Stray");
		Hold(KeyCode.A, () => pd.controls.interactables.Contains(stray));
		WorldCombatTests.Press(KeyCode.E);
		Answer("Stray", "Root");  // Take it along
		Answer("Stray", "Answer0");
		Assert.True(PlayerManager.Instance.partyData.isFamiliarActive);

		GameManager.LoadLevel("DesertIntro", string.Empty);
		Until(() => SceneManager.GetActiveScene().name == "DesertIntro" && !GameManager.LevelIsLoading && FamiliarManager.Instance.familiarInst != null, 600);
		Transform familiar = FamiliarManager.Instance.familiarInst.transform;
		Vector3 start = familiar.position;
		Input.SetKey(KeyCode.S, true);
		Engine.RunFrames(90);
		Input.SetKey(KeyCode.S, false);
		Engine.RunFrames(120);
		Assert.True(familiar.position.y < start.y - 2f);
		Assert.True(Vector2.Distance(familiar.position, pd.controls.transform.position) < 4f);
	}

	// The last days, the final myths and the reset; the hub's statues.
	[Fact]
	public void Day4sCampBringsTheLastNightThenTheFinalMorningAndTheFinalEncounter()
	{
		PlayerData pd = Run("Graveyard");
		// A run from the desert on its fourth day, with its world map, as its save holds it.
		CalendarLogic.instance.currentDateIndex = 4;
		PlayerManager.Instance.partyData.homeTown = HomeTown.HomeDesert;
		UIManager.Instance.worldMapManager.seed = 5;
		UIManager.Instance.worldMapManager.GenerateWorldMap();
		GameManager.LoadLevel("CampDesert", string.Empty);
		Until(() => SceneManager.GetActiveScene().name == "CampDesert" && pd.controls != null && !GameManager.LevelIsLoading, 600);
		Engine.RunFrames(60);
		if (UIManager.Instance.OverlayPanel == UIManager.Instance.startUpPanel) WorldCombatTests.Press(KeyCode.E);
		Answer("FinalNightSolo", "Root");
		Answer("FinalNightSolo", "Root");  // the camp's awakening and its level load each check the calendar
		GameObject hunting = GameObject.Find("Hunting");
		Input.SetKey(KeyCode.D, true);
		Hold(KeyCode.W, () => pd.controls.interactables.Contains(hunting));
		Input.SetKey(KeyCode.D, false);
		WorldCombatTests.Press(KeyCode.E);
		Answer("FinalMorningSolo", "Root");
		Until(() => UIManager.IsWorldMapShown(), 900);
		Assert.True(GameManager.Instance.endGameOnDeath);
		for (int i = 0; i < 3 && UIManager.IsWorldMapShown(); i++)
		{
			Engine.RunFrames(60);
			WorldCombatTests.Press(KeyCode.E);  // the day banner, then the location
		}
		Until(() => SceneManager.GetActiveScene().name == "MapGenPlayground" && !GameManager.LevelIsLoading, 900);
		Assert.Equal("FinalEncounterMapInfo", WorldMapManager.adventureMapInfo.name);
	}

	// The meta save as earlier runs' ends left it: a hero in each of the constellations a run gives (or in the one given).
	static void EarlierHeroes(string name, params MetaFlag[] flags)
	{
		MetaSaveData msd = SaveManager.Instance.msd;
		foreach (MetaFlag f in flags.Length > 0 ? flags : GameManager.Instance.EndGameManager.metaUnlockData.constellations.ConvertAll(c => c.flag).ToArray())
		{
			msd.metaEventFlags[f.ToString()] = 1;
			msd.constellationData[f] = new MetaSaveData.ConstellationData { playerName = name, mythText = "An older tale.", playerClass = PlayerManager.Instance.playerClassDataList[0].playerClass };
		}
		SaveManager.SaveMetaData();
		SaveManager.LoadMetaData();
	}

	[Fact]
	public void FinalMythOfAConstellationThatHoldsAHeroOffersBothAndKeepsTheNewOne()
	{
		PlayerData pd = Adventure("DesertMapInfo");
		EarlierHeroes("Elder");
		FallOnTheFinalDay(pd);
		GameObject swap = UIManager.Instance.CurrentPanel.transform.Find("SwapPanel").gameObject;

		WorldCombatTests.Press(KeyCode.E);
		Assert.True(swap.activeSelf);
		string[] heroes = { swap.transform.Find("oldHeroText").GetComponent<UnityEngine.UI.Text>().text, swap.transform.Find("newHeroText").GetComponent<UnityEngine.UI.Text>().text };
		Assert.Contains("Elder", heroes);
		Assert.Contains(pd.playerName, heroes);
		WorldCombatTests.Press(KeyCode.E);  // the new myth stays
		for (int i = 0; i < 4 && ConstellationPanel.EndGameMode; i++) { Engine.RunFrames(30); WorldCombatTests.Press(KeyCode.E); }  // the unlocks
		Until(() => !ConstellationPanel.EndGameMode, 600);
		Assert.Contains(SaveManager.Instance.msd.constellationData.Values, d => d.playerName == pd.playerName);
	}

	[Fact]
	public void ResetGameFromTheCheatWindowComesBackToTheHub()
	{
		FrontEndStoryTests.BootToGraveyard("reset", GameMode.Development);
		GraveyardManager hub = GraveyardManager.Instance;
		FrontEndStoryTests.Press(KeyCode.BackQuote);
		GUI.Click("RESET GAME");
		Until(() => hub == null && GraveyardManager.Instance != null && Object.FindObjectOfType<LoadNextScene>() == null, 1500);
		for (int f = 0; f < 60 && PlayerManager.PlayerCount == 0; f++) FrontEndStoryTests.Press(KeyCode.E, 2, 28);  // the hub opens for joining
		Assert.Equal(1, PlayerManager.PlayerCount);
	}

	[Fact]
	public void HubStatueOfARunsConstellationShowsItsHeroAndERevivesIt()
	{
		FrontEndStoryTests.BootToGraveyard("statue");
		MetaFlag flag = GameManager.Instance.EndGameManager.metaUnlockData.constellations[3].flag;
		EarlierHeroes("Elder", flag);
		EventFlagManager.SetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString(), 1);
		FrontEndStoryTests.Press(KeyCode.E);
		PlayerControls wisp = PlayerManager.GetPlayerInSlot(0).controls;
		GraveyardTrigger statue = System.Array.Find(Object.FindObjectsOfType<GraveyardTrigger>(), t => t.GetComponent<Constellation>() != null && t.GetComponent<Constellation>().metaFlag == flag);
		Until(() => statue.GetComponentInChildren<GraveHeroStatue>() != null, 60);

		Input.SetKey(KeyCode.W, true);
		Hold(KeyCode.D, () => wisp.interactables.Contains(statue.gameObject), 900);
		Input.SetKey(KeyCode.W, false);
		FrontEndStoryTests.Press(KeyCode.E);
		Assert.True(GraveyardCanvas.Instance.isShowingDetails);
		FrontEndStoryTests.Press(KeyCode.E);
		Assert.False(GraveyardCanvas.Instance.isShowingDetails);
		Assert.Equal("Elder", PlayerManager.GetPlayerInSlot(0).playerName);
		Assert.Equal(PlayerManager.Instance.playerClassDataList[0], PlayerManager.GetPlayerInSlot(0).playerClassData);
	}
}
