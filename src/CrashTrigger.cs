/*
 * Stops the referenced movement manager's momentum and clears its Charge animator flag when this
 * trigger touches an object on the "Obstacle" layer, logging each contact's layer.
 */
using UnityEngine;

public class CrashTrigger : MonoBehaviour {

    [SerializeField]
    private BaseMovementManager bmm;

    void OnTriggerEnter2D(Collider2D collide)
    {
        Debug.Log("Layers: " + LayerMask.LayerToName(collide.gameObject.layer));
        if (LayerMask.LayerToName(collide.gameObject.layer) == "Obstacle")
        {
            bmm.StopMomentum();
            bmm.animator.SetBool("Charge", false);
            Debug.Log(name + ": Crashed into " + collide.name);
        }
    }
}
