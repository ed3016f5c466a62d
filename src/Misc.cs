/*
 * Shared enums for endings, classes, towns, familiars and other game choices, plus
 * small serializable structs for palette swaps and named backgrounds. Enums
 * without explicit values are numbered from 0 in declared order.
 */
using UnityEngine;

[System.Serializable]
public enum EndingType {BasicWin, BasicFail, AdvancedWin, AdvancedFail, RealFinal, RealFinalBad, Charmed};
public enum PlayerClass {Spellblade, Ritualist, Druid, Witch, Songweaver, SunCultist, Snowdancer}
public enum HomeTown {HomeDesert, HomeMountain, HomeForest, HomeRiver, HomeSnow, None}
[System.Serializable]
public enum CalendarEventType {NONE, MARDOKH}
public enum CampResult {Poor, Average, Great}
public enum Gender {Male, Female}
public enum Note {C, D, E, F, G, A, B}
/// <summary>
/// Starts at 1, so a default ChoiceMode value of 0 matches no named member.
/// </summary>
public enum ChoiceMode { Dominant = 1, Democratic = 2 }
public enum FamiliarType {NONE, WISP, BLACKCAT, BABYBOAR, BIGBOAR, FOXBROWN, FOXWHITE, FOXGREY, CATBLACKWHITE, FOXRED, CATBABAYAGABLACK, CATWHITE, CATORANGE, CATGREY, GRYPHON, LION, JERBOA, KEET, YAK, URSABEARCUB, DUCK, TOAD, CAMEL, SNAKE, KEETBROWN, PHOENIX, YETI, JERBOAWHITE, REDSHROOM, DOG, SNOWMONKEY}

[System.Serializable]
public struct PaletteSwap 
{
   public Color baseColor;
    public AnimatorOverrideController animator;
    public Sprite characterSprite;
    public Sprite portrait;
    public Sprite pixelPortrait;
}

[System.Serializable]
public struct NamedBackground
{
    public string name;
    public GameObject image;
}
