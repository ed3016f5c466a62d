/*
 * Runs the end-of-game sequence. It parks and hides the player objects and stops music and
 * gameplay input. It then picks one constellation per occupied player slot, writes a myth and
 * memorial data for each into the combined meta save, and queues events for the night sky, each
 * player's myth, newly unlocked static constellations and the closing dialogues. Every random
 * choice draws from one System.Random seeded from the world seed, so the same world yields the
 * same constellations and myths. The lists passed between steps are indexed by player slot, with
 * null or empty entries for unoccupied slots.
 */
using System;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class EndGameManager : MonoBehaviour {

    /// <summary>
    /// Source of the static, locked and fallback constellation lists, and of each player's valid
    /// constellations.
    /// </summary>
    public MetaUnlockData metaUnlockData;
    MythGenerationManager mgr;

    /// <summary>
    /// Expects a MythGenerationManager on the same GameObject, which GenerateMyth uses to write the
    /// myth text.
    /// </summary>
    void Awake()
    {
        mgr = GetComponent<MythGenerationManager>();
    }

    public void BeginEndGameSequence()
    {
        // Player control objects are moved under a new holder parented to this manager, and their
        // sprites are hidden.
        GameObject playerHolder = new GameObject("PlayerHolder");
        foreach (PlayerData playerData in PlayerManager.Players)
        {
            if(playerData.controls != null)
            {
                playerData.controls.transform.parent = playerHolder.transform;

                SpriteRenderer rend = playerData.controls.GetComponent<SpriteRenderer>();
                if(rend)
                {
                    rend.enabled = false;
                }
            }
        }
        playerHolder.transform.parent = transform;

        UIManager.SetBossHealthBarVisible(false);
        MusicManager.StopAllMusic();

        // Only menu input stays available from here on.
        PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);

        EventManager.AddEvent(new EventData(EventDataType.ShowGameEndNightSky));

        // Meta data is loaded before any of it is read or written below.
        SaveManager.LoadMetaData();

        /////
        // Generating myth
        /////

        int seedCache = UnityEngine.Random.seed;
        // Seeded from the world seed plus a fixed offset, so the results repeat for the same
        // world. Unity's global seed is recorded just above and compared afterward, and a
        // difference is logged as nondeterministic generation.
        System.Random rng = new System.Random(WorldMapManager.instance.seed+3421);

        // Must run before GenerateMyth: both draw from rng, and swapping them would change which
        // values each receives.
        var dynamicConstellations = GetConstellations(rng);

        // Generate new game-relative metadata
        SaveManager.GenerateEndGameMetaData();

        // Generate myths for the selected constellations.
        var selectedConstellations = GenerateMyth(dynamicConstellations, rng);

        // Set up constellation display elements
        ShowNewDynamicConstellations(dynamicConstellations, selectedConstellations);
        // Static unlock events are queued after every FinalMyth event.
        ShowNewStaticConstellations(GetStaticConstellations());

        if (seedCache != UnityEngine.Random.seed)
        {
            Debug.LogError("Detected nondeterministic random number generation during myth generation.");
        }

        // The camera stops following the players.
        CameraManager.Instance.trackingTarget.GetComponent<TrackingCameraTarget>().trackPlayers = false;

        EventManager.AddEvent(new EventData(EventDataType.GameEnd, EventEndTrigger.Immediate));
        EventManager.AddEvent(new EventData(EventDataType.ShowGameEndDialogue, EventEndTrigger.Immediate));

        // The relaunch dialog is queued only for an online game over.
        if(GameManager.Instance.isOnlineGameOver)
        {
            EventManager.AddEvent(new EventData(EventDataType.ShowRelaunchDialog, EventEndTrigger.Immediate));
        }
    }

    /// <summary>
    /// Builds one meta record per slot from the chosen constellations and returns them in slot
    /// order, with null for empty slots. Each record is stored in the combined meta save under its
    /// constellation flag, replacing any earlier one. The flag's name is mapped in metaEventFlags
    /// to the 1-based player number, so slot 0 maps to 1. If an occupied slot has no constellation,
    /// the loop stops and later slots get no entry.
    /// </summary>
    private List<MetaSaveData.ConstellationData> GenerateMyth(
        List<ConstellationData> constellations, System.Random rng)
    {
        var metaEventFlags = SaveManager.Instance.combinedMetaSaveData.metaEventFlags;
        var constellationData = SaveManager.Instance.combinedMetaSaveData.constellationData;
        List<MetaSaveData.ConstellationData> selectedConstellations = new List<MetaSaveData.ConstellationData>();

        for (int i = 0; i < PlayerManager.PlayerSlotCount; i++)
        {
            PlayerData pd = PlayerManager.GetPlayerInSlot(i);
            if (pd != null)
            {
                // if pd not null but there's no constellation found then something went really wrong.
                if (constellations[i] == null)
                {
                    Debug.LogError("Player " + (i+1) + ": no valid constellations found!");
                    break;
                }

                // Generate myth
                MetaSaveData.ConstellationData data = new MetaSaveData.ConstellationData();
                // Added before it is filled in; the save references the same object, so the
                // assignments below reach both.
                selectedConstellations.Add(data);

                // set event metaflags
                if (constellationData.ContainsKey(constellations[i].flag))
                {
                    metaEventFlags[constellations[i].flag.ToString()] = i + 1;
                    constellationData[constellations[i].flag] = data;
                }
                else
                {
                    metaEventFlags.Add(constellations[i].flag.ToString(), i + 1);
                    constellationData.Add(constellations[i].flag, data);
                }

                data.mythText = mgr.GenerateMyth(pd, constellations[i].flag, rng);
                data.isNew = true;
                data.playerName = pd.playerName;
                data.playerClass = pd.playerClass;
                data.homeTown = PlayerManager.Instance.partyData.homeTown;
                // Compared by reference against the party's current leader.
                data.isLeader = PlayerManager.currentLeader == pd;
                data.gender = pd.playerClassData.gender;
                data.constellationName = ScriptLocalization.Get("Constellation/" + constellations[i].flag.ToString() + "_name");
                data.colorPalette = pd.playerPaletteIndex;
                data.playerSaveData = new PlayerSaveData(pd);
                // Endings not listed leave wasVictorious at its default value.
                switch (GameManager.Instance.ending)
                {
                    case EndingType.BasicFail:
                    case EndingType.AdvancedFail:
                    case EndingType.RealFinalBad:
                        data.wasVictorious = false;
                        break;
                    case EndingType.BasicWin:
                    case EndingType.AdvancedWin:
                    case EndingType.RealFinal:
                    case EndingType.Charmed:
                        data.wasVictorious = true;
                        break;
                    default:
                        break;
                }

                // The leader's record also becomes the hero memorial for the party's home town; a
                // town not listed gets no memorial.
                if (data.isLeader)
                {
                    Debug.Log("Player " + i + " is leader");
                    switch (data.homeTown)
                    {
                        case HomeTown.HomeDesert:
                            SaveManager.Instance.combinedMetaSaveData.desertHeroMemorialData = data;
                            break;
                        case HomeTown.HomeForest:
                            SaveManager.Instance.combinedMetaSaveData.forestHeroMemorialData = data;
                            break;
                        case HomeTown.HomeMountain:
                            SaveManager.Instance.combinedMetaSaveData.mountainHeroMemorialData = data;
                            break;
                        case HomeTown.HomeRiver:
                            SaveManager.Instance.combinedMetaSaveData.riverHeroMemorialData = data;
                            break;
                        case HomeTown.HomeSnow:
                            SaveManager.Instance.combinedMetaSaveData.snowHeroMemorialData = data;
                            break;
                        default:
                            break;
                    }
                }
                else { Debug.Log("Player " + i + " is not leader"); }
            }
            else
            {
                selectedConstellations.Add(null);
            }
        }

        return selectedConstellations;
    }

    /// <summary>
    /// Queues one FinalMyth event per slot that received a record, carrying the 1-based player
    /// number, the constellation and its myth text.
    /// </summary>
    void ShowNewDynamicConstellations(List<ConstellationData> constellations, List<MetaSaveData.ConstellationData> selectedConstellations)
    {
        for (int i = 0; i < constellations.Count; i++)
        {
            if (selectedConstellations[i] != null)
            {
                EventManager.AddEvent(new EventData(EventDataType.FinalMyth, EventEndTrigger.WaitForFinishEvent)
                {
                    dominantPlayer = i + 1,
                    constellationData = constellations[i],
                    dialogueText = selectedConstellations[i].mythText
                });
            }
        }
    }

    /// <summary>
    /// Queues an unlock event for each given constellation whose flag is not yet a key in the meta
    /// save's event flags.
    /// </summary>
    public void ShowNewStaticConstellations(List<ConstellationData> constellations)
    {
        Debug.Log("Checking " + constellations.Count + " constellations");
        for (int i=0; i < constellations.Count; i++) {
            Debug.Log("Checking if constellation is new: " + constellations[i].flag.ToString());
            if (!SaveManager.Instance.msd.metaEventFlags.ContainsKey(constellations[i].flag.ToString())) {
                Debug.Log("Showing new event " + constellations[i].flag.ToString());
                EventManager.AddEvent(new EventData(EventDataType.ConstellationUnlock, EventEndTrigger.WaitForFinishEvent)
                {
                    constellationData = constellations[i]
                });
            }
        }
    }

    /// <summary>
    /// Collects static constellations that are not unlocked at start and whose flag has a count of
    /// at least 1 in this playthrough's unlock flags.
    /// </summary>
    List<ConstellationData> GetStaticConstellations()
    {
        List<ConstellationData> data = new List<ConstellationData>();
        Dictionary<string, int> unlockFlags = SaveManager.Instance.gsd.playthroughUnlocks.metaEventFlags;

        for (int i=0; i < metaUnlockData.staticConstellations.Count; i++) {
            if (!(metaUnlockData.staticConstellations[i].unlockedAtStart)) {
                string cName = metaUnlockData.staticConstellations[i].flag.ToString();
                if (unlockFlags.ContainsKey(cName) && unlockFlags[cName] >= 1) {
                    data.Add(metaUnlockData.staticConstellations[i]);
                }
            }
        }

        return data;
    }

   	/// <summary>
   	/// Picks an index uniformly in [0, list.Count) from rng, so each pick is part of the same
   	/// seeded sequence.
   	/// </summary>
   	T RandomElementFrom<T>(List<T> list, System.Random rng)
	{
 		return list[rng.Next(list.Count)];
 	}

    /// <summary>
    /// Chooses one constellation per slot, with null for empty slots. A player with valid options
    /// takes the first of them still in the locked list, otherwise a random one. A player with no
    /// options takes a random unused fallback, or any fallback once all are used. Each pick is
    /// removed from every player's options and from the unused-fallback and locked lists. Example:
    /// two players both valid for A and B, with B locked: player 1 gets B, leaving player 2 only A.
    /// </summary>
    public List<ConstellationData> GetConstellations(System.Random rng)
    {
        // Get the valid constellation options for each player.
        List<List<ConstellationData>> playerConstellations = new List<List<ConstellationData>>();
        for (int i=0; i < PlayerManager.PlayerSlotCount; i++)
        {
            var data = PlayerManager.GetPlayerInSlot(i);
            if (data != null)
            {
                playerConstellations.Add(metaUnlockData.GetValidConstellationData(data));
            }
            else
            {
                playerConstellations.Add(new List<ConstellationData>());
            }
        }

        // Generate midpoints for each player, favoring locked constellations.
        List<ConstellationData> midpoints = new List<ConstellationData>();
        List<ConstellationData> finalProtectedData = metaUnlockData.GetLockedConstellationData();
        List<ConstellationData> fallbackConstellationData = metaUnlockData.GetFallbackConstellationData();
        List<ConstellationData> unusedFallback = new List<ConstellationData>(fallbackConstellationData);

        for (int i = 0; i < PlayerManager.PlayerSlotCount; i++)
        {
            if (PlayerManager.GetPlayerInSlot(i) == null)
            {
                midpoints.Add(null);
                continue;
            }

            ConstellationData midpoint = null;

            // If player had viable constellations, try to pick one.
            if (playerConstellations[i].Count > 0) {

                // First, check locked constellations.
                foreach (var cData in playerConstellations[i]) {
                    // Options are scanned in the player's own order, so the first locked match
                    // wins.
                    midpoint = finalProtectedData.Find(x => x.flag == cData.flag);
                    if (midpoint != null) {
                        Debug.Log("Found a locked constellation: " + midpoint.flag);
                        break; // If one is found, stop looking.
                    }
                }

                // If no protected constellations were found, try to pick a random one.
                if (midpoint == null) {
                    midpoint = RandomElementFrom<ConstellationData>(playerConstellations[i], rng);
                }
            }
            // If player has no more constellations, user fallback:
            else
            {
                if (unusedFallback.Count > 0)
                {
                    Debug.LogWarning("Using unused fallback constellation");
                    midpoint = RandomElementFrom<ConstellationData>(unusedFallback, rng);
                }
                // If no fallback constellations are left, this is some bad behavior.
                else
                {
                    Debug.LogError("Out of unused fallback constellations");
                    // In this branch the pick may repeat one already given to another player.
                    midpoint = RandomElementFrom<ConstellationData>(fallbackConstellationData, rng);
                }
            }

            // Add midpoint
            midpoints.Add(midpoint);

            // Remove selected midpoint, if there was one selected.
            if (midpoint != null)
            {
                // Removes the pick from each player's option list. The fallback and locked
                // removals sit in the same loop but only have an effect on its first pass.
                for (int j=0; j < playerConstellations.Count; j++)
                {
                    playerConstellations[j].Remove(midpoint);
                    unusedFallback.Remove(midpoint);
                    finalProtectedData.Remove(midpoint);
                }

                // midpoints[i] is this slot's entry, because exactly one item per slot has been
                // added so far.
                Debug.Log("Player " + (i + 1) + " received " + midpoints[i].flag.ToString());
            }
        }

        return midpoints;
    }

}
