/*
 * Per-player network object that records itself in GameSync's slot-ordered list and relays input:
 * a client sends its local input through a command, the server checks the slot and forwards it by
 * RPC to every client, and each other client queues it and replays it in Update through that
 * player's controls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public partial class PlayerSync : NetworkBehaviour
{
	[SyncVar] public int classIndex;
	[SyncVar(hook = "ChangeSlot")] public int playerSlot;
	[SyncVar] public string playerName = "New Player";
	
	private List<ReceivedPlayerInput> receivedPlayerInput = new List<ReceivedPlayerInput>();
	
	public class ReceivedPlayerInput
	{
		public PlayerInput input;
		public int playerSlot = -1;
		
		public ReceivedPlayerInput(int slot, PlayerInput pInput)
		{
			playerSlot = slot;
			input = pInput;
		}
	}
	
	public void Awake()
	{
		DontDestroyOnLoad(this);
	}
	
	void Start()
	{
		gameObject.name = "PlayerSync_" + playerSlot.ToString();
		Debug.Log("PlayerSync Start! " + playerSlot.ToString());
		// Only the first PlayerSync seen for a slot is listed; the list is then re-sorted
		// ascending by slot.
		if(GameSync.instance != null && GameSync.instance.playerSyncs.Find(x => x.playerSlot == playerSlot) == null)
		{
			GameSync.instance.playerSyncs.Add(this);
			GameSync.instance.playerSyncs.Sort((a, b) => a.playerSlot - b.playerSlot);
			if(isLocalPlayer)
			{
				GameSync.instance.localPlayerSlot = playerSlot;
				GameSync.instance.localPlayerSync = this;
				Debug.Log("local player sync assigned");
			}
		}
	}
	
	public void Init()
	{
		PlayerData pData = PlayerManager.GetPlayerInSlot(playerSlot);
		pData.playerName = playerName;
	}
	
	public void ChangeSlot(int newSlot)
	{
		// The hook is called instead of the field being set, so the slot is stored through
		// NetworkplayerSlot before the name is rebuilt from it.
		NetworkplayerSlot = newSlot;
		gameObject.name = "PlayerSync_" + playerSlot.ToString();
	}
	
	public void SpawnNewPlayerOnClients(GameObject newPlayerGO)
	{
		Debug.Log("Server: Spawning player " + playerSlot + " on clients");
		NetworkConnection conn = connectionToClient;
		PlayerControls controls = newPlayerGO.GetComponent<PlayerControls>();
		if(controls == null)
		{
			Debug.LogError("Server: Failed to get Player Controls for player " + (playerSlot + 1));
		}
		NetworkServer.ReplacePlayerForConnection(conn, newPlayerGO, 0);
		if(isServer)
		{
			Debug.Log("Server: giving local authority to " + name);
			// The same connection then has authority over this PlayerSync as well as over its new
			// player object.
			GetComponent<NetworkIdentity>().AssignClientAuthority(conn);
		}
	}
	
	public void PropagateLocalInput()
	{
		Debug.Log("Propagating local input!");
		if(isLocalPlayer)
		{
			CallCmdPropagateInput(playerSlot, GameManager.playerInput[playerSlot]);
		}
		else
		{
			// A non-local PlayerSync does not send the command itself; it passes its slot to the
			// local player object's PropagateLocalInput overload.
			GameSync.instance.localPlayerObj.PropagateLocalInput(playerSlot);
		}
	}
	
	private static bool IsValidInputSlot(int slot)
	{
		// Example: with four entries, slots 0 to 3 pass while -1 or 4 are rejected; a null input
		// table rejects every slot.
		return GameManager.playerInput != null && slot >= 0 && slot < ((System.Collections.ICollection)GameManager.playerInput).Count;
	}
	
	[Command(channel = 1)]
	public void CmdPropagateInput(int _playerSlot, PlayerInput input)
	{
		if(!IsValidInputSlot(_playerSlot))
		{
			Debug.LogWarning("Ignoring input for invalid player slot: " + _playerSlot);
			return;
		}
		Debug.Log("Received input on server for player slot: " + _playerSlot + " confirmation: " + input.ConfirmPressed + " cancel: " + input.CancelPressed);
		CallRpcReceiveInput(_playerSlot, input);
	}
	
	[ClientRpc(channel = 1)]
	public void RpcReceiveInput(int _playerSlot, PlayerInput input)
	{
		// The local client already applied this slot's input itself, so its own echo is dropped.
		if(_playerSlot == GameSync.instance.localPlayerSlot)
		{
			return;
		}
		if(!IsValidInputSlot(_playerSlot))
		{
			Debug.LogWarning("Ignoring input for invalid player slot: " + _playerSlot);
			return;
		}
		Debug.Log("Received input on client for player slot: " + _playerSlot + " confirmation: " + input.ConfirmPressed + " cancel: " + input.CancelPressed);
		receivedPlayerInput.Add(new ReceivedPlayerInput(_playerSlot, input));
	}
	
	void Update()
	{
		// Entries are handled oldest first, so inputs replay in the order the RPCs arrived.
		while(receivedPlayerInput.Count > 0)
		{
			ReceivedPlayerInput received = receivedPlayerInput[0];
			receivedPlayerInput.RemoveAt(0);
			if(received != null)
			{
				Debug.Log("Processing network input for player " + (received.playerSlot + 1));
				PlayerInput previousInput = GameManager.playerInput[received.playerSlot];
				// The received input sits in the shared table only while the controls or UI read
				// it, then the previous local value is put back.
				GameManager.playerInput[received.playerSlot] = received.input;
				PlayerControls controls = PlayerManager.GetPlayerControlsInSlot(received.playerSlot);
				if(controls != null)
				{
					controls.UpdateInput();
				}
				else
				{
					UIManager.UpdateInput(received.playerSlot + 1, null);
				}
				GameManager.playerInput[received.playerSlot] = previousInput;
			}
		}
	}
	
	[Command(channel = 1)]
	public void CmdStartSyncOperation(int playerSlot)
	{
		BugReporting.LogLive("CmdStartSyncOperation " + playerSlot);
		GameSync.instance.ClientStartSyncOperation(playerSlot);
	}
	
	[Command(channel = 1)]
	public void CmdEndSyncOperation(int playerSlot)
	{
		BugReporting.LogLive("CmdEndSyncOperation " + playerSlot);
		GameSync.instance.ClientFinishedOperation(playerSlot);
	}
}
