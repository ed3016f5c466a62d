// Stand-in for Rewired's ControllerMap, ActionElementMap, ElementAssignment and InputAction, written for this build: see README.
// Every element is a key or a mouse button of UnityEngine.Input (a KeyCode).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public sealed class InputAction
	{
		public int id { get; }
		public string name { get; }
		public int categoryId { get; }
		internal InputAction(int id, string name, int categoryId) { this.id = id; this.name = name; this.categoryId = categoryId; }
	}

	public class ControllerMap
	{
		static int nextId;
		internal readonly List<ActionElementMap> list = new List<ActionElementMap>();
		readonly ControllerMap defaults;
		public int id { get; }
		public string name { get; }
		public bool enabled { get; set; }
		public ControllerType controllerType { get; }
		/// <summary>
		/// Fixed at 0 in this stub, unlike Rewired, where it is the id of the controller the map
		/// belongs to.
		/// </summary>
		public int controllerId => 0;
		public int categoryId { get; }
		public int layoutId { get; }

		internal ControllerMap(string name, ControllerType type, int categoryId, int layoutId, ControllerMap defaults)
		{
			id = nextId++; this.name = name; controllerType = type; this.categoryId = categoryId; this.layoutId = layoutId; this.defaults = defaults;
			LoadDefault();
		}

		internal void Add(int actionId, KeyCode key, Pole pole) { if (actionId >= 0) list.Add(new ActionElementMap(this, actionId, key, pole)); }
		internal void LoadDefault()
		{
			if (defaults == null) return;
			list.Clear();
			foreach (ActionElementMap e in defaults.list) Add(e.actionId, e.key, e.axisContribution);
		}

		public IEnumerable<ActionElementMap> AllMaps => list.ToArray();
		public ActionElementMap[] GetElementMapsWithAction(int actionId)
		{
			ActionElementMap[] found = list.Where(e => e.actionId == actionId).ToArray();
			return found.Length == 0 ? null : found;
		}
		public ActionElementMap[] GetElementMapsWithAction(string actionName) => GetElementMapsWithAction(ReInput.ActionId(actionName));
		// Keys and mouse buttons are all button elements.
		public ActionElementMap[] GetButtonMapsWithAction(string actionName) => GetElementMapsWithAction(actionName);
		public bool DeleteElementMap(int elementMapId) => list.RemoveAll(e => e.id == elementMapId) > 0;

		public bool CreateElementMap(ElementAssignment assignment)
		{
			if (ReInput.mapping.GetAction(assignment.actionId) == null) return false;
			KeyCode key;
			if (controllerType == ControllerType.Mouse)
			{
				if (assignment.elementIdentifierId < 0 || assignment.elementIdentifierId > 6) return false;
				key = KeyCode.Mouse0 + assignment.elementIdentifierId;
			}
			else
			{
				key = assignment.keyboardKey != KeyCode.None ? assignment.keyboardKey : (KeyCode)assignment.elementIdentifierId;
				if (key <= KeyCode.None || key >= KeyCode.Mouse0) return false;
			}
			if (assignment.elementMapId >= 0) DeleteElementMap(assignment.elementMapId);
			Add(assignment.actionId, key, assignment.axisRange == AxisRange.Full ? Pole.Positive : assignment.axisContribution);
			return true;
		}
	}

	public sealed class ActionElementMap
	{
		static int nextId;
		internal readonly KeyCode key;
		internal readonly ControllerMap controllerMap;
		public int id { get; }
		public int actionId { get; }
		public Pole axisContribution { get; }
		public int elementIdentifierId { get; }
		public string elementIdentifierName { get; }
		public KeyboardKeyCode keyboardKeyCode { get; }

		internal ActionElementMap(ControllerMap map, int actionId, KeyCode key, Pole pole)
		{
			id = nextId++; controllerMap = map; this.actionId = actionId; this.key = key; axisContribution = pole;
			bool mouse = key >= KeyCode.Mouse0;
			elementIdentifierId = mouse ? key - KeyCode.Mouse0 : (int)key;
			elementIdentifierName = mouse ? Mouse.ButtonName(key - KeyCode.Mouse0) : key.ToString();
			keyboardKeyCode = mouse ? KeyboardKeyCode.None : (KeyboardKeyCode)(int)key;
		}

		// On this frame (held, or pressed and released within the frame) / on the previous frame.
		internal bool Now => Input.GetKey(key) || Input.GetKeyDown(key);
		internal bool Prev => (Input.GetKey(key) || Input.GetKeyUp(key)) && !Input.GetKeyDown(key);
	}

	public struct ElementAssignment
	{
		public int elementMapId;
		public int elementIdentifierId;
		public int actionId;
		public AxisRange axisRange;
		public Pole axisContribution;
		public KeyCode keyboardKey;

		public ElementAssignment(int elementIdentifierId, int actionId, Pole axisContribution)
			: this(elementIdentifierId, KeyCode.None, actionId, AxisRange.Positive, axisContribution) { }
		/// <summary>
		/// The modifier keys are ignored in this stub, unlike Rewired, where a binding can require
		/// them to be held.
		/// </summary>
		public ElementAssignment(KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution)
			: this((int)keyboardKey, keyboardKey, actionId, AxisRange.Positive, axisContribution) { }
		/// <summary>
		/// The invert flag is ignored in this stub, unlike Rewired, where it inverts the assigned
		/// axis.
		/// </summary>
		public ElementAssignment(int elementIdentifierId, int actionId, bool invert)
			: this(elementIdentifierId, KeyCode.None, actionId, AxisRange.Full, Pole.Positive) { }
		ElementAssignment(int elementId, KeyCode key, int actionId, AxisRange range, Pole pole)
		{
			elementMapId = -1; elementIdentifierId = elementId; keyboardKey = key; this.actionId = actionId; axisRange = range;
			axisContribution = pole;
		}
	}

	public struct InputActionSourceData
	{
		public ActionElementMap actionElementMap { get; }
		public Controller controller { get; }
		internal InputActionSourceData(ActionElementMap map)
		{
			actionElementMap = map;
			controller = ReInput.controllers.GetController(map.controllerMap.controllerType, map.controllerMap.controllerId);
		}
	}
}
