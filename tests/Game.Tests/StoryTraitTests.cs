using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Traits gained from dialogues, myths that read them, the mythology panel, and in the home town the tribe turn, a mod's
// NPC and the drop-out.
public class StoryTraitTests
{
	// Boots to the hub and joins player 1 (keyboard) as the wisp, past the first-join intro.
	static PlayerData Join(string name)
	{
		FrontEndStoryTests.BootToGraveyard(name);
		EventFlagManager.SetMetaFlag(MetaFlag.SUPERINTRO_SHOWN.ToString(), 1);
		FrontEndStoryTests.Press(KeyCode.E);
		return PlayerManager.GetPlayerInSlot(0);
	}

	// A trait asset and its icon among the loaded trait sprites.
	static TraitData TraitKind(string id)
	{
		TraitData td = ScriptableObject.CreateInstance<TraitData>();
		td.id = td.title = id;
		td.spriteName = id + "Icon";
		Sprite icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
		icon.name = td.spriteName;
		ResourceLoader.Instance.traitSprites[td.spriteName] = icon;
		return td;
	}

	[Fact]
	public void ADialogueAnswerThatGivesATraitIsHeldAndItsCardShows()
	{
		PlayerData p = Join("st-trait");
		TraitData brave = TraitKind("brave");
		NewDialogueGraphInfo g = ScriptableObject.CreateInstance<NewDialogueGraphInfo>();
		g.name = g.dialogueGraphId = g.rootDialogueID = "dare";
		NewDialogueNode n = new NewDialogueNode { isRoot = true };
		n.newDialogueInfo.ID = "dare";
		n.newDialogueInfo.dialogueText = "Will you climb?";
		n.newDialogueInfo.responseList[0].verb = "Climb";
		n.newDialogueInfo.responseList[0].nodeLinkType = NodeLinkType.ExitDialogue;
		n.newDialogueInfo.responseList[0].adjustTrait = brave;
		g.nodes.Add(n);

		NewDialogueManager.InitializeDialogue(g, p, false);
		FrontEndStoryTests.RunSeconds(2f);
		FrontEndStoryTests.Press(KeyCode.E);
		FrontEndStoryTests.RunSeconds(2f);

		Assert.True(p.CheckTraitCondition("brave"));
		Assert.Equal("brave", p.recentTrait.id);
		Assert.Empty(p.traitQueue);
		StatPanel sp = UIManager.Instance.statPanels[0];
		Assert.True(sp.newTraitPanel.GetCurrentAnimatorStateInfo(0).IsName("ShowTrait"));
		Assert.Same(ResourceLoader.Instance.traitSprites["braveIcon"], sp.traitIcon.sprite);
	}

	[Fact]
	public void GainedAndLostTraitsMakeTheirMythRuleWinOverThePlainOne()
	{
		PlayerData p = Join("st-myth");
		TraitData brave = TraitKind("brave"), coward = TraitKind("coward");
		NewMythGenRuleset deeds = ScriptableObject.CreateInstance<NewMythGenRuleset>();
		deeds.name = "Deeds";
		var plain = new NewMythGenRule { name = "Plain", priority = 0 };
		plain.conditions.Add(new RuleTraitPair { rule = RuleType.Default });
		var reformed = new NewMythGenRule { name = "Reformed" };
		reformed.conditions.Add(new RuleTraitPair { rule = RuleType.Gained, traitData = brave, eventFlagID = "" });
		reformed.conditions.Add(new RuleTraitPair { rule = RuleType.Lost, traitData = coward });
		deeds.rules.Add(plain);
		deeds.rules.Add(reformed);
		ResourceLoader.Instance.rulesets.Insert(0, deeds);  // before the shipped Deeds of the same name
		MythGenerationManager mgm = GameManager.Instance.GetComponent<MythGenerationManager>();
		mgm.mythFormulas = new List<string> { "@Deeds" };
		var log = new List<string>();
		Application.logMessageReceived += (text, stack, type) => log.Add(text);

		mgm.GenerateMyth(p, MetaFlag.SUPERINTRO_SHOWN, new System.Random(1));
		p.InsertTrait(new Trait(coward));
		p.InsertTrait(new Trait(brave));
		p.RemoveTrait("coward");
		mgm.GenerateMyth(p, MetaFlag.SUPERINTRO_SHOWN, new System.Random(1));

		Assert.Equal(new[] { "Showing default text: Plain", "Showing standard match: Reformed" },
			log.FindAll(l => l.StartsWith("Showing ")));
	}

