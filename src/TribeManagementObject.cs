/*
 * Interactable that opens tribe management when a player interacts with it or when
 * YesButtonClicked is called.
 */
using UnityEngine;

public class TribeManagementObject : InteractableObject
{
    public override void OnInteractSuccessful(GameObject interactor)
    {
        base.OnInteractSuccessful(interactor);
        Debug.Log(this.name + ": " + interactor.name + " interacted with me.");

        TribeManager.StartTribeManagement();
    }

	public void YesButtonClicked()
	{
		Debug.Log ("Received message");
		TribeManager.StartTribeManagement ();
	}
}
