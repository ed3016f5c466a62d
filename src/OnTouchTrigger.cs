using UnityEngine;

public class OnTouchTrigger : MonoBehaviour {
    
	private Animator animator;
	private AudioBankManager abm;

    public bool onEnter;
    public LayerMask onEnterLayer;

    public bool onStay;
    public LayerMask onStayLayer;

    public bool onExit;
    public LayerMask onExitLayer;

	public GameObject SmashParticle;

	// Use this for initialization
	void Start () {
		animator = GetComponent<Animator>();
		if(animator == null){ // if no animator, don't do anything
			return;
		}
		abm = GetComponent<AudioBankManager>();
	}
	
	void OnTriggerEnter2D(Collider2D collide) {
		if(collide == null || collide.gameObject == null) {
			return;
		}
        if (onEnter && collide != null && (collide.gameObject.layer & (1 << onEnterLayer.value)) != 0)
        {
			if(animator) {
            	animator.SetTrigger("OnTouch");
			}

			if(abm) {
				abm.Play("activate");
			}

			// Is there a smash particle?
			if(SmashParticle != null) {
				Instantiate( SmashParticle, this.transform.position, this.transform.rotation );
                Destroy(this.gameObject);
			}
        }
	}

    void OnTriggerStay2D(Collider2D collide) {
        if (collide == null || collide.gameObject == null)
        {
            return;
        }
        if (onStay && collide != null && (collide.gameObject.layer & (1 << onStayLayer.value)) != 0)
        {
			if(animator) {
            	animator.SetTrigger("OnTouch");
			}
		}
    }

    void OnTriggerExit2D(Collider2D collide) {
        if (collide == null || collide.gameObject == null)
        {
            return;
        }
        if (onExit && collide != null && (collide.gameObject.layer & (1 << onExitLayer.value)) != 0)
        {
			if(animator) {
            	animator.SetTrigger("OnTouch");
			}       
		}
    }
}
