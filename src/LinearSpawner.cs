using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Linear spawner that spawns an object prefab at a consistent distance between each other
/// </summary>
public class LinearSpawner : MonoBehaviour {
	/// <summary>
	/// The prefab that this spawner will instantiate
	/// </summary>
	public GameObject prefab;
	
	/// <summary>
	/// The distance between spawns. Default: 1 world unit.
	/// </summary>
	public float distBetweenSpawn = 1;

    Vector3 lastPosition;
    
    /// <summary>
    /// Whether or not to randomise the animation state
    /// </summary>
    public bool useRandomAnim;

    public GameObject audioSource;

	private GameObject lastSpawnedObject;

    private float distanceWalked = 0.0f;

    private bool spawnOnNetwork;

    public void InitSpawnOnNetwork()
    {
        RemoteCall.RegisterHandler<GameObject, Vector2>(RemoteCall.Key.LinearSpawnerSpawn, SpawnOnNetwork);

        if(GetComponent<NetworkIdentity>() == null)
        {
            Debug.LogError("LinearSpawner trying to spawn on network without NetworkIdentity");
        }
        spawnOnNetwork = true;
    }

    private static void SpawnOnNetwork(GameObject gameObject, Vector2 position)
    {
        var spawner = gameObject.GetComponent<LinearSpawner>();
        spawner.SpawnLocally(position);
    }

    private void SpawnLocally(Vector2 position)
    {
        lastSpawnedObject = Instantiate(prefab, position, Quaternion.identity) as GameObject;
        lastSpawnedObject.transform.parent = SceneParent.InstanceTransform;
    }

	void OnEnable()
	{
		lastPosition = transform.position;
        if(audioSource)
            audioSource.SetActive(true);
	}

	void FixedUpdate () {
        if (distBetweenSpawn <= 0)
            return;

        float oldProgress = this.distanceWalked;
        this.distanceWalked += Vector3.Distance(lastPosition, transform.position);

        // to avoid walking too much without spawning things, we clamp the max walking distance without spawning
        this.distanceWalked = Mathf.Min(distanceWalked, 10 * distBetweenSpawn);

        float oldProgressInUnits = oldProgress / distBetweenSpawn;
        float newProgressInUnits = distanceWalked / distBetweenSpawn;

        for (int i = 1; i <= newProgressInUnits; i++)
        {
            // this is the fraction of the progress done from last position to current
            float lerpProgress = (i - oldProgressInUnits) / (newProgressInUnits - oldProgressInUnits);
            
            Vector2 posToSpawn = Vector2.Lerp(lastPosition, transform.position, lerpProgress);

            if (spawnOnNetwork)
                RemoteCall.Send<GameObject, Vector2>(SpawnOnNetwork, gameObject, posToSpawn);
            else
                SpawnLocally(posToSpawn);
        }
        distanceWalked = (newProgressInUnits - Mathf.Floor(newProgressInUnits)) * distBetweenSpawn;
		lastPosition = transform.position;
	}

    public void Deactivate()
	{
		StartCoroutine("DelayedDeactivate");
	}

	System.Collections.IEnumerator DelayedDeactivate()
	{
		yield return new WaitForSeconds(0.3f);
		enabled = false;
	}

	void OnDisable()
	{
        if(audioSource && lastSpawnedObject != null)
            audioSource.GetComponent<DelayedDeactivate>().Deactivate(lastSpawnedObject.GetComponent<DeleteMeInTime>().lifeTime - 1);
	}

}
