// The start: the game's test scenes, opened first with `--scene NAME` as the editor opens one (CombatTest, AdventureMapTest,
// WorldMapTest, CompressTest, NewMythGenTest, InputTester, NetworkTests, SteamTests), each with the objects and inspector
// values its script reads. No game logic lives here.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PlayerHost
{
	public static partial class Boot
	{
		static partial void InstallTestScenes()
		{
			SceneManager.sceneBuilders["CombatTest"] = BuildCombatTest;
			SceneManager.sceneBuilders["AdventureMapTest"] = BuildAdventureMapTest;
			SceneManager.sceneBuilders["WorldMapTest"] = BuildWorldMapTest;
			SceneManager.sceneBuilders["CompressTest"] = () => Root("CompressTest").AddComponent<CompressTest>().gameObject.SetActive(true);
			SceneManager.sceneBuilders["NewMythGenTest"] = BuildNewMythGenTest;
			SceneManager.sceneBuilders["InputTester"] = BuildInputTester;
			SceneManager.sceneBuilders["NetworkTests"] = () => Root("NetworkTests").AddComponent<NetworkTests>().gameObject.SetActive(true);
			SceneManager.sceneBuilders["SteamTests"] = () => Root("SteamTests").AddComponent<SteamTests>().gameObject.SetActive(true);
		}

		// The game manager's object and the camera, as a test scene holds them (loaded again, the game manager kept from the first
		// load drops the scene's own). The resource loader looks for the scene's map generator when it wakes.
		static void TestSceneGameManager()
		{
			BuildCamera().SetActive(true);
			BuildGameManager().SetActive(true);
		}

		// ---- scene "CombatTest": a level holding the combat test manager, its encounters (groups of the desert's enemies), its
		// Esc menu of one button an encounter, and a reset button ----
		static void BuildCombatTest()
		{
			GameObject sceneParent = SceneRoot(out GameObject mapGen);
			AstarPath astar = mapGen.AddComponent<AstarPath>();
			astar.astarData.graphs = new NavGraph[] { new GridGraph { nodeSize = 0.5f }, new GridGraph { nodeSize = 1f } };
			MapGenerator mg = mapGen.AddComponent<MapGenerator>();
			mg.isAStaticScene = true;
			mg.mapInfo = StaticMapInfo("CombatTest", "desert", "CampDesert");
			Child(sceneParent, "EnemyAIManager").AddComponent<EnemyAIManager>();
			Child(sceneParent, "SpawnPoint").tag = "SpawnPoint";
			CombatTestManager ctm = Child(sceneParent, "CombatTestManager").AddComponent<CombatTestManager>();
			ctm.encounters = new List<GameObject> { Encounter("TwoEnemies", 2), Encounter("FourEnemies", 4) };
			GameObject canvas = Child(sceneParent, "CombatTestCanvas", true);
			canvas.AddComponent<Canvas>();
			ctm.encounterSelectionMenu = Child(canvas, "EncounterSelectionMenu", true);
			for (int i = 0; i < ctm.encounters.Count; i++)
			{
				int index = i;
				TestButton(ctm.encounterSelectionMenu, "Encounter" + i).onClick.AddListener(() => ctm.ShowEncounter(index));
			}
			ctm.resetButton = TestButton(canvas, "ResetButton").gameObject;
			ctm.resetButton.GetComponent<Button>().onClick.AddListener(ctm.Reset);
			sceneParent.SetActive(true);
			TestSceneGameManager();
			// The scene root's script starts after the game manager, which turns on the player manager that it looks for.
			sceneParent.AddComponent<SceneParent>();
		}

		static Button TestButton(GameObject parent, string name)
		{
			GameObject b = Child(parent, name, true);
			b.AddComponent<Image>();
			Child(b, "Text", true).AddComponent<Text>().text = name;
			return b.AddComponent<Button>();
		}

		// An encounter: enemies in a ring around its centre.
		static GameObject Encounter(string name, int count)
		{
			GameObject e = Engine.NewPrefab(name);
			for (int i = 0; i < count; i++)
			{
				GameObject enemy = EnemyPrefab("desert");
				enemy.transform.SetParent(e.transform, false);
				enemy.transform.localPosition = Quaternion.Euler(0f, 0f, 360f * i / count) * new Vector3(3f, 0f);
			}
			return e;
		}

		// ---- scene "AdventureMapTest": the map generator with its A* grids, the resource loader, the camera and the dummy player
		// that walks each generated map from its spawn point to its way out ----
		static void BuildAdventureMapTest()
		{
			GameObject sceneRoot = Root("SceneParent");
			GameObject gen = Child(sceneRoot, "MapGenerator");
			gen.tag = "MapGenerator";
			Child(sceneRoot, "EnemyAIManager").AddComponent<EnemyAIManager>();
			AstarPath astar = gen.AddComponent<AstarPath>();
			astar.astarData.graphs = new NavGraph[] { new GridGraph { nodeSize = 0.5f }, new GridGraph { nodeSize = 1f } };
			GameObject g = Root("AdventureMapTest");
			AdventureMapTest amt = g.AddComponent<AdventureMapTest>();
			amt.mode = TestingMode.Trials;
			amt.testCount = 1;
			amt.mapGenerator = gen.AddComponent<MapGenerator>();
			amt.mapGenerator.testingMode = true;
			sceneRoot.SetActive(true);
			TestSceneGameManager();
			amt.resourceLoader = ResourceLoader.Instance;
			amt.mapInfo = Resources.Load<MapInfo>("MapInfo/DevTestMapInfo");
			amt.mapInfosToTest = new List<MapInfo> { amt.mapInfo, Resources.Load<MapInfo>("MapInfo/DesertMapInfo") };
			amt.dummyPlayerPrefab = DummyPlayerPrefab();
			g.SetActive(true);
		}

		static GameObject DummyPlayerPrefab()
		{
			GameObject d = Engine.NewPrefab("DummyPlayer");
			d.layer = LayerMask.NameToLayer("Player");
			d.AddComponent<SpriteRenderer>();
			d.AddComponent<Rigidbody2D>();
			d.AddComponent<CircleCollider2D>().radius = 0.3f;
			d.AddComponent<Animator>();
			d.AddComponent<BaseStatsManager>();
			d.AddComponent<Seeker>();
			d.AddComponent<DummyPlayer>();
			return d;
		}

		// ---- scene "WorldMapTest": the world map panel (the canvas's prefab) generated for a number of seeds ----
		static void BuildWorldMapTest()
		{
			// The scene's map generator is there only for the resource loader to find; it has no map to build.
			GameObject sceneParent = SceneRoot(out GameObject mapGen);
			MapGenerator mg = mapGen.AddComponent<MapGenerator>();
			mg.isAStaticScene = true;
			mg.enabled = false;
			sceneParent.SetActive(true);
			TestSceneGameManager();
			GameObject canvas = CanvasRoot("WorldMapTestCanvas");
			WorldMapTest wmt = canvas.AddComponent<WorldMapTest>();
			wmt.worldMapManagerPrefab = CanvasPrefab().GetComponent<UIManager>().worldMapPanelPrefab;
			wmt.deleteGeneratedMaps = true;
			wmt.testCount = 10;
			wmt.seedsToTest = new List<int>();
			canvas.SetActive(true);
		}

		// ---- scene "NewMythGenTest": a ruleset whose first rule asks for the default myth ----
		static void BuildNewMythGenTest()
		{
			GameObject g = Root("NewMythGenTest");
			NewMythGenRuleset rules = ScriptableObject.CreateInstance<NewMythGenRuleset>();
			NewMythGenRule rule = new NewMythGenRule { name = "Default" };
			rule.conditions.Add(new RuleTraitPair { rule = RuleType.Default });
			rules.rules.Add(rule);
			g.AddComponent<NewMythGenTest>().rule = rules;
			g.SetActive(true);
		}

		// ---- scene "InputTester": the input manager and the tester, whose animator plays each queued action ----
		static void BuildInputTester()
		{
			GameObject input = Object.Instantiate(RewiredPrefab());
			GameObject g = Root("InputTester");
			Animator a = g.AddComponent<Animator>();
			a.runtimeAnimatorController = Clips(Clip("Attack", 0.25f), Clip("Skill", 0.25f), Clip("Defend", 0.25f));
			g.AddComponent<InputTester>().actionList = new List<ActionData>();
			input.SetActive(true);
			g.SetActive(true);
		}
	}
}
