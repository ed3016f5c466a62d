/*
 * Plays the cooking animation and sound whenever the panel is enabled; the public methods are
 * hooks that play the finish sound and open the result dialog.
 */
using UnityEngine;

public class CookingAnimationPanel : MonoBehaviour
{

    [SerializeField]
    AudioBankManager abm;
    Animator anim;
    public void playCookingResultSound(){
        abm.Play("Complete");
    }

    public void showCookingResultDialog(){
        CookingManager.Instance.showCookingResultDialog();
    }

    void OnEnable(){
        anim = GetComponent<Animator>();
        anim.enabled = true;
        anim.Play("Mixing");
        abm.Play("Cooking");
    }
}
