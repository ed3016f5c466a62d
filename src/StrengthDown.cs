/*
 * An ActiveEffect subtype that adds nothing, so it behaves exactly like its base.
 */
using UnityEngine;

public class StrengthDown : ActiveEffect {
	
}
