// Stand-in for Rewired's ReInput (the input library's entry point), written for this build: see README.
// Lazily built from Resources/Rewired/DefaultMaps.json on first use (before any InputManager exists, as the game needs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		static bool ready;
		static PlayerHelper playerHelper;
		static ControllerHelper controllerHelper;
		static MappingHelper mappingHelper;
		static UserDataStore dataStore;
		internal static readonly List<InputAction> actions = new List<InputAction>();
		internal static readonly List<Player> allPlayers = new List<Player>();

		/// <summary>
		/// Neither event is ever raised in this stub, unlike Rewired, which raises them when a
		/// controller connects or disconnects.
		/// </summary>
		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		public static PlayerHelper players { get { Initialize(); return playerHelper; } }
		public static ControllerHelper controllers { get { Initialize(); return controllerHelper; } }
		public static MappingHelper mapping { get { Initialize(); return mappingHelper; } }
		public static UserDataStore userDataStore { get { Initialize(); return dataStore; } }

		internal static int ActionId(string name)
		{
			InputAction a = actions.Find(x => x.name == name);
			return a == null ? -1 : a.id;
		}

		internal static void Initialize()
		{
			if (ready) return;
			ready = true;
			controllerHelper = new ControllerHelper();
			mappingHelper = new MappingHelper();
			dataStore = new UserDataStore();
			var templates = new Dictionary<string, ControllerMap>();
			TextAsset asset = Resources.Load<TextAsset>("Rewired/DefaultMaps");
			if (asset == null) Debug.LogError("Rewired: Resources/Rewired/DefaultMaps.json not found");
			else
			{
				JsonElement root = JsonDocument.Parse(asset.text).RootElement;
				var categories = new List<string>();
				foreach (JsonProperty cat in root.GetProperty("actions").EnumerateObject())
				{
					categories.Add(cat.Name);
					foreach (JsonElement a in cat.Value.EnumerateArray()) actions.Add(new InputAction(actions.Count, a.GetString(), categories.Count - 1));
				}
				foreach (JsonElement m in root.GetProperty("maps").EnumerateArray())
				{
					var type = Enum.Parse<ControllerType>(m.GetProperty("controller").GetString());
					var map = new ControllerMap(m.GetProperty("name").GetString(), type, Math.Max(0, categories.IndexOf(m.GetProperty("category").GetString())), m.GetProperty("layout").GetInt32(), null);
					foreach (JsonProperty b in m.GetProperty("bindings").EnumerateObject())
						foreach (JsonElement k in b.Value.EnumerateArray())
						{
							string key = k.GetString();
							bool neg = key.StartsWith("-");
							map.Add(ActionId(b.Name), Enum.Parse<KeyCode>(neg ? key.Substring(1) : key), neg ? Pole.Negative : Pole.Positive);
						}
					templates[map.name] = map;
				}
				foreach (JsonElement p in root.GetProperty("players").EnumerateArray())
				{
					var player = new Player(p.GetProperty("id").GetInt32(), p.GetProperty("name").GetString(),
						p.TryGetProperty("system", out JsonElement s) && s.GetBoolean());
					var enabled = p.GetProperty("enabled").EnumerateArray().Select(e => e.GetString()).ToList();
					foreach (JsonElement n in p.GetProperty("maps").EnumerateArray())
					{
						ControllerMap t = templates[n.GetString()];
						var map = new ControllerMap(t.name, t.controllerType, t.categoryId, t.layoutId, t) { enabled = enabled.Contains(t.name) };
						player.mapList.Add(map);
						if (map.enabled) player.controllers.AddController(controllerHelper.GetController(map.controllerType, 0), false);
					}
					allPlayers.Add(player);
				}
			}
			playerHelper = new PlayerHelper();
			dataStore.Load();
		}

		public sealed class PlayerHelper
		{
			readonly List<Player> players = allPlayers.Where(p => !p.isSystem).ToList();
			public int playerCount => players.Count;
			public Player SystemPlayer => allPlayers.Find(p => p.isSystem);
			public Player GetSystemPlayer() => SystemPlayer;
			public Player GetPlayer(int playerId) => allPlayers.Find(p => p.id == playerId);
		}

		public sealed class ControllerHelper
		{
			readonly Keyboard keyboard = new Keyboard();
			readonly Mouse mouse = new Mouse();
			readonly List<Joystick> joysticks = new List<Joystick>();
			public Keyboard Keyboard => keyboard;
			public Mouse Mouse => mouse;
			public IEnumerable<Controller> Controllers => new Controller[] { keyboard, mouse }.Concat(joysticks).ToArray();
			public Controller GetController(ControllerType type, int controllerId) => Controllers.FirstOrDefault(c => c.type == type && c.id == controllerId);
			/// <summary>
			/// Always empty here, since no joystick is ever added to the list.
			/// </summary>
			public string[] GetJoystickNames() => joysticks.Select(j => j.name).ToArray();
			public void RemoveControllerFromAllPlayers(Controller controller, bool includeSystemPlayer)
			{
				foreach (Player p in allPlayers)
					if (includeSystemPlayer || !p.isSystem) p.controllers.RemoveController(controller);
			}
		}

		public sealed class MappingHelper
		{
			public InputAction GetAction(int actionId) => actions.Find(a => a.id == actionId);
			public InputAction GetAction(string actionName) => actions.Find(a => a.name == actionName);
		}
	}
}
