using System.IO;
using UnityEngine;
using Xunit;
using static TestSetup;

// The hub's arena as the start program builds it: a hero walks in, its waves run with the wave score, the boss encounter is its
// second wave, and clearing it opens the dream village.
public class HubArenaTests
{
	// The hub of a player whose runs have opened the arena (the meta save as a third run's end leaves it), and a hero (the first
	// class, as a statue revives it) standing below the arena's entrance.
	static PlayerData HeroBelowTheArena(string name)
	{
		FrontEndStoryTests.BootToGraveyard(name, beforeBoot: () =>
		{
			var msd = new MetaSaveData();
			msd.playthroughsCompleted = 3;
			msd.metaEventFlags[MetaFlag.PLAYED_IN_SNOW.ToString()] = 1;
			msd.metaEventFlags[MetaFlag.ASHUR_ARENA_OPEN.ToString()] = 1;
			msd.metaEventFlags[MetaFlag.SUPERINTRO_SHOWN.ToString()] = 1;
			Directory.CreateDirectory(SaveManager.SaveDataPath);
			JSONParser.SaveJSON(SaveManager.SaveDataPath + SaveManager.metaSaveDataName + SaveManager.saveFileExtension, msd);
		});
		FrontEndStoryTests.Press(KeyCode.E);  // joins as the wisp
		PlayerData pd = PlayerManager.GetPlayerInSlot(0);
		Object.Destroy(pd.controls.gameObject);
		pd.controls = null;
		pd.AssignClassData(PlayerManager.Instance.playerClassDataList[0], false);
		PlayerManager.Instance.SpawnCharacterForSlot(0, new Vector2(1.73f, 4.5f));
		Engine.RunFrames(2);
		return pd;
	}

	// Walks up into the arena, and clears its first wave: the enemies killed (the cheat window's "Kill All Enemies"), then the
	// boss encounter begins with the hero at the centre.
	static ArenaChunkInfo EnterAndClearTheFirstWave(PlayerData pd)
	{
		ArenaChunkInfo arena = Object.FindObjectOfType<ArenaChunkInfo>();
		Assert.True(arena.gameObject.activeInHierarchy);
		Hold(KeyCode.W, () => arena.HasActivated());
		Until(() => GraveyardManager.Instance.currentArenaScoreText.text == "1" && Object.FindObjectsOfType<BasicEnemyAI>().Length == 2, 600);
		Assert.True(arena.wallSpawnParent.transform.Find("Wall0").gameObject.activeSelf);
		Assert.True(GraveyardManager.Instance.ArenaPanel.activeSelf);
		GameManager.Instance.SendMessage("KillAllEnemies");
		Until(() => Object.FindObjectsOfType<BasicEnemyAI>().Length == 0, 900);
		Until(() => Object.FindObjectOfType<BossEncounter>() != null, 300);
		Assert.True(Vector2.Distance(pd.controls.transform.position, arena.transform.position) < 0.5f);
		Until(() => GraveyardManager.Instance.currentArenaScoreText.text == "2", 5);
		return arena;
	}

	[Fact]
	public void AHeroEntersTheArena_ClearsAWave_AndBeatingItOpensTheDreamVillage()
	{
		PlayerData pd = HeroBelowTheArena("arena");
		EnterAndClearTheFirstWave(pd);
		// The boss's two phases: each heart killed (the cheat again).
		for (int phase = 0; phase < 2; phase++)
		{
			Until(() => Object.FindObjectOfType<BasicEnemyAI>() != null, 1200);
			GameManager.Instance.SendMessage("KillAllEnemies");
			Engine.RunFrames(2);
		}
		Until(() => NewDialogueManager.CurrentDialogueGraph != null && NewDialogueManager.CurrentDialogueGraph.dialogueGraphId == "EnterDreamVillage", 1800);
		Engine.RunFrames(60);
		WorldCombatTests.Press(KeyCode.E);
		Engine.RunFrames(60);
		WorldCombatTests.Press(KeyCode.E);
		GameObject village = GraveyardManager.Instance.dreamVillageObjsToActivate[0];
		Until(() => village.activeSelf, 300);
		Assert.Equal(1, EventFlagManager.GetMetaFlag(MetaFlag.ASHUR_DEFEATED.ToString()));
		// Its teleporter leads back to the hub's start, as wisps.
		GameObject back = village.transform.Find("Teleporter").gameObject;
		Transform hero = PlayerManager.GetPlayerInSlot(0).controls.transform;
		Hold(KeyCode.A, () => hero.position.x < back.transform.position.x + 0.2f);
		Hold(hero.position.y > back.transform.position.y ? KeyCode.S : KeyCode.W, () => hero.GetComponent<PlayerControls>().interactables.Contains(back));

		WorldCombatTests.Press(KeyCode.E);
		Engine.RunFrames(60);
		WorldCombatTests.Press(KeyCode.E);
		Engine.RunFrames(120);
		WorldCombatTests.Press(KeyCode.E);  // the reply closes
		Until(() => !village.activeSelf && PlayerManager.GetPlayerInSlot(0).playerClassData.defaultName == "Wisp", 300);
	}

	[Fact]
	public void TheBossIsFoughtByKeys_ItsPhasesAdvanceAsItsHeartFalls()
	{
		PlayerData pd = HeroBelowTheArena("boss");
		EnterAndClearTheFirstWave(pd);
		Until(() => Object.FindObjectOfType<BossPhase>() != null, 120);  // behind the flash
		Assert.Equal(InputAccess.AllowAll, PlayerManager.GetGlobalInputAccess());
		BasicEnemyAI heart = null;
		Until(() => (heart = Object.FindObjectOfType<BasicEnemyAI>()) != null, 300);
		Assert.StartsWith("BossPhase1", Object.FindObjectOfType<BossPhase>().name);
		for (int i = 0; i < 60 && heart != null; i++)
			FrontEndStoryTests.Press(KeyCode.Mouse0, 2, 20);
		Assert.True(heart == null);
		Until(() => Object.FindObjectOfType<BossPhase>() != null && Object.FindObjectOfType<BossPhase>().name.StartsWith("BossPhaseFinal"), 900);
	}
}
