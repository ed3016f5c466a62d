// Stand-in for the Unity engine's Animator, its state and parameter types, and legacy Animation (scripting API), written for this build: see README.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Holds parameter values and the state last entered. Play, SetTrigger or SetBool(name, true) of a name that names a clip of
	// the controller (given by the host) enters that state; its events are sent to the GameObject once their time has passed,
	// once per play. The only transitions are those a clip names (see AnimationClip).
	public class Animator : Behaviour
	{
		[Serializable]
		class Param { public string name; public AnimatorControllerParameterType type; public float f; public int i; public bool b; }

		internal static readonly List<Animator> live = new List<Animator>();
		List<Param> values = new List<Param>();
		string state = "";
		AnimationClip clip;
		float stateStart, sent = -1f;

		public Animator() { live.Add(this); }

		public float speed { get; set; } = 1f;
		public bool logWarnings { get; set; } = true;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		Param Get(string name, AnimatorControllerParameterType type, bool create)
		{
			Param p = values.Find(v => v.name == name);
			if (p == null && create) values.Add(p = new Param { name = name });
			if (p != null && create) p.type = type;
			return p;
		}

		public void SetBool(string name, bool value) { Get(name, AnimatorControllerParameterType.Bool, true).b = value; if (value) Enter(name, false); }
		public bool GetBool(string name) => Get(name, 0, false)?.b ?? false;
		// A trigger stays set until a transition takes it (or ResetTrigger).
		public void SetTrigger(string name) { Get(name, AnimatorControllerParameterType.Trigger, true).b = !Enter(name, false); }
		public void ResetTrigger(string name) => Get(name, AnimatorControllerParameterType.Trigger, true).b = false;
		public void SetFloat(string name, float value) => Get(name, AnimatorControllerParameterType.Float, true).f = value;
		public float GetFloat(string name) => Get(name, 0, false)?.f ?? 0f;
		public void SetInteger(string name, int value) => Get(name, AnimatorControllerParameterType.Int, true).i = value;
		public int GetInteger(string name) => Get(name, 0, false)?.i ?? 0;

		public AnimatorControllerParameter[] parameters => values.ConvertAll(v => new AnimatorControllerParameter { name = v.name, type = v.type }).ToArray();

		public void Play(string stateName) => Enter(stateName, true);
		public bool IsInTransition(int layerIndex) => false;

		bool Enter(string name, bool always)
		{
			AnimationClip c = runtimeAnimatorController == null ? null
				: Array.Find(runtimeAnimatorController.animationClips, x => x != null && (x.name == name
					|| x.trigger == name && (x.condition == null || GetInteger(x.condition) == x.conditionValue)));
			if (c == null && !always) return false;
			// A trigger or bool for the state that is still playing starts no new transition.
			if (!always && c == clip && Elapsed < c.length) return false;
			state = c != null ? c.name : name;
			clip = c;
			stateStart = Time.time;
			sent = -1f;
			return true;
		}

		float Elapsed => (Time.time - stateStart) * speed;

		// Called by the frame loop after Update: sends the events of the current clip whose time has passed.
		internal void Tick()
		{
			if (clip == null || !enabled || destroyed || !gameObject.activeInHierarchy) return;
			AnimationClip c = clip;
			float from = sent;
			sent = Mathf.Min(Elapsed, c.length) + 1e-5f;
			foreach (AnimationEvent e in c.events)
				if (e.time > from && e.time <= sent && clip == c) Engine.SendEvent(gameObject, e);
			if (sent >= c.length && c.next != null && clip == c) Enter(c.next, true);
		}

		// Time runs at one length per second times speed since the state was entered, or from the length of its clip.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
			=> new AnimatorStateInfo(state, clip?.tag, clip != null && clip.length > 0f ? Elapsed / clip.length : Elapsed);
	}

	public struct AnimatorStateInfo
	{
		readonly string name, tag;
		public float normalizedTime { get; }
		internal AnimatorStateInfo(string name, string tag, float normalizedTime) { this.name = name ?? ""; this.tag = tag ?? ""; this.normalizedTime = normalizedTime; }
		public bool IsName(string n) => n == name || n == "Base Layer." + name;
		public bool IsTag(string t) => t == tag;
	}

	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
	}

	// The host gives a controller its clips.
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}
	public class AnimatorOverrideController : RuntimeAnimatorController { }

	// A clip: its name is the state it plays, its length in seconds, its events; tag is the tag that the editor gives its state.
	// The controller's transitions, where the host gives them: trigger (a trigger or bool) also enters the state when the int
	// parameter condition holds conditionValue (or has no condition); next is the state entered once the clip has played out.
	public class AnimationClip : Object
	{
		public float length { get; set; }
		public string tag, trigger, condition, next;
		public int conditionValue;
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public class AnimationEvent
	{
		public string functionName;
		public float time;
		public int intParameter;
		public float floatParameter;
		public string stringParameter;
		public Object objectReferenceParameter;
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		public void AddClip(AnimationClip clip, string newName) => clips[newName] = clip;
		public bool Play(string animation) => clips.ContainsKey(animation);
	}
}
