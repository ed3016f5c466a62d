using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Faults met on a new player's way through the start program: the hub, a level's player panel.
public class PlaythroughTests
{
	static List<string> problems => LevelRunTests.problems;

	// Boots the start program to the hub with one hero on the keyboard, and loads the given level.
	static void BootInto(string level)
	{
		LevelRunTests.Boot();
		LevelRunTests.Load(level);
	}

	static void Press(KeyCode key) => LevelRunTests.Press(key);

	[Fact]
	public void Tab_InALevel_OpensThePlayersPanel_AndTabClosesIt()
	{
		BootInto("DesertIntro");
		PlayerPanel panel = UIManager.Instance.statPanels[0].playerPanel;
		Press(KeyCode.Tab);
		Assert.True(panel.showing);
		Assert.Equal(PlayerManager.Players[0].playerName, panel.nameText.text);
		Assert.Equal(InputAccess.OnlyMenu, PlayerManager.Players[0].controls.inputAccess);
		Press(KeyCode.Tab);
		Assert.False(panel.gameObject.activeSelf);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void LongTermBuff_FromTheCheatWindowTwice_ShowsInTheStatPanelsRowAndSaves()
	{
		PlayerHost.Boot.mode = GameMode.Development;
		BootInto("DesertIntro");
		PlayerHost.Boot.mode = GameMode.Release;
		Press(KeyCode.BackQuote);
		GUI.Click(">> SHOW PLAYER OPTIONS");
		Engine.Step();
		GUI.Click("Add Long Term Buff");
		Engine.Step();
		GUI.Click("Add Long Term Buff");  // again: one buff, its days renewed, and the next level's save takes it
		Engine.Step();
		BuffIcon icon = UIManager.Instance.statPanels[0].buffIconPanel.GetComponentInChildren<BuffIcon>();
		Assert.NotNull(icon);
		// At camp the detailed stats' buff row shows it: +2 strength for its 4 half days.
		LevelRunTests.Load("CampDesert");
		BuffInfoRow row = UIManager.Instance.campStatPanels[0].dsp.buffDisplay.buffInfos[0];
		Assert.True(row.gameObject.activeSelf);
		Assert.Equal("+2", row.statAmount.text);
		Assert.Equal("[2 days]", row.durationText.text);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
