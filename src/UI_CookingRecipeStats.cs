// The recipe box of the cooking panel: the dish the chosen pair makes and its effects, shown once that recipe is known.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills the recipe box from CookingManager's current recipe. The name, effects and picture appear
/// only when the recipe has a dish and its ingredient pair is unlocked; otherwise it shows "???"
/// and blanks.
/// </summary>
public class UI_CookingRecipeStats : MonoBehaviour
{
	public Text dishNameText;
	public Text effectText;
	public Image dishImage;
	public Animator animator;

	public void updateOldText()
	{
		CookingManager cm = CookingManager.Instance;
		CookingManager.CurrentRecipe recipe = cm != null ? cm.currentRecipe : null;
		// cm needs no separate null check before isRecipeUnlocked, because recipe is null whenever
		// cm is.
		bool known = recipe != null && recipe.resultDish != null && cm.isRecipeUnlocked(recipe.ingredient1, recipe.ingredient2);
		if (dishNameText != null)
			dishNameText.text = known ? I2.Loc.ScriptLocalization.Get("Cooking/Recipe_Name_" + recipe.resultDish.name) : "???";
		if (effectText != null)
		{
			string buff = known ? recipe.getBuffString() : "";
			// The stat string comes first, and the buff string follows on a new line only when it
			// is not empty.
			effectText.text = known ? recipe.getStatString() + (buff == "" ? "" : "\n" + buff) : "";
		}
		if (dishImage != null)
		{
			dishImage.sprite = known ? recipe.resultDish.image : null;
			dishImage.enabled = known;
		}
	}

	public void showNewRecipeAnimation()
	{
		// Text is refreshed before the trigger so the animation shows the current recipe; the
		// animator is looked up on first use.
		updateOldText();
		if (animator == null)
			animator = GetComponent<Animator>();
		if (animator != null)
			animator.SetTrigger("NewRecipe");
	}
}
