/*
 * Scales the attached Rigidbody2D's linear drag once at Awake by the shared LinearDragScale;
 * objects without a Rigidbody2D are left alone.
 */
using UnityEngine;

public class PhysicsScaler : MonoBehaviour {
	public static float LinearDragScale = 1f; // higher values mean slower movement
	public static float SpeedScale = 1f;
	
	private Rigidbody2D rb;
	private float baseDrag;
	
	private void Awake()
	{
		rb = GetComponent<Rigidbody2D>();
		if(rb == null)
		{
			return;
		}
		
		baseDrag = rb.drag;
		rb.drag = baseDrag * LinearDragScale;
	}
}
