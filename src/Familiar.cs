/*
 * While the familiar exists, it gives each player present at Awake the familiar's buffs, and it
 * keeps itself near the party leader. Awake builds one LongTermBuffEffect per non-null buff and
 * adds that instance to every player, and OnDestroy removes those same instances. A coroutine,
 * restarted on each enable, checks the leader's distance about once a second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Familiar : MonoBehaviour
{
	public FamiliarData familiarData;

	float posCheckInterval = 1f;
	float maxDistance = 15f;

	// Store all the long term buffs as instanced circular effects.
	// LongTermBuffEffects can be used to add an effect object that persists 
	// because it is not removed as it goes out of range.
	List<LongTermBuffEffect> activeBuffs = new List<LongTermBuffEffect>();

	void Awake()
	{
		// Without data, no buffs are applied and activeBuffs stays empty, so OnDestroy has nothing
		// to remove.
		if (familiarData == null || familiarData.familiarBuff == null)
		{
			Debug.LogError("Familiar " + name + " has no familiarData", this);
			return;
		}

		foreach (BuffData buffData in familiarData.familiarBuff)
		{
			if (buffData == null)
				continue;

			// One shared instance per buff lets OnDestroy remove exactly what was added to each
			// player.
			LongTermBuffEffect buffEffect = new LongTermBuffEffect(buffData, 5);
			activeBuffs.Add(buffEffect);

			foreach (PlayerData pdata in PlayerManager.Players)
			{
				pdata.AddLongTermBuff(buffEffect);
			}
		}
	}

	void OnDestroy()
	{
		if (PlayerManager.Players != null)
		{
			foreach (LongTermBuffEffect buffEffect in activeBuffs)
			{
				foreach (PlayerData pdata in PlayerManager.Players)
				{
					if (pdata != null)
						pdata.RemoveLongTermBuff(buffEffect);
				}
			}
		}
		activeBuffs.Clear();
	}

	void OnEnable()
	{
		// Stopping first keeps repeated enables from running several distance loops.
		StopAllCoroutines();
		StartCoroutine(checkDistanceToPlayer());
	}

	IEnumerator checkDistanceToPlayer()
	{
		while (true)
		{
			// The jitter makes each wait between 0.75 and 1.25 s.
			yield return new WaitForSeconds(posCheckInterval + Random.Range(-0.25f, 0.25f));

			if (PlayerManager.currentLeader != null)
			{
				if (PlayerManager.currentLeader.controls != null)
				{
					Vector3 playerPosition = PlayerManager.currentLeader.controls.transform.position;

					if (Vector3.Distance(transform.position, playerPosition) > maxDistance)
					{
						// Places the familiar one unit below the leader, which needs a
						// BaseMovementManager on this object.
						gameObject.GetComponent<BaseMovementManager>().TeleportTo(new Vector2(playerPosition.x, playerPosition.y - 1));
					}
				}
			}
		}
	}

}
