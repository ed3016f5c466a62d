/*
 * Event step kinds, camera behaviours and the rule for when a step ends. Members are numbered by
 * position from 0, so reordering them changes their stored values.
 */
using UnityEngine;

public enum EventDataType {Camera, Animation, Dialogue, LegacyAnimation, Message, Choice, TribeManagementAnim, TribeManagementEnd, LoadLevel, WorldMap, UpgradeShop, CheckNewLeader, DemoEnd, FinalMyth, Credits, GameEnd, ConstellationUnlock, ShowStatChange, StartUpMessage, ShowGameEndNightSky, ShowGameEndDialogue, CameraPanToPosition, ResetGraveyard, SendMessage, ShowRelaunchDialog}
public enum CameraMode {Tracking, Focused, Locked, Cinematic, Shaking}
public enum EventEndTrigger {Immediate, WaitSetTime, WaitForFinishEvent}
