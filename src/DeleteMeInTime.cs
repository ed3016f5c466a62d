using UnityEngine;

// Destroys its object lifeTime seconds after it is enabled.
public class DeleteMeInTime : MonoBehaviour
{
	public float lifeTime = 1f;

	private float elapsed;

	void OnEnable()
	{
		elapsed = 0;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		if(elapsed >= lifeTime)
			Destroy(gameObject);
	}
}
