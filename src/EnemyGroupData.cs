// The enemies spawned together; when one is alerted it alerts the rest to the same target.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EnemyGroupData
{
	public List<BasicEnemyAI> enemies = new List<BasicEnemyAI>();

	[NonSerialized]
	bool alerting;

	public void AlertGroup(GameObject target)
	{
		// OnAggro alerts the group again before it marks itself aggroed, so re-entry stops here.
		if (alerting || target == null)
			return;
		alerting = true;
		try
		{
			enemies.RemoveAll(e => e == null);
			foreach (BasicEnemyAI enemy in enemies.ToArray())
			{
				if (enemy.gameObject.activeInHierarchy)
					enemy.OnAggro(target);
			}
		}
		finally
		{
			alerting = false;
		}
	}
}
