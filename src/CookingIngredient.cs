using UnityEngine;

// One cooking ingredient; its type is what saves and recipes refer to.
public class CookingIngredient : ScriptableObject
{
	public enum IngredientType { NONE, ICE, FISH, ROOT }

	public IngredientType type;
	public Sprite image;
}
