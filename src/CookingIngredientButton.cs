// One ingredient on the cooking panel: confirming it puts its ingredient into the current recipe; the second one
// completes the pair, looks up the dish and asks the cook to confirm.
using UnityEngine;

public class CookingIngredientButton : AnimatedButton
{
	public CookingIngredient ingredient;

	protected override void Awake()
	{
		base.Awake();
		CookingManager cm = CookingManager.Instance;
		if (cm != null && ingredient != null)
			interactable = cm.isIngredientUnlocked(ingredient);
	}

	public void ConfirmPressed()
	{
		CookingManager cm = CookingManager.Instance;
		CookingManager.CurrentRecipe recipe = cm.currentRecipe;
		if (recipe.ingredient1 == null)
		{
			recipe.ingredient1 = ingredient;
			recipe.state = CookingManager.CurrentRecipe.State.INGR1_CHOSEN;
		}
		else if (recipe.ingredient2 == null)
		{
			recipe.ingredient2 = ingredient;
			recipe.state = CookingManager.CurrentRecipe.State.INGR2_CHOSEN;
			recipe.resultDish = cm.getResultDish(recipe.ingredient1, recipe.ingredient2);
		}
		CookingPanel panel = UIManager.Instance != null ? UIManager.Instance.cookingPanel : null;
		if (panel != null)
		{
			panel.updateRecipeDisplay();
			UI_CookingRecipeStats stats = panel.recipeStatsPanel.GetComponent<UI_CookingRecipeStats>();
			if (stats != null)
				stats.updateOldText();
		}
		if (recipe.state == CookingManager.CurrentRecipe.State.INGR2_CHOSEN)
		{
			recipe.state = CookingManager.CurrentRecipe.State.CONFIRMATION;
			cm.askConfirmation();
		}
	}

	// Undoing this button's confirmation takes its ingredient back out of the recipe.
	public override void OnReset()
	{
		base.OnReset();
		CookingManager cm = CookingManager.Instance;
		if (cm == null || cm.currentRecipe == null || ingredient == null)
			return;
		CookingManager.CurrentRecipe recipe = cm.currentRecipe;
		if (recipe.ingredient2 == ingredient)
		{
			recipe.ingredient2 = null;
			recipe.resultDish = null;
			recipe.state = CookingManager.CurrentRecipe.State.INGR1_CHOSEN;
		}
		else if (recipe.ingredient1 == ingredient && recipe.ingredient2 == null)
		{
			recipe.ingredient1 = null;
			recipe.state = CookingManager.CurrentRecipe.State.BLANK;
		}
	}
}
