using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		PlayerHost.Host.Prepare(dir);
	}

	[Fact]
	public void CombatTestOpenedFirstSpawnsTheChosenEncounterAtTheOrigin()
	{
		Fresh("CombatTestScene");
		// As the start program opens `--scene CombatTest`.
		PlayerHost.Boot.Install();
		SceneManager.LoadScene("CombatTest");
		TestSetup.Until(() => GameManager.Instance != null && !GameManager.LevelIsLoading && PlayerManager.GetRawPlayerInSlot(0).controls != null, 600);
		GameObject menu = Object.FindObjectOfType<CombatTestManager>().encounterSelectionMenu;
		Assert.True(menu.activeSelf);

		PlayerHost.Boot.Command("+click Encounter1");
		Engine.Step();

		BasicEnemyAI[] enemies = Object.FindObjectsOfType<BasicEnemyAI>();
		Assert.Equal(4, enemies.Length);
		Transform encounter = enemies[0].transform.parent;
		Assert.Same(SceneParent.InstanceTransform, encounter.parent);
		Assert.Equal(Vector3.zero, encounter.position);
		Assert.All(enemies, e => Assert.Equal(3f, e.transform.position.magnitude, 3));
		Assert.False(menu.activeSelf);
	}

	[Fact]
	public void SteamShowsAnEndingsAchievementOnceWhenTheEndIsBegunTwice()
	{
		Fresh("TestScenesSteam");
		SteamAPI.Shutdown();
		Set(typeof(SteamManager), "s_EverInialized", false);
		Set(typeof(SteamManager), "instance", null);
		foreach (string set in new[] { "achieved", "stored" })
			((HashSet<string>)typeof(SteamUserStats).GetField(set, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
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
		TextWriter console = Console.Out;
		var shown = new StringWriter();
		Console.SetOut(shown);
		try
		{
			Input.SetKey(KeyCode.BackQuote, true);
			Engine.Step();
			Input.SetKey(KeyCode.BackQuote, false);
			GUI.Click("End Game");
			Engine.Step();
			GUI.Click("End Game");
			Engine.RunFrames(2);
		}
		finally
		{
			Console.SetOut(console);
		}

		Assert.Equal(new[] { "[Steam] Achievement unlocked: ANewAge" }, shown.ToString().Split('\n').Where(l => l.StartsWith("[Steam]")).Select(l => l.TrimEnd('\r')));
	}

	static void Set(Type t, string field, object value)
	{
		t.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
	}
}
