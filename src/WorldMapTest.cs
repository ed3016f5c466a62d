/*
 * Runs an integration test that generates world maps one after another. Each map must have at
 * least one landmark, at least two cities, and at least two connections on the home city. Seeds
 * that failed in earlier reports are merged into the seed list; a non-empty list decides how many
 * maps are built and which seeds they use. Failing seeds are gathered in a WorldMapTestData, which
 * sets the test result and is saved as JSON at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class WorldMapTestData : IValidator
{
    /// <summary>
    /// Seeds of maps whose starting city had fewer than two connections. The other lists hold seeds
    /// with no landmark or with at most one city. One seed can appear in several lists.
    /// </summary>
    public List<int> homeNodeConnectionFailSeeds = new List<int>();
    public List<int> landmarkCountFailSeeds = new List<int>();
    public List<int> cityCountFailSeeds = new List<int>();

    public bool Validate(string name)
    {
        return true;
    }
}

public class WorldMapTest : MonoBehaviour
{
    public GameObject worldMapManagerPrefab;
    /// <summary>
    /// When set, each map is destroyed once it has been checked, so only the results remain.
    /// </summary>
    public bool deleteGeneratedMaps;
    public List<TextAsset> testDataFiles = new List<TextAsset>();

    /// <summary>
    /// Number of maps to build when no seeds are given; the seed count replaces it otherwise.
    /// </summary>
    public int testCount = 30;

    public List<int> seedsToTest;

    private WorldMapTestData testData;
    private string startTime;

    public List<MetaFlag> metaFlagsToEnable = new List<MetaFlag>();


    // Use this for initialization
    void Start()
    {
        // Meta flags are set before the coroutine starts, so they are in place for the first map
        // generated.
        EnableMetaFlags();
        StartCoroutine("RunTest");
    }

    void EnableMetaFlags()
    {
        for (int i = 0; i < metaFlagsToEnable.Count; i++)
        {
            EventFlagManager.SetMetaFlag(metaFlagsToEnable[i].ToString(), 1);
        }
    }

    void OutputTestData()
    {
        // Application.dataPath ends in /Assets in the editor, so a project at X/Assets writes
        // reports to X/TestData/. The folder is created if missing.
        string directory = Application.dataPath.Replace("/Assets", "/TestData/");
        if (!System.IO.Directory.Exists(directory))
        {
            System.IO.Directory.CreateDirectory(directory);
        }
        JSONParser.SaveJSON(directory + "Worldmap Test - " + startTime + ".txt", testData);
    }

    void LoadTestData()
    {
        // Merges every seed from the three failure lists of each report file into seedsToTest.
        // Null file entries and seeds already present are skipped.
        for (int i = 0; i < testDataFiles.Count; i++)
        {
            if (testDataFiles[i] != null)
            {
                WorldMapTestData jsonData = JSONParser.LoadJSONTextAsset<WorldMapTestData>(testDataFiles[i]);

                for (int j = 0; j < jsonData.homeNodeConnectionFailSeeds.Count; j++)
                {
                    if (!seedsToTest.Contains(jsonData.homeNodeConnectionFailSeeds[j]))
                        seedsToTest.Add(jsonData.homeNodeConnectionFailSeeds[j]);
                }
                for (int j = 0; j < jsonData.landmarkCountFailSeeds.Count; j++)
                {
                    if (!seedsToTest.Contains(jsonData.landmarkCountFailSeeds[j]))
                        seedsToTest.Add(jsonData.landmarkCountFailSeeds[j]);
                }
                for (int j = 0; j < jsonData.cityCountFailSeeds.Count; j++)
                {
                    if (!seedsToTest.Contains(jsonData.cityCountFailSeeds[j]))
                        seedsToTest.Add(jsonData.cityCountFailSeeds[j]);
                }
            }
        }
    }

    IEnumerator RunTest()
    {
        // Slashes and colons are replaced with dashes so the date and time can form part of a file
        // name.
        startTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
        startTime = startTime.Replace("/", "-");
        startTime = startTime.Replace(":", "-");
        LoadTestData();
        testData = new WorldMapTestData();
        int count = 0;
        // With seeds listed, one map is built per seed in list order. Otherwise testCount maps
        // keep the prefab's own seed.
        if (seedsToTest.Count > 0) testCount = seedsToTest.Count;

        while (count < testCount)
        {
            GameObject go = Instantiate(worldMapManagerPrefab);
            WorldMapManager wmm = go.GetComponent<WorldMapManager>();
            wmm.testingMode = true;
            go.transform.SetParent(this.transform);
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
            if (seedsToTest.Count > 0) wmm.seed = seedsToTest[count];
            // Generation runs asynchronously; the coroutine yields a frame at a time until
            // mapHasGenerated is set.
            wmm.GenerateWorldMapAsync();
            while (!wmm.mapHasGenerated) yield return null;
            go.SetActive(true);
            ShowAllConnections(wmm);
            IterateThroughNodes(wmm);
            if (deleteGeneratedMaps) Destroy(wmm.gameObject);
            count++;
            System.GC.Collect();
        }

        // Only the first non-empty list decides which failure is reported, checked in the order
        // home connections, landmarks, cities. The test passes only if all three are empty, and
        // the report is written either way.
        if (testData.homeNodeConnectionFailSeeds.Count > 0)
        {
            PrintFailMessage(testData.homeNodeConnectionFailSeeds, "Seeds with not enough home town connections: ");
            IntegrationTest.Fail();
        }
        else if (testData.landmarkCountFailSeeds.Count > 0)
        {
            IntegrationTest.Fail();
        }
        else if (testData.cityCountFailSeeds.Count > 0)
        {
            PrintFailMessage(testData.cityCountFailSeeds, "Seeds with not enough cities: ");
            IntegrationTest.Fail();
        }

        else IntegrationTest.Pass();

        OutputTestData();
    }

    void PrintFailMessage(List<int> failedSeeds, string errorStart)
    {
        // Builds one warning line such as "prefix12, 40, ", with a separator after the last seed
        // as well.
        string debugMessage = errorStart;
        for (int i = 0; i < failedSeeds.Count; i++)
        {
            debugMessage += failedSeeds[i].ToString() + ", ";
        }
        Debug.LogWarning(debugMessage);
    }

    void ShowAllConnections(WorldMapManager wmm)
    {
        for (int i = 0; i < wmm.allConnections.Count; i++)
        {
            wmm.allConnections[i].lineInfo.gameObject.SetActive(true);
        }
    }

    List<LocationConnection> GetConnectionsForNode(WorldMapManager wmm, int x, int y)
    {
        // Linear scan over every connection. A connection counts if either its start or its end
        // lies at (x, y).
        List<LocationConnection> connections = new List<LocationConnection>();
        for (int i = 0; i < wmm.allConnections.Count; i++)
        {
            if ((wmm.allConnections[i].start.x == x && wmm.allConnections[i].start.y == y) || 
                (wmm.allConnections[i].end.x == x && wmm.allConnections[i].end.y == y))
            {
                connections.Add(wmm.allConnections[i]);
            }
        }

        return connections;
    }

    void IterateThroughNodes(WorldMapManager wmm)
    {
        int landmarkCount = 0;
        int cityCount = 0;

        // Scans every grid cell, logs each location, and counts landmarks and cities. Connections
        // are checked only on the cell holding the starting city's location info.
        for (int i = 0; i < wmm.worldMap.GetLength(0); i++)
        {
            for (int j = 0; j < wmm.worldMap.GetLength(1); j++)
            {
                if (wmm.worldMap[i, j].locationInfo != null)
                {
                    Debug.Log(i + ", " + j + ": " + wmm.worldMap[i, j].locationInfo.name);
                    Debug.Log(i + ", " + j + ": " + wmm.worldMap[i, j].locationInfo.locationType);
                    Debug.Log(i + ", " + j + ": " + wmm.worldMap[i, j].locationInfo.baseTileType);
                    
                    if (wmm.worldMap[i, j].locationInfo.mapInfo != null)
                    {
                        Debug.Log(i + ", " + j + ": " + wmm.worldMap[i, j].locationInfo.mapInfo.name);
                    }

                    switch (wmm.worldMap[i, j].locationInfo.locationType)
                    {
                        case WorldMapLocationType.landmark:
                            landmarkCount++;
                            break;
                        case WorldMapLocationType.city:
                            cityCount++;
                            if (wmm.startCityLocationInfo == wmm.worldMap[i, j].locationInfo)
                            {
                                CheckForHomeTownConnections(wmm, i, j);
                            }
                            break;
                    }
                }
            }
        }

        // A map fails with no landmark, or with one city or fewer. For example, cityCount 1
        // records the seed as a city failure.
        if (landmarkCount <= 0) testData.landmarkCountFailSeeds.Add(wmm.seed);
        if (cityCount <= 1) testData.cityCountFailSeeds.Add(wmm.seed);
    }

    void CheckForHomeTownConnections(WorldMapManager wmm, int x, int y)
    {
        Debug.Log( x + ", " + y + ": " + wmm.worldMap[x,y].locationInfo.locationName + " Hometown found. ");
        int numConnections = GetConnectionsForNode(wmm, x, y).Count;

        // Fewer than two connections fails, so a home city with exactly one connection records the
        // seed.
        if (numConnections < 2)
        {
            Debug.LogWarning(wmm.seed + ": NOT ENOUGH CONNECTIONS FOUND");
            testData.homeNodeConnectionFailSeeds.Add(wmm.seed);
            return;
        }        
    }
}
