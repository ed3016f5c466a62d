/*
 * Counts one player's run: whole numbers for events and damage, floats for distances and time in
 * menus. The constructor and ResetInfo zero the same fields, so a reset record matches a new one.
 * TraitQueueInfo, declared alongside, pairs a trait with an amount.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class TrackingInfo
{
	public int deaths;
	public int kills;	

	public int damageTaken;
	public int damageInflicted;
	public int bossDamageInflicted;
	public int specialDamageInflicted;
	public int revivedOther;
	public int smashablesSmashed;
	public int aggroTriggered;
	public int interactions;
	public int opalsCollected;
	public float distanceWalked;
	public int buttonsPressed;
	public float distancePushedByOthers;
	public float distancePushingOthers;
	public float timeInMenus;
	public int votesAgainstMajority;
	public int finalHits;

	public TrackingInfo ()
	{
		ResetInfo ();
	}

	/// <summary>
	/// A field added to the class but not zeroed here keeps its value across resets.
	/// </summary>
	public void ResetInfo ()
	{
		deaths = 0;
		kills = 0;

		damageTaken = 0;
		damageInflicted = 0;
		bossDamageInflicted = 0;
		specialDamageInflicted = 0;
		revivedOther = 0;
		smashablesSmashed = 0;
		aggroTriggered = 0;
		interactions = 0;
		opalsCollected = 0;
		distanceWalked = 0;
		buttonsPressed = 0;
		distancePushedByOthers = 0;
		distancePushingOthers = 0;
		timeInMenus = 0;
		votesAgainstMajority = 0;
		finalHits = 0;
	}
}

public class TraitQueueInfo
{
	public TraitData trait;
	public int amount;
    /// <summary>
    /// Stores both values as given, with no checks on the trait or the amount.
    /// </summary>
    public TraitQueueInfo(TraitData _trait, int _amount)
    {
        trait = _trait;
        amount = _amount;
    }
}
