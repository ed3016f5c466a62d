/*
 * Boots the whole game through PlayerHost.Boot in an emptied save folder. It steps the engine
 * until the Graveyard scene is active, its manager exists and no loading screen is left. It then
 * checks the core managers, the written meta save, the four player slots and the starting meta
 * flags. Any error or exception logged on the way, apart from the expected first-run one, fails
 * the test.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTest
{
	[Fact]
	public void BootsFromTheLoadingScreenToTheGraveyard()
	{
		Engine.Reset();
		// The game's statics as a freshly started program has them (other tests in this process may have changed them).
		GameManager.levelToLoad = "";
		GameManager.lastLoadedLevel = "";
		GameManager.LevelIsLoading = false;
		GameManager.loadingSceneDirectly = true;
		GameManager.waitingForSync = false;
		GameSync.instance = null;
		GameSync.gameState = GameSync.GameState.OFFLINE;
		CalendarLogic.timeOfDay = TimeOfDay.Night;
		ConstellationPanel.EndGameMode = false;
		// Deleting the folder first makes every run a first start, so the meta file is written
		// anew and the missing-meta error the handler skips really appears.
		string dir = Path.Combine(System.AppContext.BaseDirectory, "BootTest");
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		PlayerHost.Host.Prepare(dir);
		var problems = new List<string>();
		Application.logMessageReceived += (text, stack, type) =>
		{
			// On a first run the game's SaveManager reports the missing meta file before it writes the first one (SaveManager.cs:408).
			if (type == LogType.Error && text == "Metadata file does not exist.") return;
			if (type == LogType.Exception || type == LogType.Error) problems.Add(type + ": " + text + "\n" + stack);
		};

		PlayerHost.Boot.Start();
		int frames = 0;
		// At most 1500 frames; the loop ends early once the hub scene, its manager and the absence
		// of the loading screen all hold in the same frame.
		while (frames < 1500 && !(SceneManager.GetActiveScene().name == "Graveyard" && GraveyardManager.Instance != null
			&& Object.FindObjectOfType<LoadNextScene>() == null))
		{
			Engine.Step();
			frames++;
		}
		// Sixty more frames run after arrival so the asserted state, and the problem list, cover
		// more than the first frame in the hub.
		Engine.RunFrames(60);

		Assert.Equal("Graveyard", SceneManager.GetActiveScene().name);
		Assert.NotNull(GraveyardManager.Instance);
		Assert.Null(Object.FindObjectOfType<LoadNextScene>());
		Assert.NotNull(GameManager.Instance);
		Assert.NotNull(SaveManager.Instance);
		Assert.NotNull(SaveManager.Instance.msd);
		Assert.True(File.Exists(SaveManager.SaveDataPath + SaveManager.metaSaveDataName + SaveManager.saveFileExtension));
		Assert.Equal(4, PlayerManager.PlayerSlotCount);
		foreach (string flag in new[] { "HOME_DESERT_VILLAGE", "HOME_FOREST_VILLAGE", "HOME_MOUNTAIN_VILLAGE", "BIOME_DESERT", "BIOME_FOREST", "BIOME_MOUNTAIN" })
			Assert.Equal(1, EventFlagManager.GetMetaFlag(flag));
		Assert.Equal(0, EventFlagManager.GetMetaFlag("CHAR_SONGWEAVER"));
		Assert.Empty(problems);
	}
}
