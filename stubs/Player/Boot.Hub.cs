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
			GameObject newGame = Child(sceneParent, "NewGameStatue");
			newGame.transform.localPosition = new Vector3(1.73f, 0f);
			GameObject newGameText = Child(newGame, "MenuText");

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
			// The hub spot that leads to the title menu's "New Game": a trigger zone with its statue's animator and menu label.
			BoxCollider2D zone = newGame.AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.size = new Vector2(3f, 2f);
			GraveyardTrigger t = newGame.AddComponent<GraveyardTrigger>();
			t.type = GraveyardTrigger.GraveyardTriggerType.SceneLoad;
			t.sceneToLoad = "TitleScreen";
			t.mainMenuTarget = GraveyardManager.GraveyardMenuTarget.NewGame;
			t.interactVerb = "New Game";
			t.constellationAnimator = newGame.AddComponent<Animator>();
			newGameText.AddComponent<Animator>();
			t.mainMenuText = newGameText.AddComponent<AnimatedButton>();

			GameObject canvas = Root("GraveyardCanvas");
			canvas.AddComponent<RectTransform>();
			canvas.AddComponent<Canvas>();
			GameObject title = Child(canvas, "TitlePanel", true);
			GameObject arena = Child(canvas, "ArenaPanel", true);
			GameObject current = Child(arena, "CurrentScore", true);
			GameObject best = Child(arena, "HighestScore", true);
			GameObject press = Child(canvas, "PressStartPanel", true);
			press.SetActive(false);
			canvas.AddComponent<GraveyardCanvas>();
			title.AddComponent<Animator>();

			manager.AddComponent<BoxCollider2D>().isTrigger = true;
			GraveyardManager gy = manager.AddComponent<GraveyardManager>();
			gy.startPosition = start.transform;
			gy.reviveFXPrefab = ReviveFXPrefab();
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

			GameObject cam = BuildCamera();
			sceneParent.SetActive(true);
			canvas.SetActive(true);
			cam.SetActive(true);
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
	}
}
