/*
 * Shows one trait in a UI slot. A null trait hides the icon, name and text and dims the slot to
 * 0.4 alpha. Otherwise the slot shows at full alpha with the given sprite, and the name, plus the
 * description when showDesc is set, come from localization keys built from the trait title.
 */
using UnityEngine;

public class TraitController : MonoBehaviour {

    public UnityEngine.UI.Image traitIcon;
    public UnityEngine.UI.Text traitName;
    public UnityEngine.UI.Text traitText;
    public bool showDesc = true;

    private CanvasGroup cg;

    // Functions
    public void AssignTrait(Trait t, Sprite s) {
        if(cg == null) {
            cg = GetComponent<CanvasGroup>();
        }

        if(t == null) {
            traitIcon.enabled = false;
            traitName.enabled = false;
            if(traitText) {
                traitText.enabled = false;
            }

            cg.alpha = 0.4f;
        } else {
            traitIcon.enabled = true;
            traitName.enabled = true;
            if(traitText && showDesc) {
                traitText.enabled = true;
            }

            cg.alpha = 1.0f;

            traitName.text = I2.Loc.ScriptLocalization.Get("Traits/Trait_Name_" + t.title);

            if(traitText && showDesc) {
                traitText.text = I2.Loc.ScriptLocalization.Get("Traits/Trait_Desc_" + t.title);
            }

            traitIcon.sprite = s;
        }
    } // end assign trait
}