	[Fact]
	public void TheMythologyPanelShowsStartingTraitsInTheirSlots()
	{
		PlayerData p = Join("st-panel");
		TraitData brave = TraitKind("brave"), kind = TraitKind("kind"), wise = TraitKind("wise");
		p.startingTraits = new List<Trait> { new Trait(brave), new Trait(kind) };
		p.traits = new List<Trait> { new Trait(wise) };

		UIManager.ShowMythologyPanel(p);

		MythologyPanel shown = UIManager.Instance.GetComponentInChildren<MythologyPanel>();
		Assert.Same(ResourceLoader.Instance.traitSprites["braveIcon"], shown.startingTraitControllers[0].traitIcon.sprite);
		Assert.Same(ResourceLoader.Instance.traitSprites["kindIcon"], shown.startingTraitControllers[1].traitIcon.sprite);
		Assert.False(shown.startingTraitControllers[2].gameObject.activeSelf);
		Assert.Same(ResourceLoader.Instance.traitSprites["wiseIcon"], shown.currentTraitControllers[0].traitIcon.sprite);
		Assert.True(UIManager.Instance.inputModules[0].enabled);  // player 1's own input module

		// Shown again once the hero has no traits: the slots no longer show the old ones.
		UIManager.CloseMythologyPanel();
		p.traits.Clear();
		UIManager.ShowMythologyPanel(p);
		Assert.False(shown.currentTraitControllers[0].gameObject.activeSelf);
	}

	// Boots to the hub with a keyboard hero for each given key (E: player 1, Return: player 2) and loads the desert home town.
	static void HomeTown(params KeyCode[] joins)
	{
		LevelRunTests.Boot();
		if (joins.Length > 1)
		{
			PlayerManager.Instance.AssignPlayerClasses(new List<int> { 0, 0 });
			foreach (KeyCode k in joins)
				LevelRunTests.Press(k);
		}
		// The run starts here without the title screen, which allows the pause menu again (the hub forbids it).
		GraveyardManager.allowPausePanel = true;
		LevelRunTests.Load("DesertIntro");
	}

	// Holds a walking key until the hero is past x (to the right, or to the left when x is below the hero).
	static void WalkTo(PlayerControls hero, float x)
	{
		bool right = x > hero.transform.position.x;
		Input.SetKey(right ? KeyCode.D : KeyCode.A, true);
		for (int f = 0; f < 600 && (right ? hero.transform.position.x < x : hero.transform.position.x > x); f++)
			Engine.Step();
		Input.SetKey(right ? KeyCode.D : KeyCode.A, false);
		Engine.RunFrames(10);
	}

	[Fact]
	public void TheTribeTurnStartedAtTheHomeTownsFireRunsToItsResults_ContinueEndsIt()
	{
		HomeTown();
		PlayerData p = PlayerManager.Players[0];
		WalkTo(p.controls, 1.3f);

		LevelRunTests.Press(KeyCode.E);
		TribeManagementPanel panel = UIManager.Instance.GetComponentInChildren<TribeManagementPanel>();
		Assert.Same(panel, UIManager.Instance.CurrentPanel);
		Assert.Equal(2, panel.tribeMapPanel.tribeMap.uiPlots.Count);
		// Q can't close the panel before the pick: the turn is played to its results.
		LevelRunTests.Press(KeyCode.Q);
		Assert.True(panel.gameObject.activeSelf);
		LevelRunTests.Press(KeyCode.E);

		Assert.True(panel.tribeResultsPanel.gameObject.activeSelf);
		Assert.Equal(p.playerName + " started working...", panel.tribeResultsPanel.text.text);
		Assert.Equal(2, ResourceLoader.Instance.tribeEvents.Count);

		// The results window's Continue ends the turn: the panel closes and the hero walks again.
		PlayerHost.Boot.Command("+click Continue");
		Engine.RunFrames(10);
		Assert.False(panel.gameObject.activeSelf);
		Assert.Null(UIManager.Instance.CurrentPanel);
		float x = p.controls.transform.position.x;
		WalkTo(p.controls, x + 1f);
		Assert.True(p.controls.transform.position.x > x + 0.5f);
		Assert.True(LevelRunTests.problems.Count == 0, string.Join("\n----\n", LevelRunTests.problems));
	}

