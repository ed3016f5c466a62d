/*
 * Passes each star collider's 2D trigger stay and exit events to the nearest Constellation among
 * its parents, looked up on every event.
 */
using UnityEngine;

// Constellation stars  trigger collider
public class ConstellationCollider : MonoBehaviour {

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    void OnTriggerStay2D(Collider2D other) {
        GetComponentInParent<Constellation>().OnTriggerStay2D(other);
    }
    void OnTriggerExit2D(Collider2D other) {
        GetComponentInParent<Constellation>().OnTriggerExit2D(other);
    }
}
