// The start: the story parts of the UI canvas prefab, as the editor's prefab would hold them: each stat panel's
// new-trait card, the tribe-management and mythology panel prefabs and the dialogue graphs' manager; and the story parts
// of the hand-made levels: the mod NPC spawner and, in a home town, the tribe's buildings, manager and fire. No game logic
// lives here.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerHost
{
	public static partial class Boot
	{
		static partial void AddStoryCanvasParts(GameObject canvas, UIManager ui)
		{
			foreach (StatPanel sp in ui.statPanels)
			{
				GameObject card = Child(sp.gameObject, "NewTraitPanel", true);
				sp.newTraitPanel = card.AddComponent<Animator>();
				sp.newTraitPanel.runtimeAnimatorController = Clips(Clip("ShowTrait", 3f));
				sp.traitIcon = Child(card, "TraitIcon", true).AddComponent<Image>();
				sp.traitName = Child(card, "TraitName", true).AddComponent<Text>();
			}
			ui.tribeManagementPanelPrefab = TribeManagementPanelPrefab();
			ui.mythologyPanelPrefab = MythologyPanelPrefab();
			// Every dialogue's close (UIManager.OnDialogueCloseAnimationFinished) reads NewDialogueManager.instance, also when
			// no dialogue graph has run yet: the canvas holds the manager from the start, on a child of its own (a second canvas's
			// manager destroys its own object, not that canvas).
			Child(canvas, "NewDialogueManager").AddComponent<NewDialogueManager>();
		}

		// The tribe turn's panel: the map panel with four player icons, the resource bars with ten respect marks, and the
		// results window with four hero images and its Continue button.
		static GameObject TribeManagementPanelPrefab()
		{
			GameObject p = UiPrefab("TribeManagementPanel");
			TribeManagementPanel panel = p.AddComponent<TribeManagementPanel>();
			panel.allowManualWindowClose = false;  // the turn is played to its results, as the home-town vote is

			GameObject map = Child(p, "TribeMapPanel", true);
			panel.tribeMapPanel = map.AddComponent<TribeMapPanel>();
			for (int i = 0; i < 4; i++)
			{
				GameObject icon = Child(map, "PlayerIcon" + (i + 1), true);
				icon.AddComponent<Animator>();
				PlayerIcon pi = icon.AddComponent<PlayerIcon>();
				pi.numberImage = Child(icon, "Number", true).AddComponent<Image>();
				pi.numberText = Child(icon, "NumberText", true).AddComponent<Text>();
				panel.tribeMapPanel.playerIcons[i] = pi;
			}
			// A player's choice is a plot of the home tribe (TribeManager.ProcessTurn): one button a plot.
			AnimatedButton well = MenuButton<AnimatedButton>(map, "WellButton"), shrine = MenuButton<AnimatedButton>(map, "ShrineButton");
			well.panel = shrine.panel = panel;
			Column(panel.animatedButtons, well, shrine);

			GameObject resources = Child(p, "TribeResourcePanel", true);
			TribeResourcePanel rp = panel.tribeResourcePanel = resources.AddComponent<TribeResourcePanel>();
			rp.foodBar = Child(resources, "FoodBar", true).AddComponent<Image>();
			rp.prosperityBar = Child(resources, "ProsperityBar", true).AddComponent<Image>();
			rp.healthBar = Child(resources, "HealthBar", true).AddComponent<Image>();
			rp.faithBar = Child(resources, "FaithBar", true).AddComponent<Image>();
			for (int i = 0; i < 10; i++)
				rp.respectImages.Add(Child(resources, "Respect" + (i + 1), true).AddComponent<Image>());

			GameObject results = Child(p, "TribeResultsPanel", true);
			TribeResultsPanel rs = panel.tribeResultsPanel = results.AddComponent<TribeResultsPanel>();
			rs.text = Child(results, "Text", true).AddComponent<Text>();
			GameObject heroes = Child(results, "HeroImages", true);
			rs.heroImagesParent = heroes.GetComponent<RectTransform>();
			for (int i = 0; i < 4; i++)
			{
				GameObject hero = Child(heroes, "Hero" + (i + 1), true);
				hero.AddComponent<Animator>();
				rs.heroImages.Add(hero.AddComponent<Image>());
			}
			rs.resultStartWindow = Child(results, "ResultStartWindow", true);
			// Its Continue button ends the tribe turn: the panel closes and the party plays on.
			Button(rs.resultStartWindow, "Continue").onClick.AddListener(() => TribeManager.Instance.EndTribeManagement());
			return p;
		}

		// The hero's myth: its text, the deeds, three starting and three current trait slots, the scroll reader and the close
		// button (button 0).
		static GameObject MythologyPanelPrefab()
		{
			GameObject p = UiPrefab("MythologyPanel");
			p.AddComponent<Animator>();
			MythologyPanel mp = p.AddComponent<MythologyPanel>();
			mp.scrollInput = p.AddComponent<ScrollBarInputReader>();
			GameObject content = Child(p, "Content", true);
			mp.scrollInput.content = content.GetComponent<RectTransform>();
			mp.mythText = Child(content, "MythText", true).AddComponent<Text>();
			mp.deedsText = Child(content, "DeedsText", true).AddComponent<Text>();
			mp.startingTraitControllers = new List<TraitController>();
			mp.currentTraitControllers = new List<TraitController>();
			for (int i = 0; i < 6; i++)
			{
				GameObject slot = Child(p, (i < 3 ? "StartingTrait" : "CurrentTrait") + (i % 3 + 1), true);
				slot.AddComponent<CanvasGroup>();
				TraitController tc = slot.AddComponent<TraitController>();
				tc.traitIcon = slot.AddComponent<Image>();
				tc.traitName = Child(slot, "Name", true).AddComponent<Text>();
				(i < 3 ? mp.startingTraitControllers : mp.currentTraitControllers).Add(tc);
			}
			AnimatedButton close = MenuButton<AnimatedButton>(p, "CloseButton");
			close.panel = mp;
			mp.animatedButtons.Add(close);
			mp.buttonSelectedOnEnable = close.gameObject;
			return p;
		}

		// The prefab of a mod's NPC that NPCSpawner clones for each file of <Data>/ModData/NPCs.
		static GameObject npcPrefab;

		static GameObject NpcPrefab()
		{
			if (npcPrefab != null) return npcPrefab;
			npcPrefab = Engine.NewPrefab("DialogueNPC");
			npcPrefab.AddComponent<SpriteRenderer>();
			BoxCollider2D zone = npcPrefab.AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.size = new Vector2(2f, 2f);
			npcPrefab.AddComponent<DialogueNPC>().interactVerb = "Talk";
			return npcPrefab;
		}

		// A tribe structure's building: its blank picture and the place where its workers are shown (TribeWorkAnim).
		static partial void InstallStory()
		{
			foreach (string name in new[] { "Well", "Shrine" })
			{
				GameObject b = Engine.NewPrefab(name);
				b.AddComponent<SpriteRenderer>();
				Child(b, "TribeWorkAnim").AddComponent<TribeWorkAnimController>();
				Resources.Register("Tribe/" + name, b);
			}
		}

		// A hand-made level holds the mod NPC spawner and the legacy dialogues' manager; a home town (the intro levels) also
		// holds the tribe's buildings, its manager and the fire right of the spawn point where the tribe turn starts.
		static partial void AddStoryLevelParts(MapInfo info, GameObject sceneParent)
		{
			Child(sceneParent, "DialogueManager").AddComponent<DialogueManager>();
			Child(sceneParent, "NPCSpawner").AddComponent<NPCSpawner>().npcPrefab = NpcPrefab();
			if (!info.name.EndsWith("IntroMapInfo")) return;
			Child(sceneParent, "Buildings");
			Child(sceneParent, "TribeManager").AddComponent<TribeManager>().tribeDefaultData = HomeTribe();
			GameObject fire = Child(sceneParent, "TribeFire");
			fire.transform.localPosition = new Vector3(2f, 0f);
			fire.AddComponent<SpriteRenderer>();
			BoxCollider2D zone = fire.AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.size = new Vector2(2f, 2f);
			fire.AddComponent<TribeManagementObject>().interactVerb = "Tribe";
		}

		// The home tribe: its resources and two plots, the well and the shrine (structures in Resources/TribeEvents/Structures).
		static TribeData HomeTribe()
		{
			TribeData td = ScriptableObject.CreateInstance<TribeData>();
			td.name = "HomeTribe";
			td.food = td.health = 10;
			td.wealth = td.faith = 5;
			td.respect = 2;
			td.choiceEvents = new List<TribeChoice>();
			td.plots = new List<TribePlot>();
			GameObject map = UiPrefab("TribeMap");
			TribeMap tm = map.AddComponent<TribeMap>();
			tm.uiPlots = new List<TribeUIPlot>();
			string[] names = { "Well", "Shrine" };
			for (int i = 0; i <= names.Length; i++)
			{
				TribeUIPlot plot = Child(map, i < names.Length ? names[i] + "Plot" : "DefaultPlot", true).AddComponent<TribeUIPlot>();
				GameObject s = Child(plot.gameObject, "Structure", true);
				s.AddComponent<Image>();
				plot.structures = new[] { s.AddComponent<TribeUIStructure>() };
				TribeUIPopup popUp = Child(plot.gameObject, "PopUp", true).AddComponent<TribeUIPopup>();
				popUp.actionText = Child(popUp.gameObject, "Action", true).AddComponent<Text>();
				popUp.structureText = Child(popUp.gameObject, "Structure", true).AddComponent<Text>();
				popUp.bonusText = Child(popUp.gameObject, "Bonus", true).AddComponent<Text>();
				plot.popUps = new[] { popUp };
				if (i == names.Length)
				{
					tm.defaultPlot = plot;
					plot.enabledPopUp = popUp;
					break;
				}
				tm.uiPlots.Add(plot);
				TribePlot tp = new TribePlot { label = names[i], pos = new Vector3(i * 8f - 4f, 2f) };
				tp.structures.Add(Resources.Load<TribeStructure>("TribeEvents/Structures/" + names[i]));
				td.plots.Add(tp);
			}
			td.tribeMap = map;
			return td;
		}
	}
}
