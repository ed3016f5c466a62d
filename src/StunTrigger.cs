/*
 * Sends a Stun message to every object on the layer mask that enters this trigger; objects without
 * a receiver ignore it.
 */
using UnityEngine;

public class StunTrigger : MonoBehaviour
{
    public LayerMask layer;

    void OnTriggerEnter2D(Collider2D collide)
    {
        Debug.Log(collide.gameObject.name + " is colliding with me D:");
        if (((1 << collide.gameObject.layer) & layer) != 0)
        {
            Debug.Log("Stun trigger active");
            collide.gameObject.SendMessage("Stun", SendMessageOptions.DontRequireReceiver);
        }
    }
}
