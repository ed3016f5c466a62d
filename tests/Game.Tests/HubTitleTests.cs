/*
 * Drives the booted hub and title screen with simulated keys and stepped frames, then checks the
 * state each sequence should leave: player counts, the options panel and its saved volume, class
 * select and its home-town vote, and the soft-reset prompt. Each test starts from BootAndJoin;
 * Press and Hold set a key, step frames, release it and step more, so the game sees both the press
 * and the release.
 */
using UnityEngine;
using Xunit;

// The hub's spots and menus and the title screen's class select, as the start program builds them, driven by keys.
public class HubTitleTests
{
	// The hub as the start program boots it, a returning player's (intro seen), with player 1 joined by E.
	static void BootAndJoin(string name)
	{
		FrontEndStoryTests.BootToGraveyard(name);
		EventFlagManager.SetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString(), 1);
		Press(KeyCode.E);
	}

	static void Press(KeyCode key, int after = 10) => FrontEndStoryTests.Press(key, 2, after);

	[Fact]
	public void TheSecondPlayerJoinsAndLeavesFromTheStartZone()
	{
		BootAndJoin("leave");
		Press(KeyCode.Return);
		Assert.Equal(2, PlayerManager.PlayerCount);

		Press(KeyCode.Backspace);

		Assert.Equal(1, PlayerManager.PlayerCount);
		Assert.NotNull(PlayerManager.GetPlayerInSlot(0));
		Assert.Null(PlayerManager.GetPlayerInSlot(1));
	}

	static void Hold(KeyCode key, int frames)
	{
		Input.SetKey(key, true);
		Engine.RunFrames(frames);
		Input.SetKey(key, false);
		// The settling frames let the release register before the next input.
		Engine.RunFrames(5);
	}

	[Fact]
	public void TheHubsOptionsSaveAVolumeAndGiveTheWispItsControlBack()
	{
		BootAndJoin("options");
		PlayerControls wisp = PlayerManager.GetPlayerInSlot(0).controls;
		Hold(KeyCode.W, 20);
		Press(KeyCode.Escape);
		OptionsPanel options = UIManager.Instance.pausePanel.graveyardOptionsPanel;
		Assert.True(options.gameObject.activeSelf);

		Press(KeyCode.A);
		Press(KeyCode.Escape);

		Assert.False(options.gameObject.activeSelf);
		// The third argument is decimal precision: the saved volume must equal -4.8 to three
		// places.
		Assert.Equal(-4.8f, PlayerPrefs.GetFloat("Master_Volume"), 3);
		float y = wisp.transform.position.y;
		Hold(KeyCode.S, 10);
		// Moving more than half a unit down after ten frames of S shows the wisp answers to its
		// keys again once the panel has closed.
		Assert.True(wisp.transform.position.y < y - 0.5f);
	}

	static void PressTimes(KeyCode key, int times) { for (int i = 0; i < times; i++) Press(key); }

	[Fact]
	public void ClassSelect_FromJoinToReady_RefusesALockedClass()
	{
		BootAndJoin("classes");
		Hold(KeyCode.W, 25);
		Press(KeyCode.E, 120);
		ClassSelectPanel csp = Object.FindObjectOfType<ClassSelectPanel>();
		Press(KeyCode.E);
		Press(KeyCode.Return);
		ClassSelector one = csp.classSelectors[0], two = csp.classSelectors[1];
		Assert.True(one.Joined && two.Joined);

		Press(KeyCode.A);
		// A leaves player one on an unavailable class, so the four E presses below must not
		// confirm it.
		Assert.False(PlayerManager.Instance.playerClassDataList[one.classIndex].isAvailable);
		PressTimes(KeyCode.E, 4);
		Assert.False(one.Confirmed);
		// Three D presses reach class index 2, as asserted below; then E confirms player one and
		// Return confirms player two, who joined with Return.
		PressTimes(KeyCode.D, 3);
		PressTimes(KeyCode.E, 4);
		PressTimes(KeyCode.Return, 4);

		Assert.True(one.Confirmed && two.Confirmed);
		Assert.Equal(2, one.classIndex);
		// The vote's buttons must list the five home towns in exactly this order.
		Engine.RunFrames(240);
		HomeSelectionPanel vote = Object.FindObjectOfType<HomeSelectionPanel>();
		Assert.Equal(new[] { HomeTown.HomeDesert, HomeTown.HomeMountain, HomeTown.HomeForest, HomeTown.HomeRiver, HomeTown.HomeSnow },
			vote.hometownButtons.ConvertAll(b => b.homeTown));
	}

	// The soft-reset keys held together ask whether to go back to the title; No (S, E) carries on in the hub.
	[Fact]
	public void TheSoftResetsNoCarriesOn()
	{
		BootAndJoin("softreset");
		GameManager game = GameManager.Instance;
		KeyCode[] softReset = { KeyCode.Mouse0, KeyCode.Space, KeyCode.Mouse1, KeyCode.LeftShift, KeyCode.M };
		// All five keys are held together for two frames; the 180 frames after the release give
		// the prompt time to open.
		foreach (KeyCode k in softReset) Input.SetKey(k, true);
		Engine.RunFrames(2);
		foreach (KeyCode k in softReset) Input.SetKey(k, false);
		Engine.RunFrames(180);
		Assert.Equal("QuitGame", NewDialogueManager.CurrentDialogueGraph.dialogueGraphId);

		Press(KeyCode.S);
		Press(KeyCode.E, 240);

		Assert.False(NewDialogueManager.showingDialogue);
		// The same GameManager instance shows that answering No did not reset the game.
		Assert.Same(game, GameManager.Instance);
		Assert.Equal("Graveyard", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}
}
