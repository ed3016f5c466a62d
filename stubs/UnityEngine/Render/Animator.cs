// Stand-in for the Unity engine's Animator, its state and parameter types, and legacy Animation (scripting API), written for this build: see README.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Holds parameter values and the state last played; no controller graph is run (there are no transitions).
	public class Animator : Behaviour
	{
		[Serializable]
		class Param { public string name; public AnimatorControllerParameterType type; public float f; public int i; public bool b; }

		List<Param> values = new List<Param>();
		string state = "";
		float stateStart;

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

		public void SetBool(string name, bool value) => Get(name, AnimatorControllerParameterType.Bool, true).b = value;
		public bool GetBool(string name) => Get(name, 0, false)?.b ?? false;
		public void SetTrigger(string name) => Get(name, AnimatorControllerParameterType.Trigger, true).b = true;
		public void ResetTrigger(string name) => Get(name, AnimatorControllerParameterType.Trigger, true).b = false;
		public void SetFloat(string name, float value) => Get(name, AnimatorControllerParameterType.Float, true).f = value;
		public float GetFloat(string name) => Get(name, 0, false)?.f ?? 0f;
		public void SetInteger(string name, int value) => Get(name, AnimatorControllerParameterType.Int, true).i = value;
		public int GetInteger(string name) => Get(name, 0, false)?.i ?? 0;

		public AnimatorControllerParameter[] parameters => values.ConvertAll(v => new AnimatorControllerParameter { name = v.name, type = v.type }).ToArray();

		public void Play(string stateName) { state = stateName; stateStart = Time.time; }
		public bool IsInTransition(int layerIndex) => false;

		// A state's length is unknown here; time runs at one length per second times speed since it was played.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state, (Time.time - stateStart) * speed);
	}

	public struct AnimatorStateInfo
	{
		readonly string name;
		public float normalizedTime { get; }
		internal AnimatorStateInfo(string name, float normalizedTime) { this.name = name ?? ""; this.normalizedTime = normalizedTime; }
		public bool IsName(string n) => n == name || n == "Base Layer." + name;
		// States carry no tags here, so only the empty tag matches.
		public bool IsTag(string tag) => string.IsNullOrEmpty(tag);
	}

	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
	}

	public class RuntimeAnimatorController : Object { }
	public class AnimatorOverrideController : RuntimeAnimatorController { }
	public class AnimationClip : Object { }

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
