/*
 * Comparison operators and flag checks for conditions, plus options for setting flags, choosing
 * dialogue lines and what happens when dialogue ends.
 */
using UnityEngine;

public enum ConditionType {None, Stat, Trait, Event};
public enum Operation {Equal, LessThan, LessThanOrEqual, GreaterThan, GreaterThanOrEqual};
public enum FlagCheckTypes { Exactly, LessThan, GreaterThan, EqualOrLessThan, EqualOrGreatThan };
public enum FlagSetOption { Increment, SetExact, PlayerNumber }
public enum NewDialogueSelectionType { Single, RandomList }
public enum DialogueEndType { None, Deactivate, Disappear }
