// Stand-in for the Unity engine's Gizmos (editor drawing, scripting API), written for this build: see README.
namespace UnityEngine
{
	// Editor-only drawing: nothing is drawn (OnDrawGizmos is an editor message).
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}
}
