/*
 * Which party members an action applies to, numbered 0 through 4.
 */
using UnityEngine;

public enum ActionTarget {Main, WholeParty, Leader, AnyoneInParty, NoneInParty};
