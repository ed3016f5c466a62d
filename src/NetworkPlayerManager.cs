/*
 * Binds this player object to the PlayerData of its synced slot and sets up its controls on client
 * start or slot change; outside a client session the component removes itself.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class NetworkPlayerManager : NetworkBehaviour
{
	[SyncVar(hook = "OnChangeSlot")] public int slot = -1;
			
	private void Awake() {
		if(GameSync.instance == null || !GameSync.IsClient())
		{
			gameObject.SetActive(true);
			Destroy(this);
		}
	}
	
	public override void OnStartClient()
	{
		if(GameSync.instance != null && slot != -1)
		{
			Debug.Log ("OnStartClient - SetupControls: "+slot);
			SetupControls();
		}
	}
	
	public void OnChangeSlot(int newSlot)
	{
		Debug.Log ("OnChangeSlot - Set Slot: "+newSlot);
		// The hook is called instead of the field being set, so it assigns slot before
		// SetupControls reads it.
		slot = newSlot;
		SetupControls();
	}
	
	void SetupControls()
	{
		int s = slot;
		PlayerData pData = PlayerManager.GetPlayerInSlot(s);
		pData.trackingInfo.ResetInfo();
		pData.controls = gameObject.GetComponent<PlayerControls>();
		pData.controls.Init(pData,false);
		pData.playerNumber = s+1;
		
		gameObject.SendMessage("UpdateShadowColor",SendMessageOptions.DontRequireReceiver);
	}
}
