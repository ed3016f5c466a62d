// One wave of an arena encounter: its actions, what ends it, and the delay before the next wave.
using System;
using System.Collections.Generic;

[Serializable]
public class ArenaWave
{
	public List<ArenaAction> arenaActions = new List<ArenaAction>();
	public ArenaWaveEndCondition waveEndCondition;
	public float delayTimer;
}
