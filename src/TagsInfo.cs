/*
 * Stores the tag vocabulary for procedurally placed prefabs and answers tag queries over them. A
 * single ScriptableObject holds the lowercase tag names and a cached list of root prefabs with an
 * MHTag; it is loaded lazily from Resources as taginfo, or set when an asset is enabled. The
 * queries scan ResourceLoader.Instance.itemsList and filter by each item's MHTag tags. They match
 * by exact tag, by prefix, or by a space separated list with - exclusions. The rarity helpers roll
 * a weighted level and pick a random object at or below that level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
[ExecuteInEditMode]
public class TagsInfo : ScriptableObject
{

    [SerializeField]
    public List<string> tagnames = new List<string>();
    [SerializeField]
    public List<string> taggedItemsPath = new List<string>();

    [SerializeField]
    public List<string> taggedDesertItemsPath = new List<string>();
    [SerializeField]
    public List<string> taggedJungleItemsPath = new List<string>();
    [SerializeField]
    public List<string> taggedMountainItemsPath = new List<string>();
    [SerializeField]
    public List<string> taggedRiverItemsPath = new List<string>();
    [SerializeField]
    public List<string> taggedSnowItemsPath = new List<string>();
    [SerializeField]
    public List<string> taggedGraveyardItemsPath = new List<string>();

    [SerializeField]
    public List<GameObject> taggedItemsList = new List<GameObject>();

    /// <summary>
    /// Backing field for the singleton. The getter loads the taginfo asset from Resources only
    /// while this is null.
    /// </summary>
    public static TagsInfo _instance = null;
    public static TagsInfo instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (TagsInfo)Resources.Load("taginfo", typeof(TagsInfo));
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    void OnEnable()
    {
        // An asset that gets enabled replaces any earlier instance.
        instance = this;
    }

    public static void AddTag(string _newTag)
    {
        AddTag(_newTag, null);
    }

    public static void AddTag(string _newTag, GameObject _tagObject)
    {
        // Tags are stored lowercase, so the duplicate check is done on the lowercase form.
        if (!TagExists(_newTag.ToLower()))
        {
            instance.tagnames.Add(_newTag.ToLower());
        }

        // Refreshes the prefab cache, then keeps the tag names sorted alphabetically.
        UpdateTags();
        instance.tagnames.Sort();
    }

    public static void RemoveTaggedItem(GameObject _taggedObject)
    {
        // Only the cached list changes, and the next UpdateTags rebuilds it from Resources.
        instance.taggedItemsList.Remove(_taggedObject);
    }

    public static bool TagExists(string _newTag)
    {
        // The comparison is case-sensitive; AddTag passes the lowercase form.
        return instance.tagnames.Contains(_newTag);
    }

    public static void UpdateTags()
    {
        // Rebuilds the cache from every MHTag under Resources/ProcGenPrefabs. Only components on a
        // root object are kept, so MHTags on nested children are not listed.
        MHTag[] list = Resources.LoadAll<MHTag>("ProcGenPrefabs/");

        instance.taggedItemsList.Clear();

        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] != null && list[i].transform.parent == null)
            {
                if (list[i])
                    instance.taggedItemsList.Add(list[i].gameObject);
            }
        }
    }

    public static List<GameObject> GetObjectsWithTag(string _tag, bool checkResource)
    {
        // checkResource only refreshes the cache. The search below reads
        // ResourceLoader.Instance.itemsList either way.
        if (checkResource)
        {
            UpdateTags();
        }

        List<GameObject> found = new List<GameObject>();

        for (int i = 0; i < ResourceLoader.Instance.itemsList.Count; i++)
        {
            if (ResourceLoader.Instance.itemsList[i] == null)
            {
                continue;
            }

            // Items without an MHTag, or with a null tag list, are logged and skipped. The match
            // is exact and case-sensitive.
            if (ResourceLoader.Instance.itemsList[i].GetComponent<MHTag>() == null || ResourceLoader.Instance.itemsList[i].GetComponent<MHTag>().tags == null)
            {
                Debug.LogError(ResourceLoader.Instance.itemsList[i].name + " has bad tags!!!");
            }
            else if (ResourceLoader.Instance.itemsList[i].GetComponent<MHTag>().tags.Contains(_tag))
            {
                found.Add(ResourceLoader.Instance.itemsList[i]);
            }
        }

        return found;
    }

    /// <summary>
    /// As title suggests. Get list of taggable objects with given tag. Returns valid list, but zero length if there is nothing.
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static List<GameObject> GetObjectsWithTag(string _tag)
    {
        return GetObjectsWithTag(_tag, true);
    }

    public static List<GameObject> GetObjectsWithTheseExactTags(string _tag)
    {
        // Passes exactMatch true, so even a single tag must equal an item tag rather than act as a
        // prefix.
        return GetObjectsWithTagStartingWith(_tag, true);
    }

    public static List<GameObject> GetObjectsWithTagStartingWith(string _tag)
    {
        return GetObjectsWithTagStartingWith(_tag, false);
    }

    /// <summary>
    /// Get list of objects with given tag(s). You can use multiple tags, seprated with one space and space based extensive tag
    ///  search can be disabled by setting _exactMatch to true.
    ///  Also using - in front of tags will exclude those tag from overall search, for those tags being assigned to game objects.
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_exactMatch"></param>
    /// <returns></returns>
    public static List<GameObject> GetObjectsWithTagStartingWith(string _tag, bool _exactMatch)
    {
        List<GameObject> found = new List<GameObject>();

        string[] tagsKeywordArray;
        List<string> searchTags = new List<string>();
        List<string> excludeTags = new List<string>();

        // The query is split on single spaces. For example, "stone wall -broken" gives search tags
        // stone and wall and exclude tag broken; a lone - is dropped.
        if (_tag.Trim().Contains(" "))
        {
            tagsKeywordArray = _tag.Trim().Split(' ');
        }
        else
        {
            tagsKeywordArray = new string[] { _tag.Trim() };
        }

        for (int i = 0; i < tagsKeywordArray.Length; i++)
        {
            if (tagsKeywordArray[i].StartsWith("-"))
            {
                string reducedString = tagsKeywordArray[i].Substring(1).Trim();

                if (reducedString != string.Empty)
                {
                    excludeTags.Add(reducedString);
                }
            }
            else
            {
                searchTags.Add(tagsKeywordArray[i]);
            }
        }

        tagsKeywordArray = searchTags.ToArray();

        for (int i = 0; i < ResourceLoader.Instance.itemsList.Count; i++)
        {
            if (ResourceLoader.Instance.itemsList[i] == null)
            {
                continue;
            }

            var tagsComponent = ResourceLoader.Instance.itemsList[i].GetComponent<MHTag>();

            if (tagsComponent == null)
            {
                continue;
            }

            // An item is kept when the number of its tags matching a keyword equals the number of
            // keywords. With no search keywords, such as the query -broken on its own, the target
            // is 0, so every tagged item matches and only the exclusion filters.
            int foundTagsCount = 0;

            for (int j = 0; j < tagsComponent.tags.Count; j++)
            {
                //--- There are found tags keywords that had been searched ---
                if (foundTagsCount >= tagsKeywordArray.Length)
                {
                    continue;
                }

                // A single keyword without exactMatch is a prefix test, so wall matches walltorch.
                // An empty query trims to one empty keyword, which every tag starts with.
                if (tagsKeywordArray.Length == 1 && !_exactMatch)
                {
                    //--- There is only one tag to search ---
                    if (tagsComponent.tags[j].StartsWith(tagsKeywordArray[0]))
                    {
                        foundTagsCount++;
                        break;
                    }
                }
                else
                {
                    //--- There are multiple tags to search ---
                    for (int k = 0; k < tagsKeywordArray.Length; k++)
                    {
                        // Each item tag is compared with every keyword, so the count rises once
                        // per equal keyword.
                        if (tagsComponent.tags[j] == tagsKeywordArray[k].Trim())
                        {
                            foundTagsCount++;
                        }
                    }
                }
            }

            // Continuing the example, an item tagged stone, wall and broken reaches 2 of 2 here,
            // and is only removed later by the exclusion pass.
            if (foundTagsCount == tagsKeywordArray.Length && !found.Contains(ResourceLoader.Instance.itemsList[i]))
            {
                found.Add(ResourceLoader.Instance.itemsList[i]);
            }
        }

        if (excludeTags.Count > 0)
        {
            //--- Removing excluded items ---
            List<GameObject> excludeItems = new List<GameObject>();

            for (int i = 0; i < found.Count; i++)
            {
                var tagsComponent = found[i].GetComponent<MHTag>();

                for (int k = 0; k < tagsComponent.tags.Count; k++)
                {
                    // An item is dropped if any of its tags exactly equals an excluded tag.
                    if (excludeTags.Contains(tagsComponent.tags[k]))
                    {
                        excludeItems.Add(found[i]);
                        break;
                    }
                }
            }

            if (excludeItems.Count > 0)
            {
                for (int i = 0; i < excludeItems.Count; i++)
                {
                    found.Remove(excludeItems[i]);
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Return random rarity level based on following percentage:
    /// 0 - 55.5%
    /// 1 - 30%
    /// 2 - 10%
    /// 3 - 3%
    /// 4 - 1%
    /// 5 - 0.5%
    /// </summary>
    /// <returns></returns>
    public static int GetRandomRarityLevel()
    {
		// Unity's float Range includes both ends, and the cumulative thresholds give the
		// documented odds. A roll of 97 falls between 95.5 and 98.5 and yields level 3, and a roll
		// of exactly 100 yields 5.
		float _rarityPercentage = UnityEngine.Random.Range (0f, 100f);
		int rarityLevel = 0;
		
		if (_rarityPercentage < 55.5f) {
			rarityLevel = 0;
		} else if (_rarityPercentage < 85.5f) {
			rarityLevel = 1;
		} else if (_rarityPercentage < 95.5f) {
			rarityLevel = 2;
		} else if (_rarityPercentage < 98.5f) {
			rarityLevel = 3;
		} else if (_rarityPercentage < 99.5f) {
			rarityLevel = 4;
		} else {
			rarityLevel = 5;
		}
		
        return rarityLevel;
    }

    public static GameObject GetRandomGameobjectByRarity(List<GameObject> objectList, int _rarityLevel)
    {
        if (objectList == null || objectList.Count == 0)
        {
            return null;
        }

        List<GameObject> pickList = new List<GameObject>();

        GameObject[] objectListArray = objectList.ToArray();

        // Starts at the requested level and steps down until some object matches or level 0 has
        // been tried; higher levels are never considered. For example, requesting 4 when only
        // levels 0 and 2 exist checks 4, 3, then 2, and picks among the level 2 objects.
        do
        {
            for (int i = 0; i < objectListArray.Length; i++)
            {
                // Each object in the list needs an MHTag, and its rarity enum is compared as an
                // int.
                if ((int)objectListArray[i].GetComponent<MHTag>().rarityLevel == _rarityLevel)
                {
                    pickList.Add(objectListArray[i]);
                }
            }

            _rarityLevel--;
        } while (pickList.Count == 0 && _rarityLevel >= 0);

        if (pickList == null || pickList.Count == 0)
        {
            return null;
        }

        // The int overload of Random.Range excludes the upper bound, so the index is always valid.
        return pickList[UnityEngine.Random.Range(0, pickList.Count)];
    }

    public static GameObject GetRandomGameobjectFromList(List<GameObject> objectList)
    {
        if (objectList == null || objectList.Count == 0)
        {
            return null;
        }

        return objectList[UnityEngine.Random.Range(0, objectList.Count)];
    }
}
