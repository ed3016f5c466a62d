/*
 * Street kind distance and the comparisons used by behaviour conditions.
 */
using UnityEngine;

public enum StreetKindDistance { none, sameKind, oppositeKind };
public enum Relationship { isEqualTo, isHigher, isLower, isEqualOrHigherThan, isEqualOrLowerThan };
