/*
 * Keeps game-wide integer flags in a singleton created on first use. Event flags start from the
 * GlobalFlags resource and can be reset to it. Meta flags start empty and are also written into
 * the save data by SetMetaFlag. Every static method reaches the store through Instance, so callers
 * need no scene object.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventFlagManager : MonoBehaviour {

	private static EventFlagManager instance;
	public Dictionary<string, int> eventFlagDict;
	public Dictionary<string, int> metaFlagDict;

	/// <summary>
	/// Creates a new GameObject carrying the component when none exists yet, so the first static
	/// call from anywhere sets up the manager.
	/// </summary>
	public static EventFlagManager Instance
	{
		get
		{
			if(instance == null)
            {
                instance = new GameObject().AddComponent<EventFlagManager>();
                instance.Init();
            }
			
			return instance;
		}
	}

	/// <summary>
	/// Both dictionaries are created before the singleton check; a duplicate manager destroys its
	/// own GameObject and skips loading.
	/// </summary>
	void Awake()
	{
		eventFlagDict = new Dictionary<string, int> ();
		metaFlagDict = new Dictionary<string, int> ();
        if (instance == null)
        {
            instance = this;
        }
        if (instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        Init();
	}

	void Init()
	{
        eventFlagDict = JSONParser.LoadJSONTextAsset<Dictionary<string, int>>(Resources.Load("GlobalFlags") as TextAsset);
	}

	void OnGUI()
	{
	}

	/// <summary>
	/// An unset key reads as 0, so callers cannot tell a missing flag from one set to zero.
	/// </summary>
	public static int GetEventFlag(string key)
	{
		if (Instance.eventFlagDict.ContainsKey (key)) {
			return Instance.eventFlagDict [key];
		}
		else return 0;
	}

	/// <summary>
	/// Inserts or overwrites the flag, then notifies AchievementManager with the key on every call.
	/// </summary>
	public static void SetEventFlag(string key, int value)
	{
		if (Instance.eventFlagDict.ContainsKey (key)) {
			instance.eventFlagDict [key] = value;
		} else {
			instance.eventFlagDict.Add (key, value);
		}
		Debug.Log ("key: " + key + "  value: " + instance.eventFlagDict [key]);
		AchievementManager.OnEventFlagTriggered (key);
	}

	/// <summary>
	/// Adds value to the current flag, counting a missing key as 0: a flag at 3 modified by -1
	/// becomes 2, and a missing flag modified by -1 becomes -1.
	/// </summary>
	public static void ModifyEventFlag(string key, int value)
	{
		if (Instance.eventFlagDict.ContainsKey (key)) {
			value += instance.eventFlagDict [key];
		}
		SetEventFlag (key, value);
	}

	/// <summary>
	/// After clearing, the GlobalFlags defaults are loaded again, so the store returns to its
	/// starting values rather than staying empty.
	/// </summary>
	public static void DeleteEventFlags()
	{
		Instance.eventFlagDict.Clear ();
		instance.Init ();
	}

	/// <summary>
	/// Maps a home town to its meta flag; any town outside the five cases gives
	/// HOME_DESERT_VILLAGE.
	/// </summary>
	public static MetaFlag GetHomeTownFlagName(HomeTown town)
	{
		MetaFlag metaFlag = MetaFlag.HOME_DESERT_VILLAGE;
		switch (town) {
		case HomeTown.HomeDesert:
			metaFlag = MetaFlag.HOME_DESERT_VILLAGE;
			break;
		case HomeTown.HomeForest:
			metaFlag = MetaFlag.HOME_FOREST_VILLAGE;
			break;
		case HomeTown.HomeMountain:
			metaFlag = MetaFlag.HOME_MOUNTAIN_VILLAGE;
			break;
		case HomeTown.HomeRiver:
			metaFlag = MetaFlag.HOME_RIVER_VILLAGE;
			break;
		case HomeTown.HomeSnow:
			metaFlag = MetaFlag.HOME_SNOW_VILLAGE;
			break;
		}
		return metaFlag;
	}

	public static int GetMetaFlag(string key)
	{
		if (Instance.metaFlagDict.ContainsKey (key)) {
			return Instance.metaFlagDict [key];
		}
		else return 0;
	}

	/// <summary>
	/// Sets the in-memory flag. When a SaveManager exists, it also inserts or overwrites the same
	/// key in both the game save's playthrough unlocks and the meta save.
	/// </summary>
	public static void SetMetaFlag(string key, int value)
	{
        SetMetaFlagNoPlaythroughUnlock(key, value);
        if (SaveManager.Instance)
        {
            GameSaveData gsd = SaveManager.Instance.gsd;
            if (gsd.playthroughUnlocks.metaEventFlags.ContainsKey(key))
            {
                gsd.playthroughUnlocks.metaEventFlags[key] = value;
            }
            else
            {
                gsd.playthroughUnlocks.metaEventFlags.Add(key, value);
            }

            MetaSaveData msd = SaveManager.Instance.msd;
            if (msd.metaEventFlags.ContainsKey(key))
            {
                msd.metaEventFlags[key] = value;
            }
            else
            {
                msd.metaEventFlags.Add(key, value);
            }
        }
	}
    /// <summary>
    /// Changes only the in-memory meta flag dictionary and leaves the save data untouched.
    /// </summary>
    public static void SetMetaFlagNoPlaythroughUnlock(string key, int value)
    {
        if (Instance.metaFlagDict.ContainsKey(key))
        {
            instance.metaFlagDict[key] = value;
        }
        else
        {
            instance.metaFlagDict.Add(key, value);
        }
    }
}
