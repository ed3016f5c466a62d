/*
 * Holds every dish and ingredient asset, maps ingredient pairs to dishes, tracks which recipes and
 * ingredients are unlocked, and runs a cooking turn. Awake loads the assets and builds the recipe
 * table; Start merges saved unlocks into metaData and then writes them back with the default
 * ingredients added. A cooking turn works on the shared currentRecipe: askConfirmation opens the
 * confirmation dialogue, cookCurrentRecipe applies stats and buffs to every player and queues
 * stat-change events, and showCookingResultDialog fires those events and shows the result
 * dialogue. Unlocks are mirrored into SaveManager's meta save (msd) and the current playthrough
 * save (gsd).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 
/// CookingManager: 
/// basically just a list of the game's cooking recipes (CookingResult and CookingIngredient objects).
/// Keeps track of what was unlocked for meta.
/// 
/// </summary>
public class CookingManager : MonoBehaviour 
{
	// singleton stuff
	public static CookingManager Instance;

    /// <summary>
    /// Selection state for the one recipe being cooked. CookingManager keeps a single instance, and
    /// Reset clears it in place rather than replacing it, so playerID survives a reset.
    /// </summary>
    public class CurrentRecipe
    {
        public enum State { BLANK = 0, INGR1_CHOSEN = 1, INGR2_CHOSEN = 2, CONFIRMATION = 3 }

        public CookingIngredient ingredient1;
        public CookingIngredient ingredient2;
        public CookingResult resultDish;
        public State state;
		/// <summary>
		/// It is 1-based: callers subtract one to get the player slot.
		/// </summary>
		public int playerID = 1;	// stores the local ID of the current player that's making this recipe

        /// <summary>
        /// Returns the localized name of the first buff of the dish's first recipe, or an empty
        /// string when there is no dish, recipe or buff; other recipes and buffs are never shown.
        /// </summary>
        public string getBuffString()
        {
			string retVal = string.Empty;

            if (resultDish != null)
            {
                if (resultDish.recipes.Length > 0)
                {
                    if (resultDish.recipes[0].buffs != null)
                    {
                        if (resultDish.recipes[0].buffs.Length > 0)
                        {
                            retVal = I2.Loc.ScriptLocalization.Get("PlayerInfo/Buff_" + resultDish.recipes[0].buffs[0].name);
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Formats the first effect of the dish's first recipe, or returns empty if there is none.
        /// For value 3 in Percentage mode this gives "+3% " followed by the localized stat name.
        /// For -2 in any other mode it gives "-2 " and the name, since the minus comes from the
        /// number and the plus is added only above zero.
        /// </summary>
        public string getStatString()
        {
            string retVal = string.Empty;

            if (resultDish != null)
            {
                if (resultDish.recipes.Length > 0)
                {
                    if (resultDish.recipes[0].effects.Length > 0)
                    {
                        StatValuePair stat = resultDish.recipes[0].effects[0];
                        string statName = resultDish.recipes[0].effects[0].stat.ToString();
                        if (resultDish.recipes[0].effects[0].stat == Stat.Intellect) // special case, Intellect is named Intelligence in translation right now
                        {
                            statName = "Intelligence";
                        }
						retVal = (stat.value > 0 ? "+" : string.Empty) + stat.value + (stat.mode == StatMode.Percentage ? "% " : " ") + I2.Loc.ScriptLocalization.Get("PlayerInfo/" + statName + "_NonNominative");
                    }
                }
            }

            return retVal;
        }
    }

	/// <summary>
	/// Dish returned for any pair with no matching recipe. Its first recipe also supplies the
	/// effects of the recipe getRecipe builds for such a pair, so it needs at least one recipe.
	/// </summary>
	public CookingResult fallbackBadDish;
    public CookingResult[] AllDishes { get; private set; }            // loaded and stored by Awake
    public CookingIngredient[] AllIngredients { get; private set; }   // loaded and stored by Awake
	public CookingIngredient[] defaultIngredients;

    public CurrentRecipe currentRecipe = new CurrentRecipe();

    /// <summary>
    /// Every recipe of every dish, filled in Awake. Lookups below scan it and compare ingredients
    /// in both orders.
    /// </summary>
    Dictionary<CookingRecipe, CookingResult> allRecipes = new Dictionary<CookingRecipe, CookingResult>();

    public NewDialogueGraphInfo recipeConfirmationDialogue;
    public NewDialogueGraphInfo knownRecipeResultDialogue;
    public NewDialogueGraphInfo unknownRecipeResultDialogue;
    public NewDialogueGraphInfo ingredientUnlockedDialogue;

    public CookingMetaData metaData;

    public Sprite currentUnlockedIngredient;

	string lastUnlockedIngredient = string.Empty;   // name of the last unlocked ingredient, needed to show text when UI shows up

    /// <summary>
    /// Counts dishes, not recipes, whose quality is not BAD; it is set once in Awake.
    /// </summary>
    public int totalRecipes;
    public int unlockedRecipes;     // number of unlocked recipes that are not BAD; stored so that it doesn't have to search the dictionary constantly
    bool unlockedNow;               // use this to show unlock animation in UI

    /// <summary>
    /// Filled by cookCurrentRecipe and dispatched only by showCookingResultDialog, so those two
    /// must run in that order for each cooking turn.
    /// </summary>
    List<EventData> cookingResultEvents = new List<EventData>() ;

	// Awake
    void Awake()
    {
        // A second CookingManager destroys itself and returns before loading anything, so Instance
        // stays on the first one.
        if (Instance == null) Instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }

        AllDishes = Resources.LoadAll<CookingResult>("Cooking/ResultDishes");

        foreach (CookingResult dish in AllDishes)
        {
            foreach (CookingRecipe recipe in dish.recipes)
            {
                // Writing through the indexer lets a later dish replace an earlier one for an
                // equal key instead of throwing.
                allRecipes[recipe] = dish;
            }

            if (dish.quality != CookingResult.Quality.BAD) totalRecipes++;
        }

        AllIngredients = Resources.LoadAll<CookingIngredient>("Cooking/Ingredients");
    }

    public void Reset()
    {
        // Leaves playerID as it was, so the same player stays the cook after the panel resets.
        unlockedNow = false;

        if (currentRecipe != null)
        {
            currentRecipe.ingredient1 = null;
            currentRecipe.ingredient2 = null;
            currentRecipe.resultDish = null;
            currentRecipe.state = CurrentRecipe.State.BLANK;
        }
        else currentRecipe = new CurrentRecipe();
    }

	// Start
	void Start()
	{
		// Saved unlocks are loaded first, so the defaults added next are only those not already
		// saved; the save is then rewritten with the merged lists.
		copyFromMetaData();

		unlockDefaultIngredients();
	}

	// this is called in Start. Default ingredients are unlocked here without triggering dialogue
	void unlockDefaultIngredients()
	{
		foreach(CookingIngredient ingred in defaultIngredients)
		{
			unlockIngredientNoDialogue(ingred);
		}

		copyToMetaData();
	}

    public CookingResult GetResultFromMixString(string mix)
    {
        // Null only when the string does not split into exactly two parts. Otherwise getRecipe
        // always yields a recipe, and an unknown pair resolves to fallbackBadDish.
        CookingRecipe? recipe = GetRecipeFromMixString(mix);
        if (!recipe.HasValue) return null;

        return getResultDish(recipe.Value.Ingredient1, recipe.Value.Ingredient2);
    }

    CookingRecipe? GetRecipeFromMixString(string mix)
    {
        // Expects the form copyToMetaData writes: first ingredient type, a hyphen, then the second
        // ingredient type. ParseEnum ignores case and throws on a name that is not an
        // IngredientType.
        string[] split = mix.Split('-');
        if (split.Length != 2) return null;
        return getRecipe(getIngredient(ParseEnum<CookingIngredient.IngredientType>(split[0])),
                            getIngredient(ParseEnum<CookingIngredient.IngredientType>(split[1])));
    }

	// called from Start
	// copies the current list of unlocked recipes and ingredients from MetaData to the CookingManager
	// everything is converted from strings to enums
	public void copyFromMetaData(bool metaOnly = false)
	{
		// With no meta save loaded nothing changes, and the current unlock lists are kept.
		if (SaveManager.Instance.msd != null)
		{

			metaData.RecipesUnlocked = new List<CookingRecipe>();

            foreach (string mix in SaveManager.Instance.msd.cookingMetaData.RecipesUnlocked)
            {
                CookingRecipe? recipe = GetRecipeFromMixString(mix);
                if (recipe.HasValue)
                {
                    // Goes through unlockRecipeNoSave, so unlockedRecipes is recounted and the
                    // recipe is also added to the playthrough save.
                    unlockRecipeNoSave(recipe.Value);
                }
            }

			metaData.IngredientsUnlocked = new List<CookingIngredient>();

			foreach(string eString in SaveManager.Instance.msd.cookingMetaData.IngredientsUnlocked)
			{
				// getIngredient logs an error and returns null for a type with no asset, and that
				// null is still added to the list.
				metaData.IngredientsUnlocked.Add(getIngredient(ParseEnum<CookingIngredient.IngredientType>(eString)));
			}

		}
	}

    public void copyToMetaData()
    {
        // In Demo mode the save lists are never rewritten.
        if (GameManager.Instance.mode == GameMode.Demo) return;

        SaveManager.Instance.msd.cookingMetaData.RecipesUnlocked = new List<string>();

        foreach (CookingRecipe recipe in metaData.RecipesUnlocked)
        {
            // Builds the mix string that GetRecipeFromMixString reads back; the Contains check
            // keeps one entry per ordered pair.
            string mix = recipe.Ingredient1.type + "-" + recipe.Ingredient2.type;
            if (!SaveManager.Instance.msd.cookingMetaData.RecipesUnlocked.Contains(mix))
                SaveManager.Instance.msd.cookingMetaData.RecipesUnlocked.Add(mix);
        }

        SaveManager.Instance.msd.cookingMetaData.IngredientsUnlocked = new List<string>();

        foreach (CookingIngredient ing in metaData.IngredientsUnlocked)
        {
            if (!SaveManager.Instance.msd.cookingMetaData.IngredientsUnlocked.Contains(ing.type.ToString()))
                SaveManager.Instance.msd.cookingMetaData.IngredientsUnlocked.Add(ing.type.ToString());
        }
    }

	public bool isIngredientUnlocked(CookingIngredient ingredient)
	{
		return metaData.IngredientsUnlocked.Contains(ingredient);
	}

    public bool isRecipeUnlocked(CookingIngredient ingredient1, CookingIngredient ingredient2)
    {
        // Uses CookingRecipe.Equals, so either ingredient order matches an unlocked recipe.
        return metaData.RecipesUnlocked.Contains(getRecipe(ingredient1, ingredient2));
    }

    /// <summary>
    /// Scans linearly, matching the pair in either order, and returns the stored key so its effects
    /// and buffs come along. When nothing matches, it builds a recipe with fallbackBadDish's first
    /// effects and no buffs.
    /// </summary>
    CookingRecipe getRecipe(CookingIngredient ingredient1, CookingIngredient ingredient2)
    {
        foreach(KeyValuePair<CookingRecipe, CookingResult> kvp in allRecipes)
        {
            if ((ingredient1 == kvp.Key.Ingredient1 && ingredient2 == kvp.Key.Ingredient2) ||
                (ingredient1 == kvp.Key.Ingredient2 && ingredient2 == kvp.Key.Ingredient1))
            {
                return kvp.Key;
            }
        }
        return new CookingRecipe() { Ingredient1 = ingredient1, Ingredient2 = ingredient2, effects = fallbackBadDish.recipes[0].effects };
    }

    public CookingIngredient getIngredient(CookingIngredient.IngredientType type)
    {
        foreach (CookingIngredient ingredient in AllIngredients)
        {
            if (ingredient.type == type)
            {
                return ingredient;
            }
        }
        Debug.LogError("Could not find ingredient object with type " + type);
        return null;
    }

    /// <summary>
    /// Uses the same both-order scan as getRecipe but returns the dish, or fallbackBadDish when no
    /// recipe matches.
    /// </summary>
    public CookingResult getResultDish(CookingIngredient ingredient1, CookingIngredient ingredient2)
    {
        foreach(KeyValuePair<CookingRecipe, CookingResult> kvp in allRecipes)
        {
            if ((ingredient1 == kvp.Key.Ingredient1 && ingredient2 == kvp.Key.Ingredient2) ||
                (ingredient1 == kvp.Key.Ingredient2 && ingredient2 == kvp.Key.Ingredient1))
            {
                return kvp.Value;
            }
        }
        return fallbackBadDish;
    }
	
	public void unlockAllIngredients()
	{
        foreach (CookingIngredient ingredient in AllIngredients)
        {
            unlockIngredientNoDialogue(ingredient);
        }
    }

    public void unlockAllRecipes()
    {
        // Unlocks in memory only; the save lists change on the next copyToMetaData.
        foreach (KeyValuePair<CookingRecipe, CookingResult> kvp in allRecipes)
        {
            unlockRecipeNoSave(kvp.Key);
        }
    }

    public void lockAllIngredients()
    {
        // Clearing and then calling unlockDefaultIngredients puts the defaults back and rewrites
        // the save.
        metaData.IngredientsUnlocked.Clear();

        unlockDefaultIngredients();
    }

    public void lockAllRecipes()
    {
        // Only the in-memory list and counter change here; nothing is written to the save.
        metaData.RecipesUnlocked.Clear();
        unlockedRecipes = 0;
    }

	// this is used by all the unlock functions
	// it handles both playthrough and meta
	public void unlockIngredientNoDialogue(CookingIngredient ingredient)
	{
		// An ingredient that is already unlocked is skipped entirely, which leaves the stored name
		// and image of the previous unlock in place.
		if(!isIngredientUnlocked(ingredient))
		{
			metaData.IngredientsUnlocked.Add(ingredient);
			// Appended to both the meta and the playthrough save lists here, not only when
			// copyToMetaData runs.
			SaveManager.Instance.msd.cookingMetaData.IngredientsUnlocked.Add(ingredient.type.ToString());
            SaveManager.Instance.gsd.playthroughUnlocks.cookingMetaData.IngredientsUnlocked.Add(ingredient.type.ToString());

			// fetch the ingredient name
 			lastUnlockedIngredient = I2.Loc.ScriptLocalization.Get("Cooking/Ingredient_Name_" + ingredient.name);
			Debug.Log("Unlocked ingredient - " + ingredient.type);

			// The name and image are kept for the UI that announces the unlock after this returns.
			currentUnlockedIngredient = ingredient.image;
        }
    }

    // to be used by the networking system
    public void unlockIngredientFromNetwork(CookingIngredient ingredient)
    {
        unlockIngredientNoDialogue(ingredient);

        // Only the server opens the dialogue, and it is shown for the first player.
        if (GameSync.IsServer())
            NewDialogueManager.InitializeDialogue(ingredientUnlockedDialogue, PlayerManager.Players[0], true, gameObject);
    }

	public void unlockIngredient(CookingIngredient ingredient)
	{
		if(!isIngredientUnlocked(ingredient))
		{
            // When networked, the unlock is handed to the local player object instead of being
            // applied here. Offline it is applied at once and the dialogue opens for the first
            // player.
            if (GameSync.instance != null)
            {
                GameSync.instance.localPlayerObj.NetworkUnlockIngredient(ingredient);
            }
            else
            {
			    unlockIngredientNoDialogue(ingredient);
			    NewDialogueManager.InitializeDialogue(ingredientUnlockedDialogue, PlayerManager.Players[0], true, gameObject);
            }
		}
	}
    
    public bool unlockRecipeNoSave(CookingRecipe recipe)
    {
        bool ResultDishUnlocked = false;

        // Contains uses the order-insensitive Equals, so A-B and B-A count as one recipe.
        if (!metaData.RecipesUnlocked.Contains(recipe))
        {
            metaData.RecipesUnlocked.Add(recipe);
            string mix = recipe.Ingredient1.type + "-" + recipe.Ingredient2.type;
            if(!SaveManager.Instance.gsd.playthroughUnlocks.cookingMetaData.RecipesUnlocked.Contains(mix))
                SaveManager.Instance.gsd.playthroughUnlocks.cookingMetaData.RecipesUnlocked.Add(mix);

            CookingResult resultDish = getResultDish(recipe.Ingredient1, recipe.Ingredient2);

            // True only for a newly added recipe whose dish is not BAD; cookCurrentRecipe uses
            // this to choose the new-recipe dialogue and animation.
            if (resultDish.quality != CookingResult.Quality.BAD) ResultDishUnlocked = true;
        }

        // Recounted from scratch on every call. Example: three unlocked recipes, one of which maps
        // to fallbackBadDish, give unlockedRecipes = 2.
        unlockedRecipes = 0;

        foreach (CookingRecipe unlocked in metaData.RecipesUnlocked)
        {
            CookingResult resultDish = getResultDish(unlocked.Ingredient1, unlocked.Ingredient2);

            if (resultDish.quality != CookingResult.Quality.BAD)
            {
                unlockedRecipes++;
            }
        }

        return ResultDishUnlocked;
    }

    public bool unlockRecipe(CookingRecipe recipe)
    {
        bool result = unlockRecipeNoSave(recipe);

        // Persists the unlock into the meta save right away.
        copyToMetaData();

        return result;
    }

	public string getLastUnlockedIngredientName()
	{
		return lastUnlockedIngredient;
	}

	// these methods are needed to route input from NewDialogueManager
	// through CookingManager and to CookingPanel. 
	public int getCookingPlayer()
	{
        // Falls back to player 1 when there is no current recipe.
        if (currentRecipe != null)
        {
            return currentRecipe.playerID;
        }
        else
        {
            Debug.LogError("Current recipe is invalid!");
            return 1;
        }
	}

	public void setCookingPlayer(int player)
	{
        if (currentRecipe != null)
        {
            currentRecipe.playerID = player;
        }
        else
        {
            Debug.LogError("Current recipe is invalid!");
        }
	}

    public static T ParseEnum<T>(string value)
    {
		// Parsing ignores case, and Enum.Parse throws when value names no member.
		return (T) Enum.Parse(typeof(T), value, true);
    }

    public void askConfirmation()
    {
		// Offline or on the server, the confirmation dialogue opens for the player in slot
		// playerID - 1; clients only adjust their UI.
		if( GameSync.instance == null || GameSync.IsServer() )
		{
			NewDialogueManager.InitializeDialogue(recipeConfirmationDialogue, PlayerManager.GetPlayerInSlot(currentRecipe.playerID-1), false, gameObject);
		}

        if(UIManager.Instance.dialoguePanel != null)
        {
            // Sets the cooking panel one below the dialogue panel's sorting order so the dialogue
            // draws over it.
            UIManager.Instance.cookingPanel.GetComponent<Canvas>().sortingOrder = UIManager.Instance.dialoguePanel.GetComponent<Canvas>().sortingOrder - 1;
        }
        else
        {
            UIManager.Instance.cookingPanel.GetComponent<Canvas>().sortingOrder = 2;
        }

		// hide stuff
		UIManager.Instance.cookingPanel.recipeStatsPanel.SetActive(false);
		// With the selection panel hidden, CookingPanel.UpdateInput ignores input until
		// cookingCanceled or CookingPanel.Reset shows it again.
		UIManager.Instance.cookingPanel.ingredientSelectionPanel.SetActive(false);
	}

    public void cookingCanceled()
    {
        if (Debug.isDebugBuild) Debug.Log("Recipe was canceled.");

        CookingPanel gui = UIManager.Instance.cookingPanel;

		// Each CancelCurrentSelection call pops the last chosen ingredient, so the two calls here
		// undo up to two choices and clear a full pair.
		gui.CancelCurrentSelection();

		UIManager.ShowCookingPanel(getCookingPlayer());
        // Input is limited to menus while the panel is up.
        PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);
		
		gui.recipeStatsPanel.SetActive(true);
		gui.ingredientSelectionPanel.SetActive(true);

		gui.CancelCurrentSelection();
		gui.updateRecipeDisplay();
    }

	// what happens when we combine the dish. We already have complete information here
	public void cookCurrentRecipe()
	{
        cookingResultEvents.Clear();

        Debug.Log("Attempting to cook");

		// Without both ingredients the turn ends through CampManager and nothing is cooked.
		if(currentRecipe.ingredient1 == null || currentRecipe.ingredient2 == null)
		{
			Debug.LogError("Trying to cook an incomplete recipe!");
			CampManager.Instance.OnCookingPanelEnded();
			return;
		}

        // if not found in recipe list, generates a new BAD dish
        CookingRecipe recipe = getRecipe(currentRecipe.ingredient1, currentRecipe.ingredient2);

        // True only when this pair is new and not BAD; showCookingResultDialog reads it later.
        // unlockRecipe also saves the unlock.
        unlockedNow = unlockRecipe(recipe);

        //disble the clickable ingredient buttons
        foreach (UI_CookingIngredientDisplay r in UIManager.Instance.cookingPanel.ingredientDisplayList)
        {
            r.SetState(UI_CookingIngredientDisplay.State.CONFIRMED);
            r.UpdateStatus();
        }


        // diable and enable UI panels
		CookingPanel gui = UIManager.Instance.cookingPanel;

        gui.recipeStatsPanel.SetActive(true);
        gui.cookingAnimationPanel.SetActive(true);
		gui.selectionDisplayPanel.SetActive(false);

		gui.animationController.enabled = true;

        // Exactly one of the four quality bools ends up true, taken from resultDish, which must
        // already be set on currentRecipe when this runs.
        gui.animationController.SetBool("quality_BAD",currentRecipe.resultDish.quality == CookingResult.Quality.BAD);
        gui.animationController.SetBool("quality_OK", currentRecipe.resultDish.quality == CookingResult.Quality.OK);
        gui.animationController.SetBool("quality_GOOD", currentRecipe.resultDish.quality == CookingResult.Quality.GOOD);
        gui.animationController.SetBool("quality_GREAT", currentRecipe.resultDish.quality == CookingResult.Quality.GREAT);

        // Sets the panel one above the dialogue panel so the cooking animation draws over the
        // dialogue.
        gui.GetComponent<Canvas>().sortingOrder = UIManager.Instance.dialoguePanel.GetComponent<Canvas>().sortingOrder + 1;
        
		// apply food buffs
        Debug.Log("Attempting to apply food buffs!");
		// Every player gets the effects, not just the cook. The effects come from recipe, so an
		// unknown pair applies fallbackBadDish's first effects.
		foreach(PlayerData player in PlayerManager.Players)
		{
			// stat effects
			foreach(StatValuePair effect in recipe.effects)
			{
				// Maps the Stat value to the StatNames used by the event; Charm becomes Charisma.
				StatNames statName = StatNames.Agility;
				// A percentage effect adds that share of the player's current stat.
				int amount = effect.mode == StatMode.Percentage ? player.stats.GetStat(effect.stat) * effect.value / 100 : effect.value;
				switch(effect.stat)
				{
					case Stat.Agility:
                        statName = StatNames.Agility;
						player.stats.agility += amount;
						break;
					case Stat.Charm:
                        statName = StatNames.Charisma;
                        player.stats.charisma += amount;
						break;
					case Stat.Endurance:
                        statName = StatNames.Endurance;
                        player.stats.endurance += amount;
						break;
					case Stat.Faith:
                        statName = StatNames.Faith;
                        player.stats.faith += amount;
						break;
					case Stat.Intellect:
                        statName = StatNames.Intellect;
                        player.stats.intellect += amount;
						break;
					case Stat.Spirit:
                        statName = StatNames.Spirit;
                        player.stats.spirit += amount;
						break;
					case Stat.Strength:
                        statName = StatNames.Strength;
                        player.stats.strength += amount;
						break;
				}
                // Queues one event per player per effect: two players and a one-effect recipe
                // queue two events. They appear only when showCookingResultDialog dispatches them.
                EventData eventData = new EventData(EventDataType.ShowStatChange, EventEndTrigger.Immediate);
                eventData.dominantPlayer = player.playerNumber;
                eventData.statAmount = amount;
                eventData.statToChange = statName;
                cookingResultEvents.Add(eventData);
			}

            // The recipe getRecipe builds for an unknown pair sets no buffs, so this null check
            // matters there.
            if (recipe.buffs != null)
            {
                foreach (BuffData buff in recipe.buffs)
                {
                    Debug.Log("Adding cooking buff: " + buff.name);
                    
                    player.AddLongTermBuff(new LongTermBuffEffect(buff, true));
                }
            }
		}
	}

    // called by UI cooking animation end
    public void showCookingResultDialog()
    {
		if(currentRecipe.resultDish != null)
		{
			// A dish can unlock a further ingredient; this happens after the cooking animation,
			// not at the moment of cooking.
			if(currentRecipe.resultDish.unlocksIngredient != CookingIngredient.IngredientType.NONE)
			{
                // this triggers dialogue and unlock animation
                if(GameSync.instance == null || GameSync.IsServer()) unlockIngredient(getIngredient(currentRecipe.resultDish.unlocksIngredient));
                // doesn't trigger unlock animation; or else we get the double animation bug 
                else unlockIngredientNoDialogue(getIngredient(currentRecipe.resultDish.unlocksIngredient));
            }
		}

        for (int i = 0; i < cookingResultEvents.Count; i++)
        {
            // Dispatches the events queued by cookCurrentRecipe; the list is cleared only when the
            // next cook starts.
            EventManager.AddEvent(cookingResultEvents[i], -1);
        }

		// handle text, but only if this is the server
		// clients get text via network messaging from the server
		if(GameSync.instance == null || GameSync.IsServer())
		{
			PlayerData victim = PlayerManager.GetPlayerInSlot(currentRecipe.playerID-1);
			
			// unlockedNow picks the first-time dialogue only for a newly found non-BAD recipe, so
			// a new BAD pair still gets the known-recipe dialogue.
			if(unlockedNow)
			{
				NewDialogueManager.InitializeDialogue(unknownRecipeResultDialogue, victim, false, CampManager.Instance.gameObject);
			}
			else
			{
				NewDialogueManager.InitializeDialogue(knownRecipeResultDialogue, victim, false, CampManager.Instance.gameObject);
			}
		}

        // audiovisual - show visual unlock animation on recipe stats box
        if (unlockedNow)
        {
            // Plays only after a newly found recipe whose dish is not BAD.
            UIManager.Instance.cookingPanel.recipeStatsPanel.GetComponent<UI_CookingRecipeStats>().showNewRecipeAnimation();
        }
    }
}
