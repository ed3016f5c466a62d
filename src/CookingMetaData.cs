/*
 * Two forms of the unlock lists: one holds recipe and ingredient objects, the other holds their
 * string form, which PlaythroughUnlocks stores.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

[Serializable]
public struct CookingMetaData
{
    public List<CookingRecipe> RecipesUnlocked;
    public List<CookingIngredient> IngredientsUnlocked;
}

[Serializable]
public struct CookingMetaFileData
{
    public List<string> RecipesUnlocked;
    public List<string> IngredientsUnlocked;
}
