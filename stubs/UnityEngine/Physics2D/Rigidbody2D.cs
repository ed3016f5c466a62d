// Stand-in for the Unity engine's Rigidbody2D and ForceMode2D (scripting API), written for this build: see README.
// Each physics step a body that is awake adds its forces, loses speed to drag and moves its transform by its velocity.
namespace UnityEngine
{
	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public class Rigidbody2D : Component
	{
		Vector2 _velocity, force;
		bool sleeping;
		public float drag;
		public float mass = 1f;
		public bool isKinematic;

		public Vector2 velocity { get => _velocity; set { _velocity = value; if (value != Vector2.zero) sleeping = false; } }
		public Vector2 position
		{
			get => transform.position;
			set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
		}

		public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
		{
			if (isKinematic) return;
			sleeping = false;
			if (mode == ForceMode2D.Impulse) _velocity += f / mass; else force += f;
		}
		public void Sleep() => sleeping = true;
		public void WakeUp() => sleeping = false;

		internal bool Dynamic => !isKinematic;

		internal void Integrate(float dt)
		{
			if (sleeping) { force = Vector2.zero; return; }
			if (!isKinematic)
			{
				_velocity += force / mass * dt;
				if (drag > 0f) _velocity *= 1f / (1f + dt * drag);
			}
			force = Vector2.zero;
			if (_velocity != Vector2.zero) position += _velocity * dt;
		}
	}
}
