/*
 * Moments at which an audio cue fires: activation, deactivation or loop.
 */
using UnityEngine;

public enum AudioTrigger {OnActivate, OnDeactivate, OnLoop}
