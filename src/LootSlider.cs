// Gives dropped loot a short slide in a random direction, slowing to a stop.
using UnityEngine;

public class LootSlider : MonoBehaviour
{
	public float startSpeed = 3f;
	public float slideTime = 0.4f;

	Vector3 velocity;
	float timer;

	void Start()
	{
		velocity = (Vector3)(Random.insideUnitCircle.normalized * startSpeed);
		timer = slideTime;
	}

	void Update()
	{
		if (timer <= 0f)
			return;
		timer -= Time.deltaTime;
		float t = Mathf.Clamp01(timer / slideTime);
		transform.position += velocity * t * Time.deltaTime;
	}
}
