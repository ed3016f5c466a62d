/*
 * Keeps one endless arena running: each time an arena is cleared, a fresh copy of the prefab is
 * spawned at the first arena's position, replaces the old one and is started.
 */
using UnityEngine;

public class EndlessArenaManager : MonoBehaviour {

    public GameObject endlessArenaPrefab;
    public static EndlessArenaManager Instance;

    public GameObject currentArena;
    private Vector3 arenaPosition;

    /// <summary>
    /// The first instance becomes the static Instance; later ones destroy their own GameObject.
    /// </summary>
    void Awake() {
        if (Instance != null && Instance.gameObject != null)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
        }
    }

	// Use this for initialization
	void Start () {
        if(currentArena == null)
        {
            Debug.LogError("Missing arena reference");
        }
        // Every later arena is spawned at the position of the arena placed in the scene.
        arenaPosition = currentArena.transform.position;
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void OnStartEndlessArena()
    {
        currentArena = Instantiate(endlessArenaPrefab, arenaPosition, Quaternion.identity) as GameObject;
        currentArena.GetComponent<ArenaChunkInfo>().TriggerArena();
    }

    public void OnEndlessArenaCleared()
    {
        AchievementManager.OnGraveyardArenaCleared(GraveyardManager.Instance.CurrentArenaWave);

        // The cleared wave is reported to achievements first, and the new arena is created before
        // the old one is destroyed.
        GameObject newArena = Instantiate(endlessArenaPrefab, arenaPosition, Quaternion.identity) as GameObject;
        Destroy(currentArena);
        currentArena = newArena;
        currentArena.GetComponent<ArenaChunkInfo>().TriggerArena();
    }

    public void TransformBackToWisp()
    {
        GraveyardManager.Instance.TransformPlayersBackToWisp();
    }
}
