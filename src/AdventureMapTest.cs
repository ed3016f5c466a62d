/*
 * Runs automated playthroughs of procedurally generated adventure maps and reports the outcome as
 * an integration test pass or fail. RunTest picks a mode. Trials runs a fixed number of
 * generations per MapInfo, Time splits a total number of minutes evenly across the MapInfos, and
 * Verification replays seeds that earlier runs recorded as failures. Each run goes through Test,
 * which generates a map with the shared MapGenerator and spawns a DummyPlayer that pathfinds from
 * the spawn point to the end chunk's portal; a timeout counts as a failure. Failures are collected
 * per MapInfo in AdventureTestData and written as JSON, which LoadTestData later turns back into
 * seeds to verify.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

/// <summary>
/// A seed paired with the MapInfo it should be regenerated with. It is filled in the inspector or
/// by LoadTestData from recorded failures.
/// </summary>
[Serializable]
public class AdventureVerificationPair
{
    public int seed;
    public MapInfo mapInfo;
}

/// <summary>
/// Result of a Trials or Time run for one MapInfo: the map's asset name and the seeds whose dummy
/// did not reach the portal in time. Validate accepts any content.
/// </summary>
public class AdventureTestData : IValidator
{
    public string mapInfoName;
    public List<int> failedSeeds = new List<int>();

    public bool Validate(string name)
    {
        return true;
    }
}

/// <summary>
/// Outcome of replaying one seed in Verification mode. verified is true when the dummy arrived
/// before the timer ran out.
/// </summary>
public class AdventureVerificationData : IValidator
{
    public int seed;
    public string mapInfoName;
    public bool verified;

    public bool Validate(string name)
    {
        return true;
    }
}

public class AdventureMapTest : MonoBehaviour
{

    /// <summary>
    /// Selects which branch of RunTest runs and how Test records each run's result.
    /// </summary>
    public TestingMode mode;

    /// <summary>
    /// Number of generations per MapInfo in Trials mode.
    /// </summary>
    public int testCount = 10;
    [Tooltip("Test for x minutes")]
    public float testTime = 10f;

    public GameObject mapGeneratorPrefab;
    public MapGenerator mapGenerator;
    public ResourceLoader resourceLoader;
    public MapInfo mapInfo;

    public GameObject dummyPlayerPrefab;
    public DummyPlayer dummyPlayer;

    public List<MapInfo> mapInfosToTest = new List<MapInfo>();
    /// <summary>
    /// Holds one entry per MapInfo tested. The current entry is also held in testData so Test can
    /// add failed seeds to it.
    /// </summary>
    private List<AdventureTestData> testDataList = new List<AdventureTestData>();

    public List<TextAsset> testDataFiles = new List<TextAsset>();
    /// <summary>
    /// Seeds replayed in Verification mode. LoadTestData appends to whatever is already set here in
    /// the inspector.
    /// </summary>
    public List<AdventureVerificationPair> seedsToVerify = new List<AdventureVerificationPair>();
    private List<AdventureVerificationData> verification = new List<AdventureVerificationData>();

    /// <summary>
    /// Set before the dummy is waited on, and cleared by OnDummyArrived or the Next button. If it
    /// is still set after the timeout, the run has failed.
    /// </summary>
    private bool waitingForDummy;
    private AdventureTestData testData;

    private GameObject sceneParent;

    private string startTime;

    void Start()
    {
        StartCoroutine("RunTest");
    }

    private IEnumerator RunTest()
    {
        // The start time becomes part of the output file names. Slashes and colons are replaced
        // with dashes so the text can be used in a file name.
        startTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
        startTime = startTime.Replace("/", "-");
        startTime = startTime.Replace(":", "-");

        // Test destroys every child of this object after each run, so anything parented here is
        // cleared between maps.
        sceneParent = new GameObject("SceneParent");

        ObjectActivator.UseObjectActivator = false;

        // The generator is put in testing mode. The inspector mapInfo is only a default until a
        // mode assigns its own.
        mapGenerator.testingMode = true;
        mapGenerator.mapInfo = mapInfo;
        
        switch (mode)
        {
            case TestingMode.Trials:
                for (int i = 0; i < mapInfosToTest.Count; i++)
                {
                    Debug.Log("Test " + i);

                    mapGenerator.mapInfo = mapInfosToTest[i];

                    // A new record for each MapInfo. Test appends failed seeds to it through the
                    // testData field.
                    testData = new AdventureTestData();
                    testData.mapInfoName = mapInfosToTest[i].name;
                    testDataList.Add(testData);

                    // Each yield waits for the whole Test coroutine to finish, so runs never
                    // overlap.
                    for (int j = 0; j < testCount; j++)
                    {                                            
                        yield return StartCoroutine(Test());
                    }
                }

                // A single failed seed in any MapInfo fails the whole integration test.
                if (testDataList.Find(t => { return t.failedSeeds.Count > 0; }) != null)
                {
                    IntegrationTest.Fail();
                    OutputTestData();
                }
                else
                {
                    IntegrationTest.Pass();
                }

                break;
            case TestingMode.Time:

                // Total minutes are split evenly per MapInfo. For example, testTime 10 with 4
                // MapInfos gives 600 / 4 = 150 seconds each.
                float duration = (testTime * 60) / mapInfosToTest.Count;
                Debug.Log("Duration per biome: " + duration);

                for (int i = 0; i < mapInfosToTest.Count; i++)
                {
                    mapGenerator.mapInfo = mapInfosToTest[i];

                    float start = Time.time;

                    testData = new AdventureTestData();
                    testData.mapInfoName = mapInfosToTest[i].name;
                    testDataList.Add(testData);



                    // The time check happens only between runs, so a run that starts just before
                    // the limit still completes and the real time can exceed the duration.
                    while (Time.time - start < duration)
                    {
                        Debug.Log("Time: " + (Time.time - start));

                        yield return StartCoroutine(Test());
                    }

                    Debug.Log("End Time: " + (Time.time - start));
                }

                if (testDataList.Find(t => { return t.failedSeeds.Count > 0; }) != null)
                {
                    IntegrationTest.Fail();
                    OutputTestData();
                }
                else
                {
                    IntegrationTest.Pass();
                }
                break;
            case TestingMode.Verification:

                // Appends recorded failed seeds from testDataFiles before the loop below reads
                // seedsToVerify.
                LoadTestData();

                for (int i = 0; i < seedsToVerify.Count; i++)
                {
                    // The generator gets the recorded seed and its MapInfo. Test later stores
                    // curSeed in the verification record.
                    mapGenerator.mapSeed = seedsToVerify[i].seed;
                    mapGenerator.mapInfo = seedsToVerify[i].mapInfo;

                    Debug.Log("Seed : " + mapGenerator.mapSeed);
                    yield return StartCoroutine(Test());
                }

                // Passes only if every replayed seed reached the portal this time.
                if (verification.Find(v => { return v.verified == false; }) != null)
                {
                    IntegrationTest.Fail();
                    OutputTestData();
                }
                else
                {
                    IntegrationTest.Pass();
                }
                break;
        }

        yield break;
    }

    private IEnumerator Test()
    {
        // Loads the resources for the current MapInfo's chunk theme before generation starts.
        resourceLoader.LoadByBiome(mapGenerator.mapInfo.chunkThemeTag);

        dummyPlayer = Instantiate(dummyPlayerPrefab).GetComponent<DummyPlayer>();
        CameraManager.SetCameraMode(CameraMode.Tracking, Vector3.zero, dummyPlayer.transform, 50);

        sceneParent.transform.position = Vector3.zero;
        sceneParent.tag = "SceneParent";

        mapGenerator.enabled = true;
        // Generation starts by enabling and initializing the generator. The loop below polls once
        // per frame until enabled becomes false, and that change is what marks the map as ready.
        mapGenerator.Init();

        while (mapGenerator.enabled)
        {
            yield return null;
        }

        // Disable enemies
        foreach (GameObject enemy in GameObject.FindGameObjectsWithTag("Enemy"))
        {
            enemy.SetActive(false);
        }

        // The portal is searched for under the end chunk. If none exists, no pathfinding starts
        // and the run can only end by timeout or the Next button.
        PortalObject portal = mapGenerator.endChunk.GetComponentInChildren<PortalObject>();
        dummyPlayer.MovementInput = mapGenerator.mapInfo.mainRouteDirection;

        // Start test
        if (portal != null)
        {
            // Gives the portal a reference back to this test component.
            portal.amt = this;

            Vector3 targetPos = portal.transform.position;

            Debug.Log("Portal: " + portal.transform.position);
            Debug.Log("Target: " + targetPos);

            dummyPlayer.StartPathfindingTest(GameObject.FindGameObjectWithTag("SpawnPoint").transform.position, targetPos);
        }

        waitingForDummy = true;

        // Each run gets 45 seconds. The field's initial 60 is only what OnGUI shows before the
        // first run.
        dummyTimer = 45f;

        while (waitingForDummy && dummyTimer > 0)
        {
            dummyTimer -= Time.deltaTime;

            yield return null;
        }

        // In Verification mode testData stays null, so failures there are recorded only in the
        // verification list below.
        if (waitingForDummy)
        {
            if (testData != null)
            {
                testData.failedSeeds.Add(mapGenerator.curSeed);
            }

            Debug.LogWarning("Test failed!");
        }
        else
        {
            Debug.LogWarning("Test success!");
        }

        dummyPlayer.gameObject.SetActive(false);

        // Destroy is deferred until the end of the frame, so childCount stays the same while this
        // loop walks the children by index.
        for (int i = 0; i < sceneParent.transform.childCount; i++)
        {
            Destroy(sceneParent.transform.GetChild(i).gameObject);
        }

        Destroy(dummyPlayer.gameObject);

        System.GC.Collect();

        // Results are written after every run, so files hold partial results if the test is
        // stopped early. OutputTestData writes only once some seed has failed.
        switch (mode)
        {
            case TestingMode.Trials:
            case TestingMode.Time:
                OutputTestData();
                break;
            case TestingMode.Verification:
                AdventureVerificationData avd = new AdventureVerificationData();
                avd.mapInfoName = mapGenerator.mapInfo.name;
                avd.seed = mapGenerator.curSeed;
                avd.verified = !waitingForDummy;

                verification.Add(avd);

                OutputVerificationData();
                break;
        }
    }

    float dummyTimer = 60f;
    void OnGUI()
    {
        GUILayout.Label("Dummy timer: " + dummyTimer);

        // Next ends the current wait as if the dummy had arrived, so that run counts as a success.
        if (GUILayout.Button("Next"))
        {
            waitingForDummy = false;
        }
    }

    /// <summary>
    /// Clears the wait flag. Test treats the run as a success if this happens before its timer
    /// reaches zero.
    /// </summary>
    public void OnDummyArrived()
    {
        waitingForDummy = false;
    }

    void OutputTestData()
    {
        if (testDataList.Find(t => { return t.failedSeeds.Count > 0; }) != null)
        {
           
            // Replacing /Assets with /TestData/ puts the file in a TestData folder beside the
            // Assets folder rather than inside it.
            string output = Application.dataPath.Replace("/Assets", "/TestData/");

            if (!Directory.Exists(output))
            {
                Directory.CreateDirectory(output);
            }

            JSONParser.SaveJSON(output + "Adventure Map Test - " + startTime + ".txt", this.testDataList);
        }
    }

    void OutputVerificationData()
    {
        if (!Directory.Exists(Application.dataPath + "/TestData/"))
        {
            Directory.CreateDirectory(Application.dataPath + "/TestData/");
        }

        // Unlike OutputTestData, this writes inside the Assets folder and writes even when every
        // seed passed. The same file is rewritten with the growing list after each run.
        JSONParser.SaveJSON(Application.dataPath + "/TestData/Adventure Map Verification - " + startTime + ".txt", this.verification);
     }

    void LoadTestData()
    {
        for (int i = 0; i < this.testDataFiles.Count; i++)
        {
            if (testDataFiles[i] != null)
            {
                // Each file is expected to hold the JSON list that OutputTestData writes. A file
                // that does not parse is skipped with a warning.
                List<AdventureTestData> td = JSONParser.LoadJSONTextAsset<List<AdventureTestData>>(testDataFiles[i]);

                if (td == null)
                {
                    Debug.LogWarning("Adventure map test: invalid test data added");
                    continue;
                }

                for (int j = 0; j < td.Count; j++)
                {
                    for (int s = 0; s < td[j].failedSeeds.Count; s++)
                    {
                        AdventureVerificationPair avd = new AdventureVerificationPair();
                        avd.seed = td[j].failedSeeds[s];
                        // MapInfo assets are looked up by name under Resources/MapInfo. Seeds
                        // whose MapInfo is not found there are dropped.
                        avd.mapInfo = Resources.Load<MapInfo>("MapInfo/" + td[j].mapInfoName);

                        if (avd.mapInfo != null)
                        {
                            this.seedsToVerify.Add(avd);
                        }
                    }
                }
            }
        }
    }
}
