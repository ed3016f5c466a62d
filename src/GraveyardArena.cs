// The graveyard's arena: open once the party has played in the snow; the newest one is currentGraveyardArena. An arena
// that starts after the meta data has loaded sets itself open or closed at once; a graveyard reset waits for the next load.
using UnityEngine;

public class GraveyardArena : MonoBehaviour
{
	public static GraveyardArena currentGraveyardArena;

	static bool metaDataLoaded;

	public bool arenaRunning;

	void Awake()
	{
		currentGraveyardArena = this;
	}

	void Start()
	{
		if (metaDataLoaded)
			OnMetaDataLoaded();
	}

	void OnDestroy()
	{
		if (currentGraveyardArena == this)
			currentGraveyardArena = null;
	}

	public static void ResetMetaDataFlag()
	{
		metaDataLoaded = false;
	}

	public void OnMetaDataLoaded()
	{
		metaDataLoaded = true;
		currentGraveyardArena = this;
		if (!arenaRunning)
			gameObject.SetActive(EventFlagManager.GetMetaFlag(MetaFlag.PLAYED_IN_SNOW.ToString()) > 0);
	}

	public void OnArenaStarted()
	{
		arenaRunning = true;
		currentGraveyardArena = this;
	}

	public void OnArenaEnded()
	{
		arenaRunning = false;
	}
}
