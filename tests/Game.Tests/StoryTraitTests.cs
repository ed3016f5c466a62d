using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 20: traits gained from dialogues, myths that read them, the mythology panel, the tribe turn, legacy NPC dialogues.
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

	// Something the player uses with the interact key, placed where the player stands.
	static T AtPlayer<T>(PlayerData p, string name) where T : Component
	{
		GameObject g = new GameObject(name);
		g.SetActive(false);
		g.transform.position = p.controls.transform.position;
		g.AddComponent<BoxCollider2D>().isTrigger = true;
		T c = g.AddComponent<T>();
		return c;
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
		ResourceLoader.Instance.rulesets.Add(deeds);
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
		GameObject prefab = Engine.NewPrefab("MythologyPanel");
		prefab.AddComponent<RectTransform>();
		MythologyPanel mp = prefab.AddComponent<MythologyPanel>();
		mp.scrollInput = prefab.AddComponent<ScrollBarInputReader>();
		mp.mythText = prefab.AddComponent<Text>();
		mp.deedsText = new GameObject("Deeds").AddComponent<Text>();
		mp.deedsText.transform.SetParent(prefab.transform);
		mp.startingTraitControllers = new List<TraitController>();
		mp.currentTraitControllers = new List<TraitController>();
		for (int i = 0; i < 4; i++)
		{
			GameObject slot = new GameObject("Slot" + i);
			slot.transform.SetParent(prefab.transform);
			slot.AddComponent<CanvasGroup>();
			TraitController tc = slot.AddComponent<TraitController>();
			tc.traitIcon = slot.AddComponent<Image>();
			tc.traitName = slot.AddComponent<Text>();
			(i < 3 ? mp.startingTraitControllers : mp.currentTraitControllers).Add(tc);
		}
		mp.animatedButtons.Add(prefab.AddComponent<AnimatedButton>());
		prefab.AddComponent<Animator>();
		UIManager.Instance.mythologyPanelPrefab = prefab;

		UIManager.ShowMythologyPanel(p);

		MythologyPanel shown = UIManager.Instance.GetComponentInChildren<MythologyPanel>();
		Assert.Same(ResourceLoader.Instance.traitSprites["braveIcon"], shown.startingTraitControllers[0].traitIcon.sprite);
		Assert.Same(ResourceLoader.Instance.traitSprites["kindIcon"], shown.startingTraitControllers[1].traitIcon.sprite);
		Assert.False(shown.startingTraitControllers[2].gameObject.activeSelf);
		Assert.Same(ResourceLoader.Instance.traitSprites["wiseIcon"], shown.currentTraitControllers[0].traitIcon.sprite);
	}

	[Fact]
	public void ATribeTurnOpensItsPanel()
	{
		PlayerData p = Join("st-tribe");
		GameObject map = Engine.NewPrefab("TribeMap");
		TribeMap tm = map.AddComponent<TribeMap>();
		tm.uiPlots = new List<TribeUIPlot>();
		tm.defaultPlot = map.AddComponent<TribeUIPlot>();
		tm.defaultPlot.enabledPopUp = new GameObject("Popup").AddComponent<TribeUIPopup>();
		tm.defaultPlot.enabledPopUp.transform.SetParent(map.transform);
		TribeData td = ScriptableObject.CreateInstance<TribeData>();
		td.plots = new List<TribePlot>();
		td.food = 10;
		td.respect = 2;
		td.tribeMap = map;
		new GameObject("TribeManager").AddComponent<TribeManager>().tribeData = td;
		AtPlayer<TribeManagementObject>(p, "TribeFire").gameObject.SetActive(true);
		Engine.RunFrames(3);

		FrontEndStoryTests.Press(KeyCode.E);

		TribeManagementPanel panel = UIManager.Instance.GetComponentInChildren<TribeManagementPanel>();
		Assert.NotNull(panel);
		Assert.Same(panel, UIManager.Instance.CurrentPanel);
		Assert.NotNull(panel.tribeMapPanel.GetComponentInChildren<TribeMap>());
		Assert.Equal(0.5f, panel.tribeResourcePanel.foodBar.transform.localScale.x);
		Assert.True(panel.tribeResourcePanel.respectImages[2].gameObject.activeSelf);
		Assert.False(panel.tribeResourcePanel.respectImages[3].gameObject.activeSelf);
	}

	[Fact]
	public void ALegacyNpcDialoguesChoiceLeadsToItsNextNodeAndItsEndClosesTheBox()
	{
		PlayerData p = Join("st-legacy");
		string dir = Path.Combine(Application.dataPath, "ModData", "Dialogues");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "elder.txt"), "{\"firstNode\":{\"description\":\"Stay a while?\",\"choices\":["
			+ "{\"choiceName\":\"Yes\",\"node\":{\"description\":\"Then rest.\",\"eventFlagKey\":\"rested\",\"eventFlagValue\":1,\"choices\":[]}},"
			+ "{\"choiceName\":\"No\",\"node\":{\"description\":\"Farewell.\",\"choices\":[]}}]}}");
		new GameObject("DialogueManager").AddComponent<DialogueManager>();
		DialogueNPC npc = AtPlayer<DialogueNPC>(p, "Elder");
		npc.npcData = new NPCData { npcName = "Elder", moods = new List<NPCMoodPair>(),
			dialogueConditions = new List<DialogueCondition> { new DialogueCondition { dialogueAssetName = "elder" } } };
		npc.gameObject.SetActive(true);
		Engine.RunFrames(3);

		FrontEndStoryTests.Press(KeyCode.E);
		FrontEndStoryTests.RunSeconds(2f);
		DialoguePanel box = UIManager.Instance.dialoguePanel;
		Assert.Equal("Stay a while?", box.descText.text);
		FrontEndStoryTests.Press(KeyCode.E);
		FrontEndStoryTests.RunSeconds(2f);
		Assert.Equal("Then rest.", box.descText.text);
		Assert.Equal(1, EventFlagManager.GetEventFlag("rested"));
		FrontEndStoryTests.Press(KeyCode.E);
		FrontEndStoryTests.RunSeconds(2f);

		Assert.Null(UIManager.Instance.OverlayPanel);
		Assert.Equal(InputAccess.AllowAll, p.controls.inputAccess);
		Assert.False(box.GetComponent<CanvasGroup>().blocksRaycasts);
	}
}
