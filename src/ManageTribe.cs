/*
 * Mood states for tribe animations and the two fade directions.
 */
using UnityEngine;

public enum Mood {Idle, Happy, Angry, Sad, Special}
public enum FadeType { Out, In };
