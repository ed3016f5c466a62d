/*
 * Interactable that holds shopkeeper data; a successful interaction only runs the base handling.
 */
using UnityEngine;

public class UpgradeShopTrigger : InteractableObject
{
    public UpgradeShopkeeperData shopkeeperData;

    public override void OnInteractSuccessful(GameObject interactor)
    {
        base.OnInteractSuccessful(interactor);
    }

}
