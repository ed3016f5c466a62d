/*
 * Holds one effect that a dialogue node triggers: actionType selects the effect, and each
 * remaining field is a parameter read only by the action types that need it.
 */
using UnityEngine;

[System.Serializable]
public class NewDialogueAction
{
    public ActionTypes actionType;
    public bool useDefaultTraitAmount = true;
    public string traitName;
    public TraitData traitData;
    public StatNames statToChange;
    public int amountToChange;
    public bool showStatChange;
    public BuffData buff;
    public GameObject spawnObject;
    public GameObject spawnObjectFR;
    public string scriptName;
    public ActionTarget actionTarget;
    /// <summary>
    /// Shake defaults used unless changed: amount 0.8, time 1.0.
    /// </summary>
    public float shakeAmount = 0.8f;
    public float shakeTime = 1.0f;
    public FlagSetOption flagSetOption;
    public string flagToSet = string.Empty;
    public int flagSetValue;
    public string sceneToLoad = string.Empty;
    public string spawnPointName = string.Empty;
    public Vector2 offSet = Vector2.zero;
    public AudioClip soundToPlay;
    public string songToPlay = string.Empty;
    public SongType songType;
    public string sfxToPlay = string.Empty;
    public UpgradeShopkeeperData shopkeeperData;
    public EndingType endingType;
    public CookingIngredient ingredient;
    public HomeTown homeTown;
    public string cameraTargetName;
    public float cameraSpeed = 1f;
    public FadeType fadeType;
    public FamiliarData familiar;
    public bool endGameOnDeath = true;
    public MetaFlag metaFlag;

    /// <summary>
    /// Only the type is set; every other field keeps its declared default, so callers fill in the
    /// parameters that type reads.
    /// </summary>
    public NewDialogueAction(ActionTypes _actionType)
    {
        actionType = _actionType;
    }
}
