/*
 * Keeps player settings in PlayerPrefs and applies them: mixer volumes, screen resolution and
 * fullscreen, vertical sync, localization language, difficulty and unlockable familiars.
 * Everything is reached through static members, and most of them read the scene object stored in
 * instance, so that field must be set before they are called. Load reads the stored values and
 * applies them. Save captures the current mixer values and indexes and flushes PlayerPrefs. Revert
 * restores resolution and difficulty from the last save, and difficulty changes made on the server
 * are also pushed to GameSync's network setting.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections.Generic;
using I2.Loc;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// The volume setters map a slider value v to v * 48 - 48. So 1 gives 0, 0.5 gives -24 and 0
    /// gives -48.
    /// </summary>
    public const float MASTER_VOLUME_SCALE = 48;
    public const float MUSIC_VOLUME_SCALE = 48;
    public const float SFX_VOLUME_SCALE = 48;

    public AudioMixer masterMixer;

    public List<string> languages = new List<string>();
    /// <summary>
    /// Index into LocalizationManager's language list. SetLanguageIndex sets it and Save writes it.
    /// </summary>
    public static int languageIndex = 0;

    /// <summary>
    /// Index into resolutions. Load replaces this default with the stored index or the one matching
    /// the screen.
    /// </summary>
    public static int resolutionIndex = 9;
    public MHResolution[] resolutions = new MHResolution[1];

    /// <summary>
    /// Applied through SetScreenResolution and stored by Save as FullScreen 0 or 1.
    /// </summary>
    public static bool WantsFullScreen;

    private static int _difficultyIndex = 1; //Default to normal is 1
    public static int DifficultyIndex
    {
        get
        {
            return _difficultyIndex;
        }
        // Only the server forwards the value to GameSync. Indexes outside 0 to 2 are stored but
        // not forwarded.
        set
        {
            _difficultyIndex = value;

            if(GameSync.IsServer())
            {
                switch (_difficultyIndex)
                {
                    case 0:
                        GameSync.instance.NetworkdifficultySetting = Difficulty.EASY;
                        break;
                    case 1:
                        GameSync.instance.NetworkdifficultySetting = Difficulty.NORMAL;
                        break;
                    case 2:
                        GameSync.instance.NetworkdifficultySetting = Difficulty.HARD;
                        break;
                }
            }
        }
    }

    public static SettingsManager instance;

    public Font japanFont, chineseFont, otherFont;

    [Serializable]
    public class UnlockableFamiliar
    {
        public string name;
        public FamiliarType familiarType;
        public PassphraseData passphraseData;
        /// <summary>
        /// A familiar counts as unlocked when this key exists in PlayerPrefs; the stored value
        /// itself is not checked.
        /// </summary>
        public string PlayerPrefsKey
        {
            get
            {
                return "HasFamiliar_" + familiarType.ToString();
            }
        }

        public string LocalizedName
        {
            get
            {
                // Looks up the localization term Pause/Familiar_Choice_ followed by the type name.
                return ScriptLocalization.Get("Pause/Familiar_Choice_" + familiarType.ToString(), false);
            }
        }
    }

    [SerializeField]
    private List<UnlockableFamiliar> unlockableFamiliars = new List<UnlockableFamiliar>();

    private void Awake()
    {
    }

    //------------------ Back Stuffs ------------------ //

    public static void UnlockFamiliarsWithPassphrase(string passphrase)
    {
        // Every familiar whose passphrase matches is unlocked, so one phrase can unlock several
        // familiars.
        foreach (UnlockableFamiliar uf in instance.unlockableFamiliars)
        {
            if (uf.passphraseData.CheckPassphrase(passphrase))
            {
                PlayerPrefs.SetInt(uf.PlayerPrefsKey, 1);
                PlayerPrefs.Save();
            }
        }
    }

    public static UnlockableFamiliar GetChosenFamiliar()
    {
        if (PlayerPrefs.HasKey("ChosenFamiliar"))
        {
            // The stored string is compared with each familiar's type name. The empty string
            // written by SetChosenFamiliar(null) matches none, so null comes back.
            return instance.unlockableFamiliars.Find(f => { return f.familiarType.ToString() == PlayerPrefs.GetString("ChosenFamiliar"); });
        }
        
        return null;
    }

    public static void SetChosenFamiliar(UnlockableFamiliar familiar)
    {
        // Passing null clears the choice by storing an empty string instead of deleting the key.
        string familiarName = string.Empty;

        if(familiar != null)
        {
            familiarName = familiar.familiarType.ToString();
        }

        PlayerPrefs.SetString("ChosenFamiliar", familiarName);
        PlayerPrefs.Save();
    }

    public static List<UnlockableFamiliar> GetUnlockedFamiliars()
    {
        // The HasBackerFamiliar key grants the CATBLACKWHITE familiar by writing its unlock key
        // before the list is built. PlayerPrefs.Save is not called here after that write.
        if(PlayerPrefs.HasKey("HasBackerFamiliar"))
        {
            UnlockableFamiliar uf = instance.unlockableFamiliars.Find(f => { return f.familiarType == FamiliarType.CATBLACKWHITE; });

            PlayerPrefs.SetInt(uf.PlayerPrefsKey, 1);
        }

        List<UnlockableFamiliar> familiars = new List<UnlockableFamiliar>();

        foreach (UnlockableFamiliar familiar in instance.unlockableFamiliars)
        {
            if (PlayerPrefs.HasKey(familiar.PlayerPrefsKey))
            {
                familiars.Add(familiar);
            }
        }

        return familiars;
    }

    public static void SetMasterVolume(float volume)
    {
        instance.masterMixer.SetFloat("MasterVolume", volume * MASTER_VOLUME_SCALE  - MASTER_VOLUME_SCALE);
    }

    public static void SetSFXVolume(float volume)
    {
        instance.masterMixer.SetFloat("SFXVolume", volume * SFX_VOLUME_SCALE - SFX_VOLUME_SCALE);
    }

    public static void SetMusicVolume(float volume)
    {
        instance.masterMixer.SetFloat("MusicVolume", volume * MUSIC_VOLUME_SCALE - MUSIC_VOLUME_SCALE);
    }

    public static Vector2 GetScreenResolution()
    {
        // Reads the size written by Save. Both values are 0 if nothing has been saved.
        return new Vector2(PlayerPrefs.GetInt("Screen_Width"), PlayerPrefs.GetInt("Screen_Height"));
    }

    public static void SetScreenResolution(int index)
    {
        resolutionIndex = index;
        // resolutionIndex is updated first, so a later Save stores the index applied here.
        Screen.SetResolution(instance.resolutions[resolutionIndex].width, instance.resolutions[resolutionIndex].height, WantsFullScreen);
    }

    public static bool GetVerticalSync()
    {
        // Vertical sync defaults to on when no value is stored.
        return PlayerPrefs.GetInt("Vertical_Sync", 1) != 0;
    }

    public static void SetVerticalSync(bool verticalSync)
    {
        QualitySettings.vSyncCount = verticalSync == true ? 1 : 0;

        // With vertical sync off, the frame rate is capped at the display's refresh rate.
        if (!verticalSync)
        {
            Application.targetFrameRate = Screen.currentResolution.refreshRate;
        }
    }
    
    public static void SetLanguageIndex(int index)
    {
        Debug.Log("Setting language index to " + index);
        // The index selects from LocalizationManager's list, not from the languages field. If that
        // list is empty, the current language is left alone but the index is still stored.
        List<string> languages = LocalizationManager.GetAllLanguages();
        if (languages.Count > 0)
        {
            LocalizationManager.CurrentLanguage = LocalizationManager.GetAllLanguages()[index];
        }
        languageIndex = index;
        // Written to PlayerPrefs but not flushed; Save flushes it.
        PlayerPrefs.SetInt("LanguageIndex", index);
    }


    public static void Save()
    {
        float v = 0;
        // Raw mixer values are stored rather than slider values, and Load writes them back
        // unchanged.
        instance.masterMixer.GetFloat("MasterVolume", out v);
        PlayerPrefs.SetFloat("Master_Volume", v);

        float m = 0;
        instance.masterMixer.GetFloat("MusicVolume", out m);
        PlayerPrefs.SetFloat("Music_Volume", m);

        float s = 0;
        instance.masterMixer.GetFloat("SFXVolume", out s);
        PlayerPrefs.SetFloat("SFX_Volume", s);

        PlayerPrefs.SetInt("ResolutionIndex", resolutionIndex);
        PlayerPrefs.SetInt("Vertical_Sync", QualitySettings.vSyncCount == 0 ? 0 : 1);
        PlayerPrefs.SetInt("DifficultyIndex", _difficultyIndex);

        // Applies the chosen resolution before its width and height are stored.
        SetScreenResolution(resolutionIndex);

        PlayerPrefs.SetInt("Screen_Width", instance.resolutions[resolutionIndex].width);
        PlayerPrefs.SetInt("Screen_Height", instance.resolutions[resolutionIndex].height);

        PlayerPrefs.SetInt("FullScreen", Convert.ToInt32(WantsFullScreen));

        Debug.Log("Saving language index: " + languageIndex);
        PlayerPrefs.SetInt("LanguageIndex", languageIndex);

        PlayerPrefs.Save();
    }

    public static void Load()
    {
   
        // Missing keys read as 0, which under the volume scaling means full volume.
        instance.masterMixer.SetFloat("MasterVolume", PlayerPrefs.GetFloat("Master_Volume"));
        instance.masterMixer.SetFloat("MusicVolume", PlayerPrefs.GetFloat("Music_Volume"));
        instance.masterMixer.SetFloat("SFXVolume", PlayerPrefs.GetFloat("SFX_Volume"));

        // Handle legacy fullscreen setting
        if (!PlayerPrefs.HasKey("FullScreen"))
        {
            PlayerPrefs.SetInt("FullScreen", 1);
        }
        WantsFullScreen = Convert.ToBoolean(PlayerPrefs.GetInt("FullScreen"));

        SetVerticalSync(GetVerticalSync());
        // Without a stored index, the resolution matching the current screen size is chosen,
        // falling back to 0.
        resolutionIndex = PlayerPrefs.HasKey("ResolutionIndex") ? PlayerPrefs.GetInt("ResolutionIndex") : GetCurrentResolutionIndex();
        languageIndex = PlayerPrefs.HasKey("LanguageIndex") ? PlayerPrefs.GetInt("LanguageIndex") : 0;
        // Assigned to the backing field, so loading does not push difficulty to GameSync. Revert
        // goes through the property and does push it.
        _difficultyIndex = PlayerPrefs.HasKey("DifficultyIndex") ? PlayerPrefs.GetInt("DifficultyIndex") : 1;

        Debug.Log("Loading language: " + languageIndex);
        SetLanguageIndex(languageIndex);
        SetScreenResolution(resolutionIndex);
    }

    public static List<string> GetValidResolutions()
    {
        List<string> names = new List<string>();

        for (int i = 0; i < instance.resolutions.Length; i++)
        {
            names.Add(instance.resolutions[i].width + " x " + instance.resolutions[i].height);
        }

        return names;
    }

    public static int GetCurrentResolutionIndex()
    {
        // Only an exact width and height match counts; otherwise index 0 is returned.
        MHResolution current = new MHResolution() { width = Screen.width, height = Screen.height };

        Debug.Log("Current resolution is " + current.width + "x" + (current.height));
        for (int i = 0; i < instance.resolutions.Length; i++)
        {
            MHResolution res = instance.resolutions[i];
            
            Debug.Log("Checking " + i + ": " + res.width + "x" + (res.height));
            if (res.width == current.width && res.height == current.height)
            {
                Debug.Log("Chose " + i);
                return i;
            }
        }

        return 0;
    }

    public static int GetCurrentLanguageIndex()
    {
        for (int i = 0; i < instance.languages.Count; i++)
        {
            // This is a substring test: the first entry contained in the current language name
            // wins, so list order matters when one entry contains another. Returns 0 if none
            // match.
            if (LocalizationManager.CurrentLanguage.Contains(instance.languages[i]))
            {         
                return i;
            }
        }

        return 0;
    }

    public static Difficulty GetDifficulty()
    {
        // While a GraveyardManager exists, difficulty is fixed at NORMAL. Otherwise a live
        // GameSync's setting overrides the local index.
        if (GraveyardManager.Instance != null)
            return Difficulty.NORMAL;
        
        if(GameSync.instance)
            return GameSync.instance.difficultySetting;

        switch (_difficultyIndex)
        {
            case 0:
                return Difficulty.EASY;
            case 1:
                return Difficulty.NORMAL;
            case 2:
                return Difficulty.HARD;
            default:
                return Difficulty.NORMAL;
        }
    }

    public static void Revert()
    {
        // A missing ResolutionIndex key reads as 0.
        SetScreenResolution(PlayerPrefs.GetInt("ResolutionIndex"));
        DifficultyIndex = PlayerPrefs.HasKey("DifficultyIndex") ? PlayerPrefs.GetInt("DifficultyIndex") : 1;
    }
}
