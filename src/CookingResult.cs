/*
 * A dish asset: its name, quality, image, the ingredient recipes that make it, and an optional
 * ingredient it unlocks.
 */
using System;
using UnityEngine;

[Serializable]
public class CookingResult : ScriptableObject
{
	public enum Quality { GREAT, GOOD, OK, BAD }
	public string displayName;
	public Quality quality;
	public Sprite image;
	public CookingRecipe[] recipes;

    public CookingIngredient.IngredientType unlocksIngredient = CookingIngredient.IngredientType.NONE;
}
