// Stand-in for the Unity engine's RectTransformUtility (scripting API), written for this build: see README.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		// Screen-space overlay (no camera): a screen point is a world point; it is brought into the rect's local space and tested against its rect.
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			if (rect == null) return false;
			Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			return rect.rect.Contains(new Vector2(local.x, local.y));
		}
	}
}
