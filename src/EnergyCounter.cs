/*
 * Passes the stats' current and maximum energy to the shared counter display every frame.
 */
using UnityEngine;

public class EnergyCounter : BaseStatCounter
{
	private void Update()
	{
		base.SetAmount(this.bsd.Energy, this.bsd.MaxEnergy);
	}
}
