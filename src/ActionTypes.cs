/*
 * Action kinds for scripted events, numbered by position from 0. Appending keeps every existing
 * number unchanged, while inserting shifts all later ones, which is why new kinds go at the end.
 */
using UnityEngine;

public enum ActionTypes {AddTrait, RemoveTrait, PlayCutscene, ChangeStat, AddBuff, RemoveBuff, GiveItem, SetFlag, RunScript, LoadScene, NPCDeactivate, NPCDisappear, DamagePlayer, ScreenShake, DepleteEnergy, SpawnObject, SendMessageToSource, ShowUpgradeShopPanel, PlayMusic, CampAndResults, IncreaseTime, BeginEndGameSequence, TriggerArena, UnlockIngredient, UnlockHomeTown, CameraPan, ScreenFade, TriggerSourceAnimation, AcquireFamiliar, ReleaseFamiliar, SetMetaFlag, EndGameOnDeath, ShowCampStatResult, HideCampStatResult, ReplaceFamiliar, PlaySFX, CloseCookingPanel, DeathPanelClosed, InteriorEnter, EndGameStart, StopAllAI, ResetGame};

/*ADD NEW TYPES TO THE BOTTOM*/
