/*
 * Links a networked familiar to the player in ownerSlot. When the synced slot changes, the hook
 * finds that player's movement manager and registers the familiar with their snowdancer_innerstorm
 * skill. FollowTarget depends on Owner having been set.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class SnowPuppet : NetworkBehaviour
{
	public BaseMovementManager Owner { get; set; }

	public GameObject FollowTarget { get { return Owner.gameObject; } }

	[SyncVar(hook = "SetOwner")]
	public int ownerSlot;

	[SyncVar]
	public int StaminaHealAmount;

	/// <summary>
	/// Runs as the SyncVar hook, and it must assign ownerSlot itself. Any failed lookup is logged
	/// rather than thrown, which leaves Owner unset or partly set.
	/// </summary>
	public void SetOwner(int owner)
	{
		ownerSlot = owner;

		Debug.Log("Setting owner of this familiar to: " + ownerSlot);

		try
		{
			Owner = PlayerManager.GetPlayerControlsInSlot(ownerSlot).GetComponent<BaseMovementManager>();
			InnerStormSkill skill = BasicSkillInfo.GetCharacterSkill(Owner, "snowdancer_innerstorm") as InnerStormSkill;
			skill.AddBuddy(Owner, gameObject);
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}

	}
}
