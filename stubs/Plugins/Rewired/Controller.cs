// Stand-in for Rewired's controllers (Keyboard and Mouse read UnityEngine.Input; no joystick hardware here), written for this build: see README.
using System;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public enum ControllerType { Keyboard, Mouse, Joystick }
	public enum Pole { Positive, Negative }
	public enum AxisRange { Full, Positive, Negative }
	public enum ModifierKeyFlags { None }
	/// <summary>
	/// Only None and Return are named in this stub, unlike Rewired's KeyboardKeyCode, which names
	/// every key, so casting any other key to it gives an unnamed value.
	/// </summary>
	public enum KeyboardKeyCode { None = 0, Return = 13 }

	public abstract class Controller
	{
		public int id { get; }
		public string name { get; }
		public string hardwareName { get; }
		public ControllerType type { get; }
		protected Controller(ControllerType type, int id, string name) { this.type = type; this.id = id; this.name = hardwareName = name; }
	}

	public sealed class Keyboard : Controller
	{
		static readonly KeyCode[] keys = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Where(k => k != KeyCode.None && k < KeyCode.Mouse0).Distinct().ToArray();
		internal Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard") { }
		public ControllerPollingInfo PollForFirstKeyDown()
		{
			foreach (KeyCode k in keys)
				if (Input.GetKeyDown(k)) return new ControllerPollingInfo(ControllerType.Keyboard, (int)k, k.ToString(), k);
			return default;
		}
	}

	/// <summary>
	/// This stub's mouse has only buttons, read from UnityEngine.Input, unlike Rewired's, which
	/// also has axes such as movement and wheel.
	/// </summary>
	public sealed class Mouse : Controller
	{
		internal Mouse() : base(ControllerType.Mouse, 0, "Mouse") { }
		public bool GetButton(int index) => Input.GetMouseButton(index);
		public ControllerPollingInfo PollForFirstButtonDown()
		{
			for (int b = 0; b <= 6; b++)
				if (Input.GetMouseButtonDown(b)) return new ControllerPollingInfo(ControllerType.Mouse, b, ButtonName(b), KeyCode.None);
			return default;
		}
		internal static string ButtonName(int b) => b == 0 ? "Left Mouse Button" : b == 1 ? "Right Mouse Button" : b == 2 ? "Middle Mouse Button" : "Mouse Button " + (b + 1);
	}

	// No joystick hardware on this machine: a joystick never exists, so its polls find nothing.
	public sealed class Joystick : Controller
	{
		Joystick(int id, string name) : base(ControllerType.Joystick, id, name) { }
		public ControllerPollingInfo PollForFirstButtonDown() => default;
		public ControllerPollingInfo PollForFirstAxis() => default;
	}

	public struct ControllerPollingInfo
	{
		public bool success { get; }
		public ControllerType controllerType { get; }
		public int elementIdentifierId { get; }
		public string elementIdentifierName { get; }
		public KeyCode keyboardKey { get; }
		public Pole axisPole { get; }
		internal ControllerPollingInfo(ControllerType type, int elementId, string elementName, KeyCode key)
		{
			success = true; controllerType = type; elementIdentifierId = elementId; elementIdentifierName = elementName; keyboardKey = key; axisPole = Pole.Positive;
		}
	}

	/// <summary>
	/// In this stub, controllerType and controllerId are never set, so they keep their defaults.
	/// </summary>
	public sealed class ControllerStatusChangedEventArgs : EventArgs
	{
		public ControllerType controllerType { get; }
		public int controllerId { get; }
	}
}
