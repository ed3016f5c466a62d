using UnityEngine;
using System.Collections.Generic;

// The snowdancer's inner storm; keeps track of the snow puppets it has raised for their owner.
public class InnerStormSkill : BasicSkillInfo
{
	public GameObject snowBuddyPrefab;

	public void AddBuddy(BaseMovementManager owner, GameObject buddy)
	{
		if(owner == null || buddy == null) return;

		List<GameObject> pool;
		if(!owner.skillObjPool.TryGetValue(id, out pool))
		{
			pool = new List<GameObject>();
			owner.skillObjPool.Add(id, pool);
		}
		pool.RemoveAll(g => g == null);
		if(!pool.Contains(buddy))
			pool.Add(buddy);
	}
}