	// The README's mod NPC and its dialogue, in a game's data folder.
	internal static void ElderMod(string dataPath)
	{
		string mod = Path.Combine(dataPath, "ModData");
		Directory.CreateDirectory(Path.Combine(mod, "NPCs"));
		Directory.CreateDirectory(Path.Combine(mod, "Dialogues"));
		File.WriteAllText(Path.Combine(mod, "NPCs", "Elder.json"), "{\"npcName\":\"Elder\",\"spawnCoords\":{\"x\":-2,\"y\":0},"
			+ "\"moods\":[{\"mood\":\"Idle\",\"spriteName\":\"ElderIdle\"}],\"dialogueConditions\":[{\"name\":\"Greeting\",\"dialogueAssetName\":\"Elder\"}]}");
		File.WriteAllText(Path.Combine(mod, "Dialogues", "Elder.txt"), "{\"firstNode\":{\"description\":\"Stay a while?\",\"choices\":["
			+ "{\"choiceName\":\"Yes\",\"node\":{\"description\":\"Then rest.\",\"eventFlagKey\":\"rested\",\"eventFlagValue\":1,\"choices\":[]}},"
			+ "{\"choiceName\":\"No\",\"node\":{\"description\":\"Farewell.\",\"choices\":[]}}]}}");
	}

	[Fact]
	public void AModNpcReadFromTheDataFolderIsSpawnedAndItsChoiceLeadsToItsNextNode()
	{
		LevelRunTests.Boot();
		ElderMod(Application.dataPath);
		LevelRunTests.Load("DesertIntro");
		PlayerData p = PlayerManager.Players[0];
		Assert.NotNull(GameObject.Find("Elder").GetComponent<DialogueNPC>());
		WalkTo(p.controls, -1.3f);

		LevelRunTests.Press(KeyCode.E);
		FrontEndStoryTests.RunSeconds(2f);
		DialoguePanel box = UIManager.Instance.dialoguePanel;
		Assert.Equal("Stay a while?", box.descText.text);
		LevelRunTests.Press(KeyCode.E);
		FrontEndStoryTests.RunSeconds(2f);
		Assert.Equal("Then rest.", box.descText.text);
		Assert.Equal(1, EventFlagManager.GetEventFlag("rested"));
		LevelRunTests.Press(KeyCode.E);
		FrontEndStoryTests.RunSeconds(2f);

		Assert.Null(UIManager.Instance.OverlayPanel);
		Assert.Equal(InputAccess.AllowAll, p.controls.inputAccess);
		Assert.True(LevelRunTests.problems.Count == 0, string.Join("\n----\n", LevelRunTests.problems));
	}

	[Fact]
	public void TheSecondPlayerDropsOutThroughThePauseMenuAndTheFirstPlaysOn()
	{
		HomeTown(KeyCode.E, KeyCode.Return);
		Assert.Equal(2, PlayerManager.PlayerCount);
		PlayerControls first = PlayerManager.Players[0].controls;

		LevelRunTests.Press(KeyCode.Escape);
		LevelRunTests.Press(KeyCode.DownArrow);
		LevelRunTests.Press(KeyCode.DownArrow);
		LevelRunTests.Press(KeyCode.Return);
		FrontEndStoryTests.RunSeconds(1f);
		// The party answers the drop-out dialogue together: Leave, then the reply's Continue.
		for (int i = 0; i < 2; i++)
		{
			LevelRunTests.Press(KeyCode.Return);
			LevelRunTests.Press(KeyCode.E);
			FrontEndStoryTests.RunSeconds(1.5f);
		}

		Assert.Equal(1, PlayerManager.PlayerCount);
		Assert.Same(first, PlayerManager.Players[0].controls);
		float x = first.transform.position.x;
		WalkTo(first, x + 1f);
		Assert.True(first.transform.position.x > x + 0.9f);
		Assert.True(LevelRunTests.problems.Count == 0, string.Join("\n----\n", LevelRunTests.problems));
	}
}
