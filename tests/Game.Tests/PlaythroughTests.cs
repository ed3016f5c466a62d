using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Faults met on a new player's way through the start program: the hub, a level's player panel, the message pop-up.
public class PlaythroughTests
{
	static readonly List<string> problems = new List<string>();

	// Boots the start program to the hub with one hero on the keyboard, and loads the given level.
	static void BootInto(string level)
	{
		Engine.Reset();
		string dir = Path.Combine(System.AppContext.BaseDirectory, "Playthrough");
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		PlayerHost.Host.Prepare(dir);
		PlayerPrefs.SetInt("DefaultSettingsTriggered", 2);
		PlayerPrefs.SetInt("ShowedStartUpMessage", 1);
		GameManager.levelToLoad = string.Empty;
		problems.Clear();
		Application.logMessageReceived += (text, stack, type) =>
		{
			if (type == LogType.Exception || text.StartsWith("Cannot")) problems.Add(text);
		};
		PlayerHost.Boot.Start();
		for (int f = 0; f < 1500 && !(GraveyardManager.Instance != null && Object.FindObjectOfType<LoadNextScene>() == null); f++)
			Engine.Step();
		Engine.RunFrames(30);
		PlayerManager.Instance.AssignPlayerClasses(new List<int> { 0 });
		ControllerManager.EraseOnPlayerSlotJoined();
		Press(KeyCode.E);
		bool done = false;
		GameManager.Instance.OnLevelLoadComplete += () => done = true;
		GameManager.LoadLevel(level);
		for (int f = 0; f < 3000 && !done; f++) Engine.Step();
		Assert.True(done, "level did not load");
		Engine.RunFrames(10);
	}

	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.RunFrames(6);
		Input.SetKey(key, false);
		Engine.RunFrames(6);
	}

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
	public void MessagePopUp_IsShownUnderTheCanvas_WithoutMovingTheCanvas()
	{
		BootInto("DesertIntro");
		Transform canvasParent = UIManager.Instance.transform.parent;
		// As TribeData asks the team to choose an upgrade.
		UIManager.ShowMessagePanel(PlayerManager.Players[0].controls.gameObject, "Offer", "Accept?", Vector3.zero, true, 0, "Take", "Leave");
		Engine.RunFrames(60);
		MessagePanel panel = (MessagePanel)UIManager.Instance.OverlayPanel;
		Assert.Same(UIManager.Instance.transform, panel.transform.parent);
		Assert.Same(canvasParent, UIManager.Instance.transform.parent);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}

	[Fact]
	public void SpellbladesAttack_ShowsItsBuffInTheStatPanelsRow()
	{
		BootInto("DesertIntro");
		Press(KeyCode.Mouse0);
		BuffIcon icon = UIManager.Instance.statPanels[0].buffIconPanel.GetComponentInChildren<BuffIcon>();
		Assert.NotNull(icon);
		Assert.True(problems.Count == 0, string.Join("\n", problems));
	}
}
