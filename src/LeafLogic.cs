/*
 * Spins a leaf projectile's sprite, pushes it in one of four directions, and sends a magical
 * Damage message to any enemy it touches. It removes itself after three seconds of unlocked play,
 * or on hitting an obstacle or enemy while it has particles assigned.
 */
using UnityEngine;

public class LeafLogic : MonoBehaviour
{
	public GameObject spriteChild;
	public GameObject particles;
	
	public enum ProjectileType
	{
		Player,
		Enemy
	}
	public ProjectileType projectileType;
	
	public float speed = 200f;
	
	private float t = 0f;

	private Vector3 velocity = Vector2.zero;
	
	void Update ()
	{
        if (PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
            return;

        spriteChild.transform.Rotate(new Vector3(0f, 0f, 720f)*Time.deltaTime);
		
		// Time only adds up while input is allowed, so pauses stretch the three-second lifetime.
		t += Time.deltaTime;
		if (t > 3f) Destroy (this.gameObject);
	}

	void ShootLeaf(int _dir)
	{
		// The mapping is 0 down, 1 left, 2 up and 3 right. Any other value keeps the previous
		// velocity, which is zero by default, so the force does nothing.
		switch (_dir)
		{
		case 0:
			velocity = new Vector3(0f, -1f, 0f)*speed;
			break;
		case 1:
			velocity = new Vector3(-1f, 0f, 0f)*speed;
			break;
		case 2:
			velocity = new Vector3(0f, 1f, 0f)*speed;
			break;
		case 3:
			velocity = new Vector3(1f, 0f, 0f)*speed;
			break;
		}
		GetComponent<Rigidbody2D>().AddForce (velocity);
	}
	
	void OnTriggerEnter2D (Collider2D col)
	{
		if (col.gameObject.layer == LayerMask.NameToLayer("Enemy"))
		{
			DamageInfo _dInfo = new DamageInfo(transform, AttackType.Magical, (Vector2)transform.position, (Vector2)col.gameObject.transform.position, 5, 1200f, transform.position, 0.1f, 0.1f);
			
			col.gameObject.SendMessage("Damage", _dInfo, SendMessageOptions.DontRequireReceiver);
		}
		
		if (col.gameObject.layer == LayerMask.NameToLayer("Obstacle") || col.gameObject.layer == LayerMask.NameToLayer("Enemy"))
		{
			if (particles != null)
			{
				particles.AddComponent<DeleteMeInTime>();
				particles.GetComponent<DeleteMeInTime>().lifeTime = 0.2f; //particle life-time before deleting it
				Destroy(this.gameObject);
			}
		}
	}
}
