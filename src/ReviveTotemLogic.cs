/*
 * Trigger on a player's totem that shows another player's revive prompt when they step into it and
 * hides it when they leave. The totem's parent is the fallen player.
 */
using UnityEngine;

public class ReviveTotemLogic : InteractableObject
{
    /// <summary>
    /// This is left empty and does not call the base, so a successful interaction here has no
    /// effect.
    /// </summary>
    public override void OnInteractSuccessful(GameObject interactor)
    {
       
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag == "Player" && col.gameObject != transform.parent.gameObject)
        {
            if (GameSync.instance == null || GameSync.instance.localPlayerObj.gameObject == col.gameObject)
                UIManager.ShowRevive(true, transform.parent.gameObject, col.gameObject.GetComponent<PlayerControls>().playerNumber, col.gameObject);
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag == "Player" && col.gameObject != transform.parent.gameObject)
        {
            UIManager.ShowRevive(false, transform.parent.gameObject, col.gameObject.GetComponent<PlayerControls>().playerNumber, col.gameObject);
        }
    }
}
