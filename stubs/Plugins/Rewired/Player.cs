// Stand-in for Rewired's Player (one logical player: actions read from its enabled maps), written for this build: see README.
// Keyboard and mouse are shared devices: an enabled keyboard or mouse map gives input whether or not the device is assigned.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		internal readonly List<ControllerMap> mapList = new List<ControllerMap>();
		internal readonly bool isSystem;
		public int id { get; }
		public string name { get; }
		public ControllerHelper controllers { get; }

		internal Player(int id, string name, bool isSystem)
		{
			this.id = id; this.name = name; this.isSystem = isSystem;
			controllers = new ControllerHelper(this);
		}

		IEnumerable<ActionElementMap> Elements(string action)
		{
			int actionId = ReInput.ActionId(action);
			return mapList.Where(m => m.enabled).SelectMany(m => m.list).Where(e => e.actionId == actionId);
		}

		public bool GetButton(string actionName) => Elements(actionName).Any(e => e.axisContribution == Pole.Positive && e.Now);
		public bool GetButtonDown(string actionName) { Edges(actionName, out bool now, out bool prev); return now && !prev; }
		public bool GetButtonUp(string actionName) { Edges(actionName, out bool now, out bool prev); return prev && !now; }
		void Edges(string action, out bool now, out bool prev)
		{
			now = prev = false;
			foreach (ActionElementMap e in Elements(action).Where(e => e.axisContribution == Pole.Positive)) { now |= e.Now; prev |= e.Prev; }
		}

		public float GetAxisRaw(string actionName)
		{
			float v = 0f;
			if (Elements(actionName).Any(e => e.axisContribution == Pole.Positive && e.Now)) v += 1f;
			if (Elements(actionName).Any(e => e.axisContribution == Pole.Negative && e.Now)) v -= 1f;
			return v;
		}
		/// <summary>
		/// Same as GetAxisRaw in this stub, unlike Rewired, which applies the action's sensitivity
		/// and smoothing, so the value steps straight between -1, 0 and 1.
		/// </summary>
		public float GetAxis(string actionName) => GetAxisRaw(actionName);

		public IList<InputActionSourceData> GetCurrentInputSources(string actionName) =>
			Elements(actionName).Where(e => e.Now).Select(e => new InputActionSourceData(e)).ToList();
		public bool IsCurrentInputSource(string actionName, ControllerType controllerType) =>
			Elements(actionName).Any(e => e.Now && e.controllerMap.controllerType == controllerType);

		public sealed class ControllerHelper
		{
			readonly List<Controller> assigned = new List<Controller>();
			public MapHelper maps { get; }
			internal ControllerHelper(Player player) { maps = new MapHelper(player); }

			public bool hasMouse
			{
				get => assigned.Contains(ReInput.controllers.Mouse);
				set { if (value) AddController(ReInput.controllers.Mouse, false); else RemoveController(ReInput.controllers.Mouse); }
			}
			public Mouse Mouse => ReInput.controllers.Mouse;
			public Keyboard Keyboard => ReInput.controllers.Keyboard;
			/// <summary>
			/// Always empty here, since no Joystick is ever created, so none can be assigned.
			/// </summary>
			public IList<Joystick> Joysticks => assigned.OfType<Joystick>().ToList();
			public bool ContainsController(Controller controller) => assigned.Contains(controller);
			public bool RemoveController(Controller controller) => assigned.Remove(controller);
			public void ClearAllControllers() => assigned.Clear();
			public void AddController(Controller controller, bool removeFromOtherPlayers)
			{
				if (controller == null) return;
				if (removeFromOtherPlayers) ReInput.controllers.RemoveControllerFromAllPlayers(controller, true);
				if (!assigned.Contains(controller)) assigned.Add(controller);
			}

			public sealed class MapHelper
			{
				readonly Player player;
				internal MapHelper(Player player) { this.player = player; }
				List<ControllerMap> Maps => player.mapList;

				public IEnumerable<ControllerMap> GetAllMaps() => Maps.ToArray();
				public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType) => Maps.Where(m => m.controllerType == controllerType).ToArray();
				public IEnumerable<ControllerMap> GetMaps(ControllerType controllerType, int controllerId) =>
					Maps.Where(m => m.controllerType == controllerType && m.controllerId == controllerId).ToArray();
				public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) =>
					Maps.FirstOrDefault(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);
				public void SetAllMapsEnabled(bool state) { foreach (ControllerMap m in Maps) m.enabled = state; }
				public void SetAllMapsEnabled(bool state, ControllerType controllerType) { foreach (ControllerMap m in GetAllMaps(controllerType)) m.enabled = state; }
				public void LoadDefaultMaps(ControllerType controllerType) { foreach (ControllerMap m in GetAllMaps(controllerType)) m.LoadDefault(); }
			}
		}
	}
}
