// Base of the things a player can use: entering the trigger lists it with the player and shows the interact prompt; the player's
// interact press (the "OnInteract" message) becomes OnInteractSuccessful when the player may use it now.
using UnityEngine;

public class InteractableObject : MonoBehaviour
{
	public bool deactivateOnFinished;
	public bool showInteractPanel = true;
	public string interactVerb = "Interact";

	protected virtual void OnTriggerEnter2D(Collider2D other)
	{
		if (!enabled)
			return;
		PlayerControls pc = other.GetComponent<PlayerControls>();
		if (pc == null)
			return;
		if (!pc.interactables.Contains(gameObject))
			pc.interactables.Add(gameObject);
		if (showInteractPanel && UIManager.Instance != null)
			UIManager.ShowInteractPanel(pc.playerNumber, interactVerb, CheckAvailability(pc));
	}

	protected virtual void OnTriggerExit2D(Collider2D other)
	{
		if (other == null)
			return;
		PlayerControls pc = other.GetComponent<PlayerControls>();
		if (pc == null)
			return;
		Forget(pc);
	}

	// Sent by PlayerControls when the player presses interact while listed here.
	void OnInteract(GameObject interactor)
	{
		if (!enabled || !gameObject.activeInHierarchy || interactor == null)
			return;
		PlayerControls pc = interactor.GetComponent<PlayerControls>();
		if (pc == null || !CheckAvailability(pc))
			return;
		OnInteractSuccessful(interactor);
	}

	public virtual void OnInteractSuccessful(GameObject interactor)
	{
		PlayerControls pc = interactor != null ? interactor.GetComponent<PlayerControls>() : null;
		if (pc != null && showInteractPanel && UIManager.Instance != null)
			UIManager.CloseInteractPanel(pc.playerNumber);
	}

	protected virtual bool CheckAvailability(PlayerControls pc)
	{
		return enabled && pc != null && pc.inputAccess != InputAccess.BlockAll;
	}

	public virtual void Deactivate()
	{
		enabled = false;
		foreach (PlayerData pd in PlayerManager.Players)
		{
			if (pd.controls != null)
				Forget(pd.controls);
		}
	}

	public void Refresh(PlayerControls pc)
	{
		if (pc == null || !pc.interactables.Contains(gameObject) || !showInteractPanel || UIManager.Instance == null)
			return;
		UIManager.ShowInteractPanel(pc.playerNumber, interactVerb, CheckAvailability(pc));
	}

	void Forget(PlayerControls pc)
	{
		if (!pc.interactables.Remove(gameObject))
			return;
		if (pc.interactables.Count == 0 && UIManager.Instance != null)
			UIManager.CloseInteractPanel(pc.playerNumber);
	}
}
