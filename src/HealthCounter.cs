/*
 * Passes the stats' current and maximum health to the shared counter display every frame.
 */
using UnityEngine;

public class HealthCounter : BaseStatCounter
{
	private void Update()
	{
		base.SetAmount(this.bsd.Health, this.bsd.MaxHealth);
	}
}
