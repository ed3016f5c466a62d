// Stand-in for the Unity engine's AnimationCurve and Keyframe (scripting API), written for this build: see README.
// Evaluate interpolates linearly between keys and holds the end values outside them.
namespace UnityEngine
{
	public struct Keyframe
	{
		public float time, value;
	}

	public class AnimationCurve
	{
		public Keyframe[] keys;

		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					float span = b.time - a.time;
					return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
				}
			}
			return keys[keys.Length - 1].value;
		}
	}
}
