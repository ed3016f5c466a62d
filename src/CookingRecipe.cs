/*
 * Pairs two ingredients with the stat effects and buffs the dish grants. Equality ignores
 * ingredient order and ignores effects and buffs, so A+B equals B+A.
 */
using System;
using UnityEngine;

[Serializable]
public struct CookingRecipe
{
    public CookingIngredient Ingredient1;
    public CookingIngredient Ingredient2;
    public StatValuePair[] effects;
    public BuffData[] buffs;

    public override bool Equals(object other)
    {
        return (((CookingRecipe)other).Ingredient1 == Ingredient1 && ((CookingRecipe)other).Ingredient2 == Ingredient2) ||
                (((CookingRecipe)other).Ingredient1 == Ingredient2 && ((CookingRecipe)other).Ingredient2 == Ingredient1);
    }

    public override int GetHashCode()
    {
        return System.Collections.Generic.EqualityComparer<CookingIngredient>.Default.GetHashCode(Ingredient1) ^
               System.Collections.Generic.EqualityComparer<CookingIngredient>.Default.GetHashCode(Ingredient2);
    }
}
