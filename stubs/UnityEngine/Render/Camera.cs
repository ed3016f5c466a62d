// Stand-in for the Unity engine's Camera (scripting API), written for this build: see README.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;

		// Orthographic, unrotated view centred on the camera's position, orthographicSize world units from centre to top.
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float unit = pixelHeight / (2f * orthographicSize);
			return new Vector3((p.x - c.x) * unit + pixelWidth / 2f, (p.y - c.y) * unit + pixelHeight / 2f, p.z - c.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			Vector3 c = transform.position;
			float unit = pixelHeight / (2f * orthographicSize);
			return new Vector3((s.x - pixelWidth / 2f) / unit + c.x, (s.y - pixelHeight / 2f) / unit + c.y, s.z + c.z);
		}
	}
}
