// Stand-in for the Unity engine's Collision2D, ContactPoint2D and RaycastHit2D (scripting API), written for this build: see README.
namespace UnityEngine
{
	public class Collision2D
	{
		public Collider2D collider, otherCollider;
		public Rigidbody2D rigidbody;
		public ContactPoint2D[] contacts = new ContactPoint2D[0];
		public GameObject gameObject => collider != null ? collider.gameObject : null;
		public Transform transform => collider != null ? collider.transform : null;
	}

	public struct ContactPoint2D
	{
		public Vector2 point, normal;
		public Collider2D collider, otherCollider;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point, normal;
		public float distance, fraction;
		public Transform transform => collider != null ? collider.transform : null;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}
}
