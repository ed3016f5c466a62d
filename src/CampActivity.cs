// A camp station (its object name is the activity's id): players join it by interacting, leave it with cancel, and the camp turn
// resolves its structure's action for them.
using System.Collections.Generic;
using UnityEngine;

public class CampActivity : InteractableObject
{
	public TribeStructure ts;
	public NewDialogueSelector eventSelector;
	public GameObject[] cameraPosMarkers;
	public int maxPlayers = 4;
	public List<PlayerControls> pcs = new List<PlayerControls>();

	public bool AddPlayer(PlayerControls pc)
	{
		if (pc == null)
			return false;
		if (pcs.Contains(pc))
			return true;
		if (pcs.Count >= maxPlayers)
			return false;
		pcs.Add(pc);
		// The hero stays at the station: with only menu input, cancel (PlayerControls.CancelInteraction) takes the choice back.
		pc.inputAccess = InputAccess.OnlyMenu;
		return true;
	}

	public void RemovePlayer(PlayerControls pc, bool fromServer)
	{
		pcs.Remove(pc);
		pc.inputAccess = InputAccess.AllowAll;
	}

	protected override bool CheckAvailability(PlayerControls pc)
	{
		return base.CheckAvailability(pc) && (pcs.Contains(pc) || pcs.Count < maxPlayers);
	}

	public override void OnInteractSuccessful(GameObject interactor)
	{
		base.OnInteractSuccessful(interactor);
		PlayerControls pc = interactor.GetComponent<PlayerControls>();
		if (pc == null || pcs.Contains(pc) || CampManager.Instance == null)
			return;
		if (GameSync.instance != null && GameSync.instance.localPlayerObj != pc)
			return;
		// A player is at one activity at a time.
		foreach (CampActivity other in CampManager.Instance.campActivities)
		{
			if (other != null && other != this && other.pcs.Contains(pc))
				other.RemovePlayer(pc, false);
		}
		CampManager.SelectActivity(pc.playerNumber, name);
	}

	// Sent by PlayerControls when the player presses cancel near this activity.
	void OnCancel(GameObject interactor)
	{
		PlayerControls pc = interactor != null ? interactor.GetComponent<PlayerControls>() : null;
		if (pc == null || !pcs.Contains(pc) || CampManager.Instance == null)
			return;
		RemovePlayer(pc, false);
		CampManager.UnselectActivity(pc.playerNumber, name);
	}
}
