/*
 * Boots the game host the way a start program does and drives it into particular scenes. Fresh
 * runs first in each test: it resets the engine and the GameManager and GameSync statics, then
 * deletes and re-prepares a per-test folder. The combat test loads CombatTest directly, waits
 * until the slot 0 hero exists, and then clicks encounter buttons through boot commands, checking
 * the log and the spawned enemies. The Steam test clears SteamManager's static start-up state and
 * boots in Development mode until the Graveyard is up. It then opens the cheat window with the
 * backquote key and reads the achievement back from SteamUserStats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class TestScenesTests
{
	// A fresh program's state: the game's statics as a started program has them, its folders beside the test.
	static void Fresh(string name)
	{
		Engine.Reset();
		GameManager.levelToLoad = "";
		GameManager.lastLoadedLevel = "";
		GameManager.LevelIsLoading = false;
		GameManager.loadingSceneDirectly = true;
		GameSync.instance = null;
		string dir = Path.Combine(AppContext.BaseDirectory, name);
		// The folder is deleted first, so Prepare always starts from an empty folder, even when an
		// earlier run under the same name left files behind.
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		PlayerHost.Host.Prepare(dir);
	}

	[Fact]
	public void CombatTestOpenedFirstShowsTheChosenEncounterAtTheOriginAndRefusesAButtonPastItsList()
	{
		Fresh("CombatTestScene");
		var log = new List<string>();
		// Every logged message text is collected so the test can check for the refusal message
		// after the out-of-range click.
		Application.logMessageReceived += (text, stack, type) => log.Add(text);
		// As the start program opens `--scene CombatTest`.
		PlayerHost.Boot.Install();
		SceneManager.LoadScene("CombatTest");
		// Waits up to 600 frames and fails through Until's assertion if the scene never settles.
		// The slot 0 controls check means the first hero has spawned, not only that loading ended.
		TestSetup.Until(() => GameManager.Instance != null && !GameManager.LevelIsLoading && PlayerManager.GetRawPlayerInSlot(0).controls != null, 600);
		CombatTestManager ctm = Object.FindObjectOfType<CombatTestManager>();
		Assert.True(ctm.encounterSelectionMenu.activeSelf);

		// A menu whose second button has no encounter left in the list.
		ctm.encounters.RemoveAt(1);
		PlayerHost.Boot.Command("+click Encounter1");
		Assert.Contains("Encounters: Index is too high!", log);
		// The refused click must spawn nothing, so no BasicEnemyAI may exist yet.
		Assert.Empty(Object.FindObjectsOfType<BasicEnemyAI>());

		PlayerHost.Boot.Command("+click Encounter0");
		// One frame runs between the Encounter0 click and the enemy search.
		Engine.Step();

		BasicEnemyAI[] enemies = Object.FindObjectsOfType<BasicEnemyAI>();
		Assert.Equal(2, enemies.Length);
		// The first enemy's parent is taken as the encounter root, which must hang under
		// SceneParent's transform and sit at the world origin.
		Transform encounter = enemies[0].transform.parent;
		Assert.Same(SceneParent.InstanceTransform, encounter.parent);
		Assert.Equal(Vector3.zero, encounter.position);
		Assert.False(ctm.encounterSelectionMenu.activeSelf);
	}

	[Fact]
	public void TheCheatWindowsEndGameUnlocksTheEndingsAchievementOnSteam()
	{
		Fresh("TestScenesSteam");
		// A fresh program: the game's Steam manager has not started yet.
		SteamAPI.Shutdown();
		// Clearing both static fields after SteamAPI.Shutdown makes SteamManager behave as if it
		// had never run, so Boot.Start brings it up again.
		TestSetup.Set(typeof(SteamManager), "s_EverInialized", false);
		TestSetup.Set(typeof(SteamManager), "instance", null);
		// The data folder is created first, so the marker file write cannot fail on a missing
		// directory.
		Directory.CreateDirectory(Application.dataPath);
		File.WriteAllText(Path.Combine(Application.dataPath, "use_steam"), "");
		PlayerHost.Boot.mode = GameMode.Development;
		try
		{
			PlayerHost.Boot.Start();
			TestSetup.Until(() => SceneManager.GetActiveScene().name == "Graveyard" && GraveyardManager.Instance != null && !GameManager.LevelIsLoading, 1500);
		}
		finally
		{
			PlayerHost.Boot.mode = GameMode.Release;
		}

		// Holding backquote for a single frame and then releasing it gives one keypress, which
		// opens the cheat window before the End Game button is clicked.
		Input.SetKey(KeyCode.BackQuote, true);
		Engine.Step();
		Input.SetKey(KeyCode.BackQuote, false);
		GUI.Click("End Game");
		// Two frames run after the click before the achievement is read back from Steam.
		Engine.RunFrames(2);

		SteamUserStats.GetAchievement("ANewAge", out bool unlocked);
		Assert.True(unlocked);
	}
}
