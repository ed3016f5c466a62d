/*
 * A singleton component that persists across scenes, caches game data from Resources at startup,
 * loads tagged item prefabs per map biome over many frames, registers networked prefabs with the
 * client scene and hands out pooled instances. Awake fixes the singleton, fills the biome table
 * and starts the map's biome load. Start's DistributedLoad then caches traits, buffs, rulesets and
 * events, waits a second, flags the non-procedural assets done and loads the general prefabs.
 * RegisterNetworkPrefabs must be called from elsewhere; it waits for GameSync and the current
 * biome before registering. FinishedLoading combines the flags these coroutines set, so callers
 * poll it before relying on the loaded lists.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ResourceLoader : MonoBehaviour
{
    /// <summary>
    /// Static instance of the ResourceLoader singleton
    /// </summary>
    private static ResourceLoader instance = null;

    /// <summary>
    /// Global access to the ResourceLoader singleton (or create one)
    /// </summary>
    public static ResourceLoader Instance
    {
        get
        {
            if (instance == null)
            {
                // AddComponent runs Awake at once, and Awake already assigns instance to this new
                // component, so the assignment here stores the same object.
                instance = new GameObject().AddComponent<ResourceLoader>();
                instance.name = "ResourceLoader";
            }

            return instance;
        }
    }

    /// <summary>
    /// Does an instance of the Resource Loader exist yet?
    /// </summary>
    public static bool HasInstance
    {
        get
        {
            // Lets callers check for the loader without the getter's side effect of creating one.
            return instance != null;
        }
    }

    /// <summary>
    /// Has the dictionary been created AND filled?
    /// </summary>
    public bool FinishedLoading
    {
        get
        {
            // With GameSync present, loading also requires that DistributedRegisterPrefabs has
            // finished; for a static scene loadedBiomes["static"] is true from Awake, so that term
            // passes and the general load and the other flags decide.
            if (GameSync.instance != null)
            {
                return (loadedBiomes[currentBiome] && loadedBiomes["general"] && finishedLoadingNonProcGenAssets && finishedRegistering);
            }
            else
            {
                // Offline static scenes skip the prefab checks entirely and only wait for
                // DistributedLoadDialogues.
                if (currentBiome == "static")
                {
                    return finishedLoadingNonProcGenAssets;
                }

                return (loadedBiomes[currentBiome] && loadedBiomes["general"] && finishedLoadingNonProcGenAssets);
            }

        }
    }

    /// <summary>
    /// All time UI sprites
    /// </summary>
    public List<Sprite> uiSprites = new List<Sprite>();

    /// <summary>
    /// All player icon sprites.
    /// </summary>
    public List<Sprite> portraits = new List<Sprite>();

    /// <summary>
    /// All sprite sheets for animated backgrounds.
    /// </summary>
    public List<Texture2D> animSpriteSheets = new List<Texture2D>();

    /// <summary>
    /// All traits, indexable by their statName.
    /// </summary>
    public Dictionary<string, Sprite> traitSprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// Prefab LUT for SongweaverChargeManager
    /// </summary>
    public SongweaverChargeManager SongweaverChargeManagerPrefab;

    public ResourceList dialogueList;       // Dialogues for shrines and lore
    public ResourceList networkedItemsList; // All items that aren't tagged
    public GameObject freezeExplosionPrefab;
    public GameObject freezeFXPrefab;
    public RemappableButtonData remappableButtonData;

    public List<Trait> traits = new List<Trait>();
    public List<NPCData> npcs = new List<NPCData>();
    public List<DialogueString> dialogues = new List<DialogueString>();
    public List<TribeEvent> tribeEvents = new List<TribeEvent>();
    public List<NewMythGenRuleset> rulesets = new List<NewMythGenRuleset>();
    public List<BuffData> longTermBuffs = new List<BuffData>();
    public Dictionary<string, string> dialogueMap = new Dictionary<string, string>();

    /// <summary>
    /// Set by DistributedRegisterPrefabs when it ends; nothing here clears it again.
    /// </summary>
    private bool finishedRegistering = false;
    /// <summary>
    /// Set to "static" by Awake or to a biome name by DistributedLoadPrefabs, so it is always a key
    /// of loadedBiomes.
    /// </summary>
    private string currentBiome = "general"; //defaults to general and does not load procedural items.
    /// <summary>
    /// Instances made by GetPooledResource for prefabs carrying PooledResource; destroyed ones are
    /// pruned on each request.
    /// </summary>
    private List<PooledResource> pooledResourcePool = new List<PooledResource>();

    /// <summary>
    /// Keeps track of which biomes have been loaded and which have not
    /// </summary>
    private Dictionary<string, bool> loadedBiomes = new Dictionary<string, bool>();
    /// <summary>
    /// Becomes true only in DistributedLoadDialogues.
    /// </summary>
    private bool finishedLoadingNonProcGenAssets = false;

    /// <summary>
    /// Every prefab from any biome run, in load order, including null entries for assets that did
    /// not load as GameObjects; DistributedRegisterPrefabs registers from it.
    /// </summary>
    public List<GameObject> itemsList = new List<GameObject>();
    public List<GameObject> generalItemsList = new List<GameObject>();
    private TagsInfo tagInfo;
    /// <summary>
    /// Progress of the latest prefab load: items requested so far out of its path count.
    /// </summary>
    public static int loadCounter = 0;
    public static int loadItemsTotal = 0;

    private bool isRegisteringPrefabs = false;

    void Awake()
    {
        // The first instance wins; any later copy destroys its own GameObject and returns before
        // touching shared state.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Keeps the loader and its caches alive across scene changes.
        DontDestroyOnLoad(this);

        // Every key LoadByBiome or DistributedLoadPrefabs indexes must be added here, because
        // indexing a missing key throws KeyNotFoundException; "static" starts true so waits on it
        // pass at once.
        loadedBiomes.Add("general", false);
        loadedBiomes.Add("desert", false);
        loadedBiomes.Add("jungle", false);
        loadedBiomes.Add("mountain", false);
        loadedBiomes.Add("river", false);
        loadedBiomes.Add("snow", false);
        loadedBiomes.Add("graveyard", false);
        loadedBiomes.Add("all", false);
        loadedBiomes.Add("static", true);

        // The TagsInfo asset supplies the per-biome prefab path lists and is also published as
        // TagsInfo.instance for other code.
        tagInfo = Resources.Load("runtimeTagInfo") as TagsInfo;
        TagsInfo.instance = tagInfo;

        Debug.Log(Application.loadedLevelName);

        // Title and test scenes return early: no map biome load starts here, currentBiome stays
        // "general", and the list checks below are skipped.
        if (Application.loadedLevelName == "TitleScreen" || Application.loadedLevelName == "Test")
        {
            return;
        }

        // Assumes a MapGenerator at SceneParent/MapGenerator in every other scene.
        MapGenerator mg = GameObject.Find ("SceneParent/MapGenerator").GetComponent<MapGenerator> ();

        // Procedural maps start their theme's load at once, e.g. a chunkThemeTag of "snowpeaks"
        // starts the snow load; static scenes or missing map info use "static", so only general
        // prefabs are needed.
        if (!mg.isAStaticScene && mg.mapInfo != null) 
        {
            LoadByBiome (mg.mapInfo.chunkThemeTag);
        }
        else
        {
            currentBiome = "static";
        }

        // These checks only log; GetDialogueGraph and DistributedRegisterPrefabs still use the
        // lists later.
        if (dialogueList == null || dialogueList.resourceIDs == null || dialogueList.resourcePaths == null)
        {
            Debug.LogError("Dialogue List is invalid!");
        }

        if (networkedItemsList == null || networkedItemsList.resourcePaths == null)
        {
            Debug.LogError("Networked Items List is invalid!");
        }
    }

    void Start()
    {
        // Loading begins after every Awake has run and continues over later frames.
        StartCoroutine(DistributedLoad());
    }

    /// <summary>
    /// Splits the load over several frames.
    /// </summary>
    private IEnumerator DistributedLoad()
    {
        // Yielding between stages spreads the blocking Resources.LoadAll calls over separate
        // frames.
        yield return null;

        string overrideDirPath = Application.dataPath + "/ModData/";

        yield return null;

        //Load the normal trait data
        Sprite[] traitSprites = Resources.LoadAll<Sprite>("Textures/Traits");
        // Sprites are keyed by name, so two sprites with the same name would make Dictionary.Add
        // throw.
        foreach (Sprite sprite in traitSprites)
        {
            this.traitSprites.Add(sprite.name, sprite);
        }

        //Loading traits
        TraitData[] traitDatas = Resources.LoadAll<TraitData>("Traits");

        foreach (TraitData traitData in traitDatas)
        {
            // Keeps the first TraitData seen for each id, wrapped in a new Trait.
            if (!traits.Exists(trait => trait.id == traitData.id)) //skips traits whose id is already present
            {
                traits.Add(new Trait(traitData));
            }
        }

        BuffData[] longTermBuffs = Resources.LoadAll<BuffData>("Buffs/LongTerm");

        foreach (BuffData buff in longTermBuffs)
        {
            // Find returns null when no buff has that name, and UnityEngine.Object's bool
            // conversion turns that into false, so only new names are added; the local array
            // shadows the field, hence this.longTermBuffs.
            if (!this.longTermBuffs.Find(b => buff.name == b.name))
            {
                this.longTermBuffs.Add(buff);
            }
        }

        yield return null;

        // Rulesets and tribe events replace any previous contents rather than merging.
        rulesets = new List<NewMythGenRuleset>(Resources.LoadAll<NewMythGenRuleset>("Rulesets"));

        tribeEvents = new List<TribeEvent>(Resources.LoadAll<TribeEvent>("TribeEvents"));

        Debug.Log("Caching complete");

        // Because of this wait, FinishedLoading cannot become true until at least a second after
        // Start.
        yield return new WaitForSeconds(1);

        // The dialogue flag is set one frame later, while the general prefab load runs alongside
        // any biome load Awake began.
        StartCoroutine(DistributedLoadDialogues());

        LoadByBiome("general");
    }

    /// <summary>
    /// Starts at most one load per call: the first branch whose substring is in biome and whose key
    /// is not yet loaded wins, and "all" must match exactly. For example, "river_delta" starts the
    /// river load; a second call before that load ends starts another, since the flag is set only
    /// when a load finishes.
    /// </summary>
    public void LoadByBiome(string biome)
    {
        Debug.Log("Loading prefabs for " + biome);

        if (biome.Contains("desert") && !loadedBiomes["desert"])
        {
            StartCoroutine(DistributedLoadPrefabs("desert", tagInfo.taggedDesertItemsPath));
        }
        else if (biome.Contains("jungle") && !loadedBiomes["jungle"])
        {
            StartCoroutine(DistributedLoadPrefabs("jungle", tagInfo.taggedJungleItemsPath));
        }
        else if (biome.Contains("burntjungle") && !loadedBiomes["jungle"])
        {
            StartCoroutine (DistributedLoadPrefabs ("jungle", tagInfo.taggedJungleItemsPath));
        }
        else if (biome.Contains("mountain") && !loadedBiomes["mountain"])
        {
            StartCoroutine(DistributedLoadPrefabs("mountain", tagInfo.taggedMountainItemsPath));
        }
        else if (biome.Contains("river") && !loadedBiomes["river"])
        {
            StartCoroutine(DistributedLoadPrefabs("river", tagInfo.taggedRiverItemsPath));
        }
        else if(biome.Contains("snow") && !loadedBiomes["snow"])
        {
            StartCoroutine(DistributedLoadPrefabs("snow", tagInfo.taggedSnowItemsPath));
        }
        else if(biome.Contains("graveyard") && !loadedBiomes["graveyard"])
        {
            StartCoroutine(DistributedLoadPrefabs("graveyard", tagInfo.taggedGraveyardItemsPath));
        }
        else if (biome.Contains("general") && !loadedBiomes["general"])
        {
            StartCoroutine(DistributedLoadPrefabs("general", tagInfo.taggedItemsPath));
        }
        else if(biome == "all")
        {
            // Concatenates five biome lists in order so one coroutine loads them all under the
            // "all" key.
            List<string> allPaths = new List<string>();
            allPaths.AddRange(tagInfo.taggedDesertItemsPath);
            allPaths.AddRange(tagInfo.taggedJungleItemsPath);
            allPaths.AddRange(tagInfo.taggedMountainItemsPath);
            allPaths.AddRange(tagInfo.taggedRiverItemsPath);
            allPaths.AddRange(tagInfo.taggedSnowItemsPath);

            StartCoroutine(DistributedLoadPrefabs("all", allPaths));
        }
    }

    /// <summary>
    /// Loads in tagged items in intervals via Coroutine
    /// </summary>
    private IEnumerator DistributedLoadPrefabs(string biome, List<string> taggedItemsPath)
    {
        // The general load never changes currentBiome, so running it beside a map biome load
        // leaves the map's biome as the one FinishedLoading and registration track.
        if(biome != "general")
            currentBiome = biome;
        
        float time = Time.time;
        string path = string.Empty;
        // These static counters are reset per run and shared by concurrent loads, so they reflect
        // whichever load wrote last.
        loadCounter = 0;
        loadItemsTotal = taggedItemsPath.Count;
        List<GameObject> loadedItems = new List<GameObject>();

        yield return null;

        // Paths load one at a time: each request is awaited, then one extra frame passes, so n
        // paths take at least 2n frames.
        for (int i = 0; i < taggedItemsPath.Count; i++)
        {
            path = taggedItemsPath[i];
            loadCounter++;
            ResourceRequest rq = Resources.LoadAsync(path);

            while (!rq.isDone) //wait for the prefab to finish (re)loading before moving on
            {
                yield return null;
            }
            
            // The as-cast yields null for a missing or non-GameObject asset, and that null is
            // still added; itemsList gathers every run's prefabs while loadedItems holds only this
            // run's.
            itemsList.Add(rq.asset as GameObject);
            loadedItems.Add(rq.asset as GameObject);
            
            yield return null;
        }

        // Only the general run replaces generalItemsList, with its own items.
        if(biome == "general")
        {
            generalItemsList = loadedItems;
        }

        // Set only after every path has loaded; FinishedLoading and DistributedRegisterPrefabs
        // wait on it.
        loadedBiomes[biome] = true;

        time = Time.time - time;
        Debug.Log("Resource Loader: loading " + biome + " took " + time);
    }

    public void RegisterNetworkPrefabs()
    {
        Debug.Log("----Waiting for load completion----");

        // The flag blocks a second pass while one is running; it is cleared at the end, so a later
        // call registers again.
        if (!isRegisteringPrefabs)
        {
            StartCoroutine(DistributedRegisterPrefabs());
        }
    }

    /// <summary>
    /// Marks the non procedurally generated assets as loaded
    /// </summary>
    private IEnumerator DistributedLoadDialogues()
    {
        yield return null;

        finishedLoadingNonProcGenAssets = true;
    }

    /// <summary>
    /// Registers all networked objects to the Client Scene.
    /// </summary>
    private IEnumerator DistributedRegisterPrefabs()
    {
        // Set first so RegisterNetworkPrefabs ignores calls made while this coroutine is still
        // waiting.
        isRegisteringPrefabs = true;

        // Both waits poll once per frame with no timeout.
        while (GameSync.instance == null)
        {
            yield return null;
        }

        while (!loadedBiomes[currentBiome]) //make sure all necessary assets are loaded before continuing
        {
            yield return null;
        }

        Debug.Log("Starting prefab register request");

        float time = Time.time;

        int count = 0;

        // Iterates a copy because load coroutines may add to itemsList during the yields below,
        // and changing a List inside foreach throws.
        List<GameObject> itemsListClone = new List<GameObject>(itemsList);
        string msg = string.Empty;
        foreach (GameObject obj in itemsListClone)
        {
            // Only prefabs with a NetworkIdentity are registered; null entries from failed loads
            // are passed over.
            if (obj != null && obj.GetComponent<NetworkIdentity>() != null)
            {
                msg += "Registering " + obj.name + " with assetId: " + obj.GetComponent<NetworkIdentity>().assetId.ToString() + "\n";
                ClientScene.RegisterPrefab(obj);

                count++;

                NetworkedObject netObj = obj.GetComponent<NetworkedObject>();

                if (netObj != null)
                {
                    // A NetworkedObject without a resolvable prefabReference logs an error only
                    // when hasPrefabReference says it should have one; continue also skips the
                    // yield check for this item.
                    if (netObj.prefabReference == null || obj.GetComponent<NetworkedObject>().prefabReference.GetPrefab() == null)
                    {
                        if (netObj.hasPrefabReference)
                        {
                            Debug.LogError("Missing prefab connection for: " + obj.name);
                        }

                        continue;
                    }

                    // The referenced prefab is registered too when it is itself networked; count
                    // grows by one either way.
                    if (netObj.prefabReference.GetPrefab().GetComponent<NetworkIdentity>() != null)
                    {
                        ClientScene.RegisterPrefab(netObj.prefabReference.GetPrefab());
                    }

                    count++;
                }
            }

            // Yields whenever count sits on a multiple of 15; count can step by two, and items
            // that leave it unchanged repeat the check, e.g. at count 0 each non-networked object
            // yields its own frame.
            if (count % 15 == 0)
            {
                yield return null;
            }
        }

        // Count restarts, so the final log reports only this second pass.
        count = 0;

        // Untagged networked prefabs load synchronously by path; invalid paths log and still count
        // toward the yield every 5 paths.
        foreach (string assetPath in networkedItemsList.resourcePaths)
        {
            GameObject resource = Resources.Load<GameObject>(assetPath);

            if (resource == null)
            {
                Debug.LogError(assetPath + " is invalid");
            }
            else
            {
                ClientScene.RegisterPrefab(resource);
            }

            count++;

            if (count % 5 == 0)
            {
                yield return null;
            }
        }

        // Reasserts the current biome's flag, which the wait above already required.
        loadedBiomes[currentBiome] = true;

        // For "all" the five individual flags are set too, so later LoadByBiome calls for those
        // biomes do nothing.
        if(currentBiome == "all")
        {
            loadedBiomes["desert"] = true;
            loadedBiomes["jungle"] = true;
            loadedBiomes["mountain"] = true;
            loadedBiomes["river"] = true;
            loadedBiomes["snow"] = true;
        }

        // FinishedLoading requires this flag whenever GameSync exists.
        finishedRegistering = true;

        isRegisteringPrefabs = false;

        Debug.Log("ResourceLoader: \n" + msg);

        time = Time.time - time;
        Debug.Log("Took " + time + " to register " + count + " prefabs. Total registered prefabs: " + ClientScene.prefabs.Count);
    }

    void OnGUI()
    {
    }

    /// <summary>
    /// Gets list of sprites from a folder path. Used for ui sprites.
    /// </summary>
    public List<Sprite> GetSprites(string folderPath)
    {
        List<Sprite> list = new List<Sprite>();

        // Reads PNG files from disk rather than Resources; a missing directory logs an error and
        // returns an empty list.
        if (Directory.Exists(folderPath))
        {
            string[] files = Directory.GetFiles(folderPath, "*.png");

            foreach (string file in files)
            {
                // LoadImage resizes this 1x1 placeholder to the image's real size, so the rect
                // below covers it all, e.g. a 64x32 PNG gives a 64x32 sprite pivoted at its
                // centre.
                Texture2D ss = new Texture2D(1, 1);

                if (File.Exists(file))
                {
                    byte[] bytes = File.ReadAllBytes(file);

                    ss.LoadImage(bytes);
                    Sprite sprite = Sprite.Create(ss, new Rect(0, 0, ss.width, ss.height), new Vector2(0.5f, 0.5f));
                    // Named by file name without extension, e.g. icon.png becomes icon.
                    sprite.name = Path.GetFileNameWithoutExtension(file);
                    list.Add(sprite);
                }


            }
        }
        else
        {
            Debug.LogError("Directory not found : " + folderPath);
        }


        return list;
    }

    /// <summary>
    /// Gets list of sprite sheets / spatial images from a folder path. They are not actual sprites used for animation banks.
    /// </summary>
    public List<Texture2D> GetSpriteSheets(string folderPath)
    {
        List<Texture2D> list = new List<Texture2D>();

        // Same disk read as GetSprites, but a missing directory silently returns an empty list,
        // and raw textures named by file are returned for lookups by name.
        if (Directory.Exists(folderPath))
        {
            string[] files = Directory.GetFiles(folderPath, "*.png");

            foreach (string file in files)
            {
                if (File.Exists(file))
                {
                    Texture2D ss = new Texture2D(1, 1);
                    byte[] bytes = File.ReadAllBytes(file);
                    
                    ss.LoadImage(bytes);

                    ss.name = Path.GetFileNameWithoutExtension(file);
                    list.Add(ss);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Retrieves a dialogue graph from the resource list
    /// </summary>
    /// <param name="dialogueID"> The name of the dialogue scriptable object to retrieve</param>
    public NewDialogueGraphInfo GetDialogueGraph(string dialogueID)
    {
        // Failure checking for dialogue assets
        if (dialogueList == null || dialogueList.resourceIDs.Count <= 0)
        {
            Debug.LogError("Dialogues have not been loaded in the ResourceLoader!");
        }
        else if (!dialogueList.resourceIDs.Contains(dialogueID))
        {
            Debug.LogError("DialogueID " + dialogueID + " was not present in the ResourceLoader!");
        }
        else
        {
            // Retrieve the dialogue graph
            NewDialogueGraphInfo dialogueGraph = Resources.Load<NewDialogueGraphInfo>(dialogueList.resourcePaths[dialogueList.resourceIDs.IndexOf(dialogueID)]);
            // The path comes from resourcePaths at the index of dialogueID in resourceIDs, the two
            // being parallel lists, e.g. an ID at index 3 loads resourcePaths[3]; with duplicate
            // IDs the first match wins.
            return dialogueGraph;
        }

        // Reached after either failure log, so callers must handle a null graph.
        return null;
    }

    /// <summary>
    /// Gets a resource from the pooling service
    /// </summary>
    /// <param name="objPrefab">Prefab of object to be pulled from the pool</param>
    /// <returns></returns>
    public GameObject GetPooledResource(GameObject objPrefab)
    {
        if(objPrefab == null)
        {
            Debug.LogError("Null object requested");
            return null;
        }

        // Prefabs without PooledResource are instantiated plainly and never tracked, so each such
        // call makes a new object.
        if(objPrefab.GetComponent<PooledResource>() == null)
        {
            return Instantiate(objPrefab);
        }

        // Drops entries whose objects were destroyed, which Unity's overloaded == reports as null.
        pooledResourcePool.RemoveAll(x => x == null);

        foreach (PooledResource pr in pooledResourcePool)
        {
            // An instance is free only while inactive and is matched to the prefab by name; the
            // first free match is reactivated and reset.
            if (pr != null && !pr.gameObject.activeSelf && pr.gameObject.name == objPrefab.name)
            {
                pr.gameObject.SetActive(true);
                pr.ResetResource();
                return pr.gameObject;
            }
        }

        GameObject newPrefab = Instantiate(objPrefab) as GameObject;
        // Renaming drops Unity's "(Clone)" suffix so the name check above can find this instance
        // once it is deactivated.
        newPrefab.name = objPrefab.name;
        // The new instance is active and tracked at once; it becomes reusable only after
        // deactivation.
        pooledResourcePool.Add(newPrefab.GetComponent<PooledResource>());
        return newPrefab;
    }
}
