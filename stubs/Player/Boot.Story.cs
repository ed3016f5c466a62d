// The start: the story parts of the UI canvas prefab, as the editor's prefab would hold them: each stat panel's
// new-trait card, the tribe-management panel prefab and the dialogue graphs' manager. No game logic lives here.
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
			// Every dialogue's close (UIManager.OnDialogueCloseAnimationFinished) reads NewDialogueManager.instance, also when
			// no dialogue graph has run yet: the canvas holds the manager from the start, on a child of its own (a second canvas's
			// manager destroys its own object, not that canvas).
			Child(canvas, "NewDialogueManager").AddComponent<NewDialogueManager>();
		}

		// The tribe turn's panel: the map panel with four player icons, the resource bars with ten respect marks, and the
		// results window with four hero images.
		static GameObject TribeManagementPanelPrefab()
		{
			GameObject p = UiPrefab("TribeManagementPanel");
			TribeManagementPanel panel = p.AddComponent<TribeManagementPanel>();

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
			return p;
		}
	}
}
