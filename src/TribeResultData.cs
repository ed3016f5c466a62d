// What one player did and got in a camp or tribe turn; a value record (playerNumber 0 = none).
using UnityEngine;

public struct TribeResultData
{
	public TribeActionResult tar;
	public Vector3 cameraPos;
	public CampActivity ca;
	public string playerName;
	public PlayerClass playerClass;
	public int playerNumber;
	// -1 = no event.
	public int eventNumber;
	public TribeAction tribeAction;
	public CampResult result;
	public GameObject workAnimObj;
}
