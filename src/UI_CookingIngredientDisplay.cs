// Shows one of the two ingredient places of the recipe being cooked (slot 1 or 2) and its state.
using UnityEngine;
using UnityEngine.UI;

public class UI_CookingIngredientDisplay : MonoBehaviour
{
	public enum State { EMPTY, CHOSEN, CONFIRMED }

	public int slot = 1;
	public Image ingredientImage;
	public Animator animator;
	public State state = State.EMPTY;

	public void SetState(State newState)
	{
		state = newState;
		if (animator == null)
			animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.SetBool("Empty", state == State.EMPTY);
			animator.SetBool("Chosen", state == State.CHOSEN);
			animator.SetBool("Confirmed", state == State.CONFIRMED);
		}
	}

	public void UpdateStatus()
	{
		CookingManager cm = CookingManager.Instance;
		if (cm == null || cm.currentRecipe == null)
			return;
		CookingIngredient ingredient = slot == 1 ? cm.currentRecipe.ingredient1 : cm.currentRecipe.ingredient2;
		if (ingredientImage != null)
		{
			ingredientImage.sprite = ingredient != null ? ingredient.image : null;
			ingredientImage.enabled = ingredient != null;
		}
		// A confirmed (cooked) display keeps its state until the recipe is cleared.
		if (ingredient == null)
			SetState(State.EMPTY);
		else if (state != State.CONFIRMED)
			SetState(State.CHOSEN);
	}
}
