// Stand-in for the Unity engine's Vector4 (scripting API), written for this build: see README.
namespace UnityEngine
{
	public struct Vector4
	{
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static explicit operator Vector2(Vector4 v) => new Vector2(v.x, v.y);
	}
}
