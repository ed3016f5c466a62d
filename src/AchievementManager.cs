/*
 * Unlocks platform achievements from game endings, story flags, arena waves and the persistent
 * meta save, and sends each unlock to Steam, GOG Galaxy, both or neither. Awake looks for marker
 * files to decide which backends to use, and it records the choice in the static usingSteam and
 * usingGogGalaxy flags. The static hooks test their conditions against the lookup tables and the
 * current party or save data, then call UnlockAchievement, which uses the enum member's name as
 * the platform id. Until Awake has run, both flags are false, so any hook called before then
 * unlocks nothing. No record of past unlocks is kept here, so every call whose condition still
 * holds requests the unlock again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Linq;

/// <summary>
/// Unlocks achievements depending on save data
/// </summary>
public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// An empty file at the root of the game directory that must exist to enable GOG Galaxy
    /// </summary>
    private const string gogGalaxyMarkerPath = "use_gog_galaxy";

    /// <summary>
    /// An empty file at the root of the game directory that must exist to enable Steam
    /// </summary>
    private const string steamMarkerPath = "use_steam";

    /// <summary>
    /// True if using the Steam Manager (determined by a marker file)
    /// </summary>
    public static bool usingSteam;
    /// <summary>
    /// Set to true in Awake when the GOG Galaxy marker file exists. It is independent of
    /// usingSteam, so both backends can be active at once and each unlock is then sent to both.
    /// </summary>
    public static bool usingGogGalaxy;

    /// <summary>
    /// Assigned in Awake only when the Steam marker exists, and left null otherwise.
    /// </summary>
    private static SteamManager _steamManager;

    /// <summary>
    /// Achievement unlocks for each the 7 game endings
    /// </summary>
    private static readonly Dictionary<EndingType, AchievementKey> EndingAchievements =
        new Dictionary<EndingType, AchievementKey>()
        {
            {EndingType.BasicFail, AchievementKey.ANewAge},
            {EndingType.BasicWin, AchievementKey.Abandoned},
            {EndingType.AdvancedFail, AchievementKey.Forgotten},
            {EndingType.AdvancedWin, AchievementKey.Punishment},
            {EndingType.RealFinalBad, AchievementKey.Heartbroken},
            {EndingType.RealFinal, AchievementKey.Forgiveness},
            {EndingType.Charmed, AchievementKey.Elopement},
        };

    /// <summary>
    /// Achievement unlocks for MetaEventFlags, which persist across NG+ for the lifetime of a save file
    /// </summary>
    private static readonly Dictionary<string, AchievementKey> MetaFlagAchievements =
        new Dictionary<string, AchievementKey>()
        {
            {MetaFlag.TALK_TO_ANIMALS.ToString(), AchievementKey.BeastTongue},
            {MetaFlag.TALK_TO_SPIRITS.ToString(), AchievementKey.SpiritTongue},
            {MetaFlag.CHAR_SUNCULTIST.ToString(), AchievementKey.Betrayal},
            {MetaFlag.CHAR_SONGWEAVER.ToString(), AchievementKey.MoonChild},
            {MetaFlag.PALETTE_WITCH.ToString(), AchievementKey.AncestralStrength},
            {MetaFlag.PALETTE_DRUID.ToString(), AchievementKey.AncestralCourage},
            {MetaFlag.PALETTE_SPELLBLADE.ToString(), AchievementKey.AncestralGrace},
            {MetaFlag.PALETTE_RITUALIST.ToString(), AchievementKey.AncestralInsight},
            {MetaFlag.PALETTE_SONGWEAVER.ToString(), AchievementKey.AncestralSong},
            {MetaFlag.PALETTE_SUNCULTIST.ToString(), AchievementKey.AncestralConflict},
            {MetaFlag.BIOME_RIVER.ToString(), AchievementKey.TheUfratuRiver},
            {MetaFlag.HOME_MOUNTAIN_VILLAGE.ToString(), AchievementKey.TheHighTribes},
            {MetaFlag.HOME_RIVER_VILLAGE.ToString(), AchievementKey.TheCelestin},
            {MetaFlag.CHAR_SNOWDANCER.ToString(), AchievementKey.Dancer},
        };

    /// <summary>
    /// Achievement unlocks for particular story events triggered in the current game (game progress not persisted between games)
    /// </summary>
    private static readonly Dictionary<string, AchievementKey> StoryFlagAchievements =
        new Dictionary<string, AchievementKey>()
        {
            {"FamiliarGryphon", AchievementKey.MightyZiz},
            {"FamiliarBoar", AchievementKey.Hildsvinni},
            {"WildmanVisit", AchievementKey.RealEnkidu},
            {"MaenadVisited", AchievementKey.SpiritOfDance},
            {"HarpyVisited", AchievementKey.PazuzaTheWindSpirit},
            {"ZigguratEnter", AchievementKey.IntrepidExplorer},
            {"DamuVisit", AchievementKey.Groupie},
            {"RiverQueenCursed", AchievementKey.TheCurseOfKun},
            {"HumbabaKilled", AchievementKey.Humbaba},
            {"SpiritGuardianDefeated", AchievementKey.SpiritGuardian},
        };

    /// <summary>
    /// The completion of all palettes
    /// </summary>
    private static readonly List<string> PaletteMetaFlags = new List<string>()
        {
            MetaFlag.PALETTE_WITCH.ToString(),
            MetaFlag.PALETTE_DRUID.ToString(),
            MetaFlag.PALETTE_SPELLBLADE.ToString(),
            MetaFlag.PALETTE_RITUALIST.ToString(),
            MetaFlag.PALETTE_SONGWEAVER.ToString(),
            MetaFlag.PALETTE_SUNCULTIST.ToString(),
        };

    /// <summary>
    /// The world statues in each village
    /// </summary>
    private static readonly List<string> StatueMetaFlags = new List<string>()
        {
            MetaFlag.VILLAGE_STATUE_DESERT.ToString(),
            MetaFlag.VILLAGE_STATUE_JUNGLE.ToString(),
            MetaFlag.VILLAGE_STATUE_MOUNTAIN.ToString(),
            MetaFlag.VILLAGE_STATUE_RIVER.ToString(),
        };

    /// <summary>
    /// The main character classes in the Issarian cycle
    /// </summary>
    private static readonly List<PlayerClass> IssarianCycleClasses = new List<PlayerClass>()
        {
            PlayerClass.Spellblade,
            PlayerClass.Ritualist,
            PlayerClass.Druid,
            PlayerClass.Witch,
            PlayerClass.SunCultist,
            PlayerClass.Songweaver,
        };

    /// <summary>
    /// The Steam Manager when using Steam, or <code>null</code> when not initialised or not using Steam
    /// </summary>
    public static SteamManager SteamManager
    {
        // Returns the component only when it exists and the SteamManager type's static Initialized
        // flag is true, so callers get null both without Steam and when Steam has not initialised.
        // The global:: prefix is required because inside this class the bare name SteamManager
        // refers to this property.
        get { return _steamManager != null && global::SteamManager.Initialized ? _steamManager : null; }
    }


    /// <summary>
    /// The unlock keys for achievements
    /// </summary>
    private enum AchievementKey
    {
        // EndGame Endings
        ANewAge,
        Abandoned,
        Forgotten,
        Punishment,
        Heartbroken,
        Forgiveness,
        Elopement,
        WarsWithinWars,
        TheMelodyWithin,
        CloneWars,
        Theology,

        // MetaSaveData MetaEventFlags
        BeastTongue,
        SpiritTongue,
        Betrayal,
        MoonChild,
        AncestralStrength,
        AncestralCourage,
        AncestralGrace,
        AncestralInsight,
        AncestralSong,
        AncestralConflict,

        // GameManager events
        MightyZiz,
        Hildsvinni,
        RealEnkidu,
        SpiritOfDance,
        PazuzaTheWindSpirit,
        IntrepidExplorer,
        Groupie,

        // Etc
        TheCurseOfKun,
        Humbaba,
        SpiritGuardian,
        TheIssarianCycle,
        TheCelestialMap,
        TheUfratuRiver,
        TheHighTribes,
        TheCelestin,
        Treasurer,
        Cooking101,
        MasterChef,
        AncestralPower,
        Loremaster,
        FinalVictory,
        Legendary,
        Demigod,
        Dancer,
        AncestralArtistry,
        Chilled,
    }

    private void Awake()
    {
        // Keeps this object alive across scene loads, so the platform components added below stay
        // alive with it.
        DontDestroyOnLoad(gameObject);
        // Both flags are reset before the checks, so each Awake rebuilds them from the files now
        // on disk rather than keeping an earlier value.
        usingSteam = false;
        usingGogGalaxy = false;

        // Only the file's existence is checked, at Application.dataPath followed by
        // "/use_gog_galaxy"; its contents are never read.
        if (File.Exists(Application.dataPath + "/" + gogGalaxyMarkerPath))
        {
            Debug.Log(@"AchievementManager: using Gog Galaxy");
            usingGogGalaxy = true;
            gameObject.AddComponent<GogGalaxyManager>();
        }

        // This check is not an else branch, so if both marker files are present then both backends
        // are enabled.
        if (File.Exists(Application.dataPath + "/" + steamMarkerPath))
        {
            Debug.Log(@"AchievementManager: using Steam");
            usingSteam = true;
            // The reference is kept so the SteamManager property can return it once Steam reports
            // that it is initialised.
            _steamManager = gameObject.AddComponent<SteamManager>();
        }
    }

    private void Update()
    {
    }

    /// <summary>
    /// To be invoked when the game ends, checks for ending achievements
    /// </summary>
    public static void OnEndGame(EndingType endType)
    {
        // An ending with no entry in the table unlocks no ending achievement, but the party and
        // resource checks below still run.
        if (EndingAchievements.ContainsKey(endType))
        {
            UnlockAchievement(EndingAchievements[endType]);
        }

        // The party checks read whoever is in PlayerManager.Players at call time. Treasurer needs
        // one player holding more than 500 opals: 501 qualifies, 500 does not, and opals are not
        // added up across players.
        var players = PlayerManager.Players;

        // Game Completion Achievements
        if (endType == EndingType.BasicFail || endType == EndingType.AdvancedWin)
        {
            // WarsWithinWars needs a BasicFail or AdvancedWin ending and at least one SunCultist
            // in the party.
            if (players.Any(p => p.playerClass == PlayerClass.SunCultist))
                UnlockAchievement(AchievementKey.WarsWithinWars);
        }

        if (endType == EndingType.RealFinal)
        {
            if (players.Any(p => p.playerClass == PlayerClass.Songweaver))
                UnlockAchievement(AchievementKey.TheMelodyWithin);
        }

        // Player Party Achievements
        if (players.Count == 4 && players.All(p => p.playerClass == players[0].playerClass))
            UnlockAchievement(AchievementKey.CloneWars);

        // CloneWars needs exactly four players who all share players[0]'s class. Theology needs
        // exactly two players, one SunCultist and one Songweaver; a pair of two SunCultists fails
        // the second Any.
        if (players.Count == 2)
        {
            if (players.Any(p => p.playerClass == PlayerClass.SunCultist))
            {
                if (players.Any(p => p.playerClass == PlayerClass.Songweaver))
                    UnlockAchievement(AchievementKey.Theology);
            }
        }

        // Resource Achievements
        if (players.Any(p => p.stats.opals > 500))
            UnlockAchievement(AchievementKey.Treasurer);
    }

    /// <summary>
    /// Matches the key against the story table by exact string, ignores unknown keys, and unlocks
    /// again every time a listed flag fires.
    /// </summary>
    public static void OnEventFlagTriggered(string key)
    {
        if (StoryFlagAchievements.ContainsKey(key))
        {
            UnlockAchievement(StoryFlagAchievements[key]);
        }
    }

    /// <summary>
    /// Re-checks the whole meta save on every call. It also reads
    /// GameManager.Instance.EndGameManager and CookingManager.Instance, so both must exist when
    /// this runs.
    /// </summary>
    public static void OnMetaSave(MetaSaveData msd)
    {
        // General Flags
        foreach (var metaEventFlag in msd.metaEventFlags.Keys)
        {
            // Only the dictionary keys are checked, so a flag counts as soon as it is present,
            // whatever its value.
            if (MetaFlagAchievements.ContainsKey(metaEventFlag))
            {
                UnlockAchievement(MetaFlagAchievements[metaEventFlag]);
            }
        }

        // All Palettes
        if (PaletteMetaFlags.All(flag => msd.metaEventFlags.ContainsKey(flag)))
        {
            // All six palette keys must be present for this. The Snowdancer palette is not in that
            // list and unlocks AncestralArtistry on its own instead.
            UnlockAchievement(AchievementKey.AncestralPower);
        }

        if (msd.metaEventFlags.ContainsKey(MetaFlag.PALETTE_SNOWDANCER.ToString()))
        {
            UnlockAchievement(AchievementKey.AncestralArtistry);
        }

        // All Statues
        if (StatueMetaFlags.All(flag => msd.metaEventFlags.ContainsKey(flag)))
        {
            // Needs the statue flags from all four villages.
            UnlockAchievement(AchievementKey.Loremaster);
        }

        // Celestial map progress
        var metaUnlockData = GameManager.Instance.EndGameManager.metaUnlockData;
        // A constellation only counts while isActive; inactive ones pass through the !isActive
        // short-circuit. Both lists must pass, and because All is true on an empty list, having no
        // active constellations also unlocks this.
        if (metaUnlockData.staticConstellations.All(c => !c.isActive || msd.metaEventFlags.ContainsKey(c.flag.ToString())) &&
            metaUnlockData.constellations.All(c => !c.isActive || msd.metaEventFlags.ContainsKey(c.flag.ToString()))
        )
        {
            UnlockAchievement(AchievementKey.TheCelestialMap);
        }

        // Issarian cycle final character events
        if (IssarianCycleClasses.All(playerClass => (
            msd.constellationData.Values.Any(
                constellationData => constellationData.playerClass == playerClass))))
        {
            // Each of the six listed classes must appear as the playerClass of at least one
            // constellationData entry. For example, if five classes are recorded and Songweaver is
            // missing, nothing unlocks.
            UnlockAchievement(AchievementKey.TheIssarianCycle);
        }

        // Cooking achievements
        var cookingIngredients = CookingManager.Instance.AllIngredients;
        // Null or empty ingredient arrays are rejected explicitly, because All would otherwise
        // return true on an empty array. Every ingredient's type name must then appear in
        // IngredientsUnlocked.
        if (cookingIngredients != null && cookingIngredients.Length > 0 && cookingIngredients.All(ingredient =>
            msd.cookingMetaData.IngredientsUnlocked.Any(unlockedIngredient =>
                unlockedIngredient == ingredient.type.ToString()
            )
        ))
        {
            UnlockAchievement(AchievementKey.Cooking101);
        }

        // Unlocks as soon as the ICE ingredient's name is in the unlocked list.
        if (msd.cookingMetaData.IngredientsUnlocked.Any(unlockedIngredient =>
            unlockedIngredient == CookingIngredient.IngredientType.ICE.ToString()
        ))
        {
            UnlockAchievement(AchievementKey.Chilled);
        }

        // Collects the dishes produced by the unlocked recipe mixes. Mixes that resolve to null or
        // to a BAD dish are skipped, and the set collapses repeated results.
        HashSet<CookingResult> cookedDishes = new HashSet<CookingResult>();
        foreach (var recipeMixString in msd.cookingMetaData.RecipesUnlocked)
        {
            var dish = CookingManager.Instance.GetResultFromMixString(recipeMixString);
            if (dish != null && dish.quality != CookingResult.Quality.BAD)
            {
                cookedDishes.Add(dish);
            }
        }

        var allDishes = CookingManager.Instance.AllDishes;
        // Uses the same null and empty guard as Cooking101. BAD dishes are exempt, and every other
        // dish must be among the cooked results.
        if (allDishes != null && allDishes.Length > 0 && allDishes.All(dish =>
            dish.quality == CookingResult.Quality.BAD || cookedDishes.Contains(dish)
        ))
        {
            UnlockAchievement(AchievementKey.MasterChef);
        }
    }

    private static void CheckClassConstellation(MetaSaveData msd, PlayerClass playerClass, MetaFlag constellationFlag,
        AchievementKey achievementKey)
    {
        // The ContainsKey check comes first, so a missing flag returns quietly instead of making
        // the indexer throw.
        if (msd.constellationData.ContainsKey(constellationFlag) &&
            msd.constellationData[constellationFlag].playerClass == playerClass)
        {
            UnlockAchievement(achievementKey);
        }
    }

    public static void OnGraveyardArenaCleared(int waveCount)
    {
        // The thresholds add up: 25 waves unlocks FinalVictory and Legendary, 30 or more adds
        // Demigod, and 9 unlocks nothing.
        if (waveCount >= 10)
        {
            UnlockAchievement(AchievementKey.FinalVictory);
        }

        if (waveCount >= 20)
        {
            UnlockAchievement(AchievementKey.Legendary);
        }

        if (waveCount >= 30)
        {
            UnlockAchievement(AchievementKey.Demigod);
        }
    }


    private static void UnlockAchievement(AchievementKey key)
    {
        // The enum member's name is sent as the platform achievement id, so MightyZiz becomes
        // "MightyZiz", and renaming a member changes the id that is sent.
        var keyName = key.ToString();
        if (usingSteam)
        {
            UnlockSteamAchievement(keyName);
        }

        // This is not an else branch, so with both backends enabled the same id goes to each.
        if (usingGogGalaxy)
        {
            GogGalaxyManager.UnlockAchievement(keyName);
        }
    }

    /// <summary>
    /// Manages the steam achievements
    /// </summary>
    private static void UnlockSteamAchievement(string achievement)
    {
        // Any exception from the Steam calls is logged and not rethrown, so a failed unlock does
        // not interrupt the game code that called the hook.
        try
        {
            bool achievementState;
            SteamUserStats.GetAchievement(achievement, out achievementState);
            SteamUserStats.SetAchievement(achievement);
            // Stats are stored after every single SetAchievement, so each unlock is sent on its
            // own instead of being batched.
            SteamUserStats.StoreStats();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
