// The portal at the end of an adventure map: using it completes the location and shows the results screen, which leads on to
// camp once every player is ready; a portal that does not go to camp opens the world map.
using UnityEngine;
using UnityEngine.Networking;

public class PortalObject : InteractableObject
{
	public bool goToCamp = true;
	// Set by the adventure map test scene; the portal then only reports the dummy's arrival.
	public AdventureMapTest amt;

	bool used;

	protected override void OnTriggerEnter2D(Collider2D other)
	{
		// The test scene's dummy player arrives by walking in.
		if (amt != null && other.GetComponent<DummyPlayer>() != null)
		{
			amt.OnDummyArrived();
			return;
		}
		base.OnTriggerEnter2D(other);
	}

	public override void OnInteractSuccessful(GameObject interactor)
	{
		if (amt != null)
		{
			amt.OnDummyArrived();
			return;
		}
		if (used)
			return;
		used = true;
		base.OnInteractSuccessful(interactor);

		// A networked portal tells the clients; the others are reached there by the interactor's propagated input.
		NetworkIdentity id = GetComponent<NetworkIdentity>();
		if (id != null && GameSync.instance != null && GameSync.IsServer() && interactor != null && interactor.GetComponent<PlayerControls>() == GameSync.instance.localPlayerObj)
		{
			GameSync.instance.localPlayerObj.CallRpcPortalInteraction(gameObject, interactor, id.assetId);
		}

		if (WorldMapManager.instance)
			WorldMapManager.instance.CompleteCurrentLocation();

		if (goToCamp)
			UIManager.ShowResultsScreen(gameObject);
		else
			EventManager.AddEvent(new EventData(EventDataType.WorldMap, EventEndTrigger.Immediate));
	}

	// Sent by UIManager to the results screen's source when every player is ready; online every game loads, and the server's load leads.
	void LoadNextLevel()
	{
		WorldMapManager.adventureMapInfo = null;
		GameManager.LoadLevel(GameManager.campLevelToLoad, string.Empty);
	}
}
