// The start: the scenes "Graveyard" (the hub) and "TitleScreen", as the editor's scenes would hold them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PlayerHost
{
	public static partial class Boot
	{
		// ---- scene "Graveyard" ----
		public static void BuildGraveyard()
		{
			GameObject sceneParent = Root("SceneParent");
			sceneParent.tag = "SceneParent";
			GameObject mapGen = Child(sceneParent, "MapGenerator");
			mapGen.tag = "MapGenerator";
			GameObject manager = Child(sceneParent, "GraveyardManager");
			GameObject start = Child(manager, "StartPosition");
			start.transform.localPosition = new Vector3(1.73f, -3.2f);
			GameObject ground = Child(sceneParent, "Ground");
			GameObject roa = Child(sceneParent, "Roa");
			GameObject dream = Child(sceneParent, "DreamVillageTrigger");

			MapGenerator mg = mapGen.AddComponent<MapGenerator>();
			mg.isAStaticScene = true;
			MapInfo info = ScriptableObject.CreateInstance<MapInfo>();
			info.name = "GraveyardMapInfo";
			info.chunkThemeTag = "graveyard";
			info.campScene = "CampDesert";
			mg.mapInfo = info;
			sceneParent.AddComponent<SceneParent>();
			ground.AddComponent<BoxCollider2D>();
			dream.AddComponent<BoxCollider2D>().isTrigger = true;
			// The hub's spots: the title menu's Load Game, New Game and Online, the options, the exit, and a hero's revive statue.
			Spot(sceneParent, "LoadGameStatue", -1.27f, 0f, GraveyardTrigger.GraveyardTriggerType.SceneLoad, "Load Game", GraveyardManager.GraveyardMenuTarget.LoadGame);
			Spot(sceneParent, "NewGameStatue", 1.73f, 0f, GraveyardTrigger.GraveyardTriggerType.SceneLoad, "New Game", GraveyardManager.GraveyardMenuTarget.NewGame);
			Spot(sceneParent, "OnlineStatue", 4.73f, 0f, GraveyardTrigger.GraveyardTriggerType.SceneLoad, "Online", GraveyardManager.GraveyardMenuTarget.Online);
			Spot(sceneParent, "OptionsStatue", -1.27f, -3.2f, GraveyardTrigger.GraveyardTriggerType.OptionsMenu, "Options");
			Spot(sceneParent, "ExitGameStatue", 4.73f, -3.2f, GraveyardTrigger.GraveyardTriggerType.ExitGame, "Exit Game");
			GraveyardTrigger statue = Spot(sceneParent, "HeroStatue", 1.73f, 3f, GraveyardTrigger.GraveyardTriggerType.HeroRevive, "Revive");
			Constellation constellation = statue.gameObject.AddComponent<Constellation>();
			constellation.metaFlag = MetaFlag.CONSTELLATION_ROSE;
			constellation.hasDynamicData = true;
			constellation.stars = Child(statue.gameObject, "Stars");
			constellation.connections = Child(statue.gameObject, "Connections");
			constellation.connections.AddComponent<Image>();
			constellation.drawing = Child(statue.gameObject, "Drawing");
			constellation.drawing.AddComponent<Image>();

			GameObject canvas = Root("GraveyardCanvas");
			canvas.AddComponent<RectTransform>();
			canvas.AddComponent<Canvas>();
			GameObject title = Child(canvas, "TitlePanel", true);
			GameObject arena = Child(canvas, "ArenaPanel", true);
			GameObject current = Child(arena, "CurrentScore", true);
			GameObject best = Child(arena, "HighestScore", true);
			GameObject press = Child(canvas, "PressStartPanel", true);
			press.SetActive(false);
			canvas.AddComponent<GraveyardCanvas>().heroMythPanelPrefab = HeroMythPanelPrefab();
			title.AddComponent<Animator>();

			// The start zone: leaving (Cancel) works only there.
			BoxCollider2D startZone = manager.AddComponent<BoxCollider2D>();
			startZone.isTrigger = true;
			startZone.offset = start.transform.localPosition;
			GraveyardManager gy = manager.AddComponent<GraveyardManager>();
			gy.startPosition = start.transform;
			gy.reviveFXPrefab = ReviveFXPrefab();
			gy.heroStatuePrefab = HeroStatuePrefab();
			gy.graveyardTitlePanel = title;
			gy.graveyardGroundObject = ground;
			gy.roaObject = roa;
			gy.dreamVillageTrigger = dream;
			gy.ArenaPanel = arena;
			gy.pressStartPanel = press;
			gy.currentArenaScoreText = current.AddComponent<Text>();
			gy.highestArenaScoreText = best.AddComponent<Text>();
			PlayerClassData wisp = ScriptableObject.CreateInstance<PlayerClassData>();
			wisp.name = "WispPlayer";
			wisp.defaultName = "Wisp";
			wisp.prefab = WispPrefab();
			typeof(GraveyardManager).GetField("wispClassData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(gy, wisp);
			gy.roaGreetingFirst = OneLineDialogue("RoaGreetingFirst", "Roa", "Welcome, little wisp.");
			gy.roaGreetingFirstOldFan = OneLineDialogue("RoaGreetingFirstOldFan", "Roa", "Welcome back, little wisp.");
			// The game-end dialogues, by playthroughs and the arena's state.
			gy.roaScriptedDialogues = new NewDialogueGraphInfo[5];
			for (int i = 0; i < 5; i++)
				gy.roaScriptedDialogues[i] = OneLineDialogue("RoaGameEnd" + (i + 1), "Roa", "Another tale is told, little wisp.");

			GameObject cam = BuildCamera();
			sceneParent.SetActive(true);
			canvas.SetActive(true);
			cam.SetActive(true);
		}

		// A hub spot: a trigger zone with its statue's animator and menu label.
		static GraveyardTrigger Spot(GameObject parent, string name, float x, float y, GraveyardTrigger.GraveyardTriggerType type, string verb,
			GraveyardManager.GraveyardMenuTarget target = GraveyardManager.GraveyardMenuTarget.NewGame)
		{
			GameObject g = Child(parent, name);
			g.transform.localPosition = new Vector3(x, y);
			GameObject text = Child(g, "MenuText");
			BoxCollider2D zone = g.AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.size = new Vector2(3f, 2f);
			GraveyardTrigger t = g.AddComponent<GraveyardTrigger>();
			t.type = type;
			t.sceneToLoad = type == GraveyardTrigger.GraveyardTriggerType.SceneLoad ? "TitleScreen" : "";
			t.mainMenuTarget = target;
			t.interactVerb = verb;
			t.constellationAnimator = Child(g, "Constellation").AddComponent<Animator>();
			text.AddComponent<Animator>();
			t.mainMenuText = text.AddComponent<AnimatedButton>();
			return t;
		}

		// The statue a revive spot raises for a hero's constellation.
		static GameObject heroStatuePrefab, heroMythPanelPrefab;

		static GameObject HeroStatuePrefab()
		{
			if (heroStatuePrefab != null) return heroStatuePrefab;
			GameObject g = heroStatuePrefab = Engine.NewPrefab("HeroStatue");
			g.AddComponent<SpriteRenderer>();
			GraveHeroStatue s = g.AddComponent<GraveHeroStatue>();
			s.anim = g.AddComponent<Animator>();
			s.newStatueFX = Child(g, "NewStatueFX");
			s.newStatueFX.AddComponent<ParticleSystem>();
			return g;
		}

		// A constellation's detail view: title, myth text, portrait or icon, two traits, stats, upgrades and the "become hero" button.
		static GameObject HeroMythPanelPrefab()
		{
			if (heroMythPanelPrefab != null) return heroMythPanelPrefab;
			GameObject p = heroMythPanelPrefab = UiPrefab("HeroMythPanel");
			ConstellationDetailViewPanel d = p.AddComponent<ConstellationDetailViewPanel>();
			d.titleText = Child(p, "Title", true).AddComponent<Text>();
			d.mainText = Child(p, "MythText", true).AddComponent<Text>();
			d.PortraitGroup = Child(p, "PortraitGroup", true);
			d.portraitImage = Child(d.PortraitGroup, "Portrait", true).AddComponent<Image>();
			d.IconGroup = Child(p, "IconGroup", true);
			d.IconImage = Child(d.IconGroup, "Icon", true).AddComponent<Image>();
			d.traitControllers = new[] { Child(p, "Trait1", true).AddComponent<TraitController>(), Child(p, "Trait2", true).AddComponent<TraitController>() };
			d.statsPanel = Child(p, "Stats", true).AddComponent<DetailedStatsPanel>();
			d.upgradeDisplay = Child(p, "Upgrades", true).AddComponent<AbilityUpgradeDisplay>();
			GameObject button = Child(p, "BecomeHero", true);
			button.AddComponent<Image>();
			d.becomeHeroButton = button.AddComponent<Button>();
			return p;
		}

		// ---- scene "TitleScreen" ----
		// The title menu brings its own UI canvas and Rewired input manager (the hub's were destroyed by GameManager.Reset_Internal),
		// a camera, the menu buttons (chosen by name) and the class select panel; its class selector columns are not built yet.
		public static void BuildTitleScreen()
		{
			GameObject input = Object.Instantiate(RewiredPrefab());
			GameObject ui = Object.Instantiate(CanvasPrefab());
			GameObject cam = BuildCamera();
			GameObject canvas = Root("TitleCanvas");
			canvas.AddComponent<RectTransform>();
			canvas.AddComponent<Canvas>();
			GameObject title = Child(canvas, "TitlePanel", true);
			title.AddComponent<CanvasGroup>();
			GameObject load = Child(canvas, "LoadPanel", true);
			load.SetActive(false);
			GameObject dev = Child(canvas, "DevMode", true);
			GameObject select = Child(canvas, "ClassSelectPanel", true);
			GameObject waiting = Child(select, "WaitingText", true);
			GameObject countdown = Child(select, "CountdownText", true);
			GameObject info = Child(select, "InfoPanel", true);
			select.SetActive(false);

			TitleManager tm = canvas.AddComponent<TitleManager>();
			canvas.AddComponent<AudioBankManager>();
			tm.titlePanel = title;
			tm.loadPanel = load;
			tm.devMode = dev;
			tm.buttons = new List<AnimatedButton>();
			foreach (string name in new[] { "Load Game", "New Game", "Online", "Options", "Feedback", "Exit Game" })
			{
				GameObject b = Child(title, name, true);
				b.AddComponent<Image>();
				b.AddComponent<Animator>();
				tm.buttons.Add(b.AddComponent<AnimatedButton>());
			}
			for (int i = 0; i < tm.buttons.Count; i++)
			{
				tm.buttons[i].upTarget = i > 0 ? tm.buttons[i - 1] : null;
				tm.buttons[i].downTarget = i + 1 < tm.buttons.Count ? tm.buttons[i + 1] : null;
			}
			tm.newGameButtonAnimator = tm.buttons[1].GetComponent<Animator>();
			ClassSelectPanel csp = select.AddComponent<ClassSelectPanel>();
			csp.tm = tm;
			csp.classSelectors = new ClassSelector[0];
			csp.waitingText = waiting.AddComponent<Text>();
			csp.countdownText = countdown.AddComponent<Text>();
			csp.infoPanel = info;
			csp.blockedNamesText = new TextAsset("");
			tm.csp = csp;
			AddLobby(canvas, tm);

			input.SetActive(true);
			ui.SetActive(true);
			cam.SetActive(true);
			canvas.SetActive(true);
		}

		// ---- the UI canvas's menus ----
		// The pause menu with the level's and the hub's options, which share one key-binding menu, and the message pop-up prefab.
		static partial void AddHubCanvasParts(GameObject canvas, UIManager ui)
		{
			KeyBindingPanel kb = KeyBindingMenu(canvas);
			OptionsPanel options = OptionsMenu(canvas, "OptionsPanel", kb);
			OptionsPanel hubOptions = OptionsMenu(canvas, "GraveyardOptionsPanel", kb);
			Set(kb, "optionsPanel", options);
			Set(kb, "graveyardOptionsPanel", hubOptions);
			GameObject pause = Child(canvas, "PausePanel", true);
			pause.SetActive(false);
			ui.pausePanel = pause.AddComponent<PausePanel>();
			ui.pausePanel.optionsPanel = options;
			ui.pausePanel.graveyardOptionsPanel = hubOptions;
			Column(ui.pausePanel.animatedButtons, MenuButton<AnimatedButton>(pause, "Resume"), MenuButton<AnimatedButton>(pause, "Options"));
			ui.messagePanelPrefab = MessagePanelPrefab();
		}

		static void Set(object o, string field, object value) =>
			o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(o, value);

		static T MenuButton<T>(GameObject parent, string name) where T : AnimatedButton
		{
			GameObject b = Child(parent, name, true);
			b.AddComponent<Image>();
			b.AddComponent<Animator>();
			return b.AddComponent<T>();
		}

		// Adds the buttons to a panel's list, each one's up and down leading to its neighbours.
		static void Column(List<AnimatedButton> list, params AnimatedButton[] buttons)
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].upTarget = i > 0 ? buttons[i - 1] : null;
				buttons[i].downTarget = i + 1 < buttons.Length ? buttons[i + 1] : null;
			}
			list.AddRange(buttons);
		}

		static OptionsPanel OptionsMenu(GameObject canvas, string name, KeyBindingPanel kb)
		{
			GameObject p = Child(canvas, name, true);
			p.SetActive(false);
			OptionsPanel o = p.AddComponent<OptionsPanel>();
			o.keybindingPanel = kb;
			OptionsScrollingSelector Row(string n)
			{
				OptionsScrollingSelector s = MenuButton<OptionsScrollingSelector>(p, n);
				s.optionText = Child(s.gameObject, "Value", true).AddComponent<Text>();
				return s;
			}
			o.masterVolume = Row("MasterVolume");
			o.musicVolume = Row("MusicVolume");
			o.sfxVolume = Row("SFXVolume");
			o.resolution = Row("Resolution");
			o.verticalSync = Row("VerticalSync");
			o.fullScreen = Row("FullScreen");
			o.difficulty = Row("Difficulty");
			o.language = Row("Language");
			o.keybindingButton = MenuButton<AnimatedButton>(p, "KeyBindings");
			o.backButton = MenuButton<AnimatedButton>(p, "Back");
			Column(o.animatedButtons, o.masterVolume, o.musicVolume, o.sfxVolume, o.resolution, o.verticalSync, o.fullScreen, o.difficulty, o.language,
				o.keybindingButton, o.backButton);
			return o;
		}

		// One column per player: its input type, then a row per bindable action (nine, and the keyboard's four move directions).
		static KeyBindingPanel KeyBindingMenu(GameObject canvas)
		{
			GameObject root = Child(canvas, "KeyBindingPanel", true);
			root.SetActive(false);
			KeyBindingPanel kb = root.AddComponent<KeyBindingPanel>();
			kb.bindingBlocker = Child(root, "BindingBlocker", true);
			var players = new KeybindingPlayerPanel[4];
			for (int n = 0; n < 4; n++)
			{
				GameObject pg = Child(root, "Player" + (n + 1), true);
				KeybindingPlayerPanel p = players[n] = pg.AddComponent<KeybindingPlayerPanel>();
				Set(p, "playerNumber", n + 1);
				Set(p, "kbp", kb);
				Set(p, "playerLabel", Child(pg, "Label", true).AddComponent<Text>());
				Set(p, "noControllersObject", Child(pg, "NoControllers", true));
				RectTransform Rt(string name) => Child(pg, name, true).GetComponent<RectTransform>();
				p.playerSelectHighlight = Rt("Highlight");
				p.highlightLeftArrow = Rt("LeftArrow");
				p.highlightRightArrow = Rt("RightArrow");
				p.selectorTransform = Rt("Selector");
				p.selectorBackgroundTransform = Rt("SelectorBackground");
				p.blocker = Rt("Blocker");
				p.scrollParent = Rt("Scroll");
				var rows = new List<AnimatedButton> { MenuButton<OptionsScrollingSelector>(pg, "InputType") };
				for (int i = 0; i < 13; i++)
				{
					OptionsKeybindingSelector sel = MenuButton<OptionsKeybindingSelector>(p.scrollParent.gameObject, "Row" + i);
					sel.labelText = Child(sel.gameObject, "Name", true).AddComponent<Text>();
					sel.keyText = Child(sel.gameObject, "Key", true).AddComponent<Text>();
					p.keybindingSelectors.Add(sel);
					rows.Add(sel);
				}
				Column(p.animatedButtons, rows.ToArray());
			}
			Set(kb, "keybindingPlayerPanels", players);
			return kb;
		}

		// The pop-up: title, text, an OK button and two choice buttons (0..2), four player cursors.
		static GameObject MessagePanelPrefab()
		{
			GameObject p = UiPrefab("MessagePanel");
			MessagePanel m = p.AddComponent<MessagePanel>();
			m.panelObject = Child(p, "Panel", true);
			m.title = Child(m.panelObject, "Title", true).AddComponent<Text>();
			m.description = Child(m.panelObject, "Description", true).AddComponent<Text>();
			m.choiceBg = Child(m.panelObject, "ChoiceBackground", true).AddComponent<Image>();
			var buttons = new List<AnimatedButton>();
			foreach (string n in new[] { "OK", "Yes", "No" })
			{
				AnimatedButton b = MenuButton<AnimatedButton>(m.panelObject, n);
				Child(b.gameObject, "Text", true).AddComponent<Text>().text = n;
				buttons.Add(b);
			}
			Column(m.animatedButtons, buttons[0]);
			Column(m.animatedButtons, buttons[1], buttons[2]);
			for (int i = 0; i < 4; i++)
				m.playerCursors.Add(Child(m.panelObject, "Cursor" + (i + 1), true).AddComponent<Image>());
			m.panelObject.SetActive(false);
			return p;
		}
	}
}
