// One outcome of a tribe action: the player stats it requires and the stat changes it gives.
using System;
using System.Collections.Generic;

[Serializable]
public class TribeActionResult
{
	public List<StatValuePair> playerStatReqs = new List<StatValuePair>();
	public List<StatValuePair> playerStatChanges = new List<StatValuePair>();
}
