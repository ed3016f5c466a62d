/*
 * Decides whether one dialogue condition holds. It switches on conditionType and reads only the
 * fields that type needs, so one serialized record covers trait, stat, flag, class, chance, time,
 * date, past-hero and playthrough checks. ConditionMet first picks the hero to test, then either
 * tests that hero or loops over PlayerManager.Players for party-wide targets. Flag and stat
 * comparisons go to CheckFlag and CheckStat. AllConditionsMet ANDs a whole list together. Types or
 * comparison kinds with no matching branch fall through to false.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MHCondition
{
    public ResponseConditionType conditionType;
    public bool isTrue;
    public int statAmount;
    public ActionTarget checkTarget;
    public int moneyAmount;
    public string traitName;
    public PlayerClass playerClass;
    public BuffData buffData;
    public string flagName;
    public MetaFlag metaFlag;
    public TimeOfDay timeOfDay;
    public CookingIngredient ingredient;
    public int playthroughs;
    public int randomChance;
    public FlagCheckTypes flagCheckType;
    public int flagValue;
    public bool checkPlayerNumber;
    public string itemID;
    public StatNames statToChange;
    public Gender gender;
    public HomeTown biome;
    public bool prevHeroVictorious;
    /// <summary>
    /// Defaults to true, meaning MetaFlagSet passes when the meta flag is above zero; false turns
    /// it into a zero-or-below check.
    /// </summary>
    public bool metaFlagSet = true;

    /// <summary>
    /// A new condition starts as a HasTrait check on the main hero, with empty text fields and zero
    /// amounts; fields not assigned here keep their declared or enum defaults.
    /// </summary>
    public MHCondition()
    {
        conditionType = ResponseConditionType.HasTrait;
        isTrue = true;
        statAmount = 0;
        checkTarget = ActionTarget.Main;
        moneyAmount = 0;
        traitName = string.Empty;
        buffData = null;
        flagName = string.Empty;
        itemID = string.Empty;
        statToChange = StatNames.MaxHealth;
        timeOfDay = TimeOfDay.Day;
        playthroughs = 0;
    }

    /// <summary>
    /// Shared by every condition. When it is 0 or more it replaces the random roll in RandomChance,
    /// so the outcome can be set in advance; -1 leaves rolls random.
    /// </summary>
    static public int fixedRandomResult = -1;

    public bool ConditionMet(PlayerData pData)
    {
        PlayerData pDataToUse = null;
        MetaSaveData.ConstellationData prevBiomeHero = null;

        // Leader reads the current party leader whatever pData is. Every other target, including
        // the party-wide ones that loop below, starts from the passed player, which may be null.
        if (checkTarget == ActionTarget.Leader)
        {
            pDataToUse = PlayerManager.GetLeader();
        }
        else if (checkTarget == ActionTarget.Main)
        {
            pDataToUse = pData;
        }
        else
        {
            pDataToUse = pData;
        }

        switch(conditionType)
        {
            case ResponseConditionType.HasTrait:
                // The party-wide trait check succeeds if any member carries a trait whose id
                // equals traitName; isTrue is not applied on this path.
                if (checkTarget == ActionTarget.AnyoneInParty)
                {
                    foreach (PlayerData player in PlayerManager.Players)
                    {
                        Trait t = player.traits.Find(x => x.id == traitName);
                        if (t != null)
                            return true;
                    }

                    return false;

                }
                else
                {
                    if (pDataToUse == null)
                        return false;

                    Trait moneyTrait = pDataToUse.traits.Find(x => x.id == traitName);
                    bool result = (moneyTrait != null);

                    // isTrue false turns this into a check that the hero lacks the trait.
                    return (isTrue) ? result : !result;
                }

            case ResponseConditionType.HasBuff:
                if (checkTarget == ActionTarget.AnyoneInParty)
                {

                }
                else
                    Debug.LogError("Trying to check BUFF");
                break;

            case ResponseConditionType.StatEqualOrGreater:

                if (checkTarget == ActionTarget.AnyoneInParty)
                {
                    foreach (PlayerData player in PlayerManager.Players)
                    {
                        if (CheckStat(player))
                            return true;
                    }

                    return false;
                }
                else
                    return pDataToUse != null && CheckStat(pDataToUse);

            case ResponseConditionType.MetaFlagSet:
                Debug.Log(metaFlag + " " + metaFlagSet.ToString() + " " + EventFlagManager.GetMetaFlag(metaFlag.ToString()));
                // With metaFlagSet true the stored value must be above zero; with it false, zero
                // or below passes. A stored value of 3 passes the first and fails the second.
                return (!metaFlagSet) ? (EventFlagManager.GetMetaFlag(metaFlag.ToString()) <= 0) : (EventFlagManager.GetMetaFlag(metaFlag.ToString()) > 0);

            case ResponseConditionType.FlagSet:

                if (checkTarget == ActionTarget.AnyoneInParty)
                {
                    foreach (PlayerData player in PlayerManager.Players)
                    {
                        if (CheckFlag(player))
                            return true;
                    }

                    return false;
                }
                else
                    return CheckFlag(pDataToUse);

            case ResponseConditionType.HasIngredient:
                // Passes when the unlock state equals isTrue, so isTrue false asks for an
                // ingredient that is still locked.
                bool ingredientCheck = CookingManager.Instance.isIngredientUnlocked(ingredient);
                
                return (ingredientCheck == isTrue);

            case ResponseConditionType.HasItem:
                Debug.LogError("Trying to check ITEM");
                break;

            case ResponseConditionType.CheckClass:
                if (checkTarget == ActionTarget.AnyoneInParty)
                {
                    foreach (PlayerData player in PlayerManager.Players)
                    {
                        if (player.playerClass == playerClass)
                        {
                            return true;
                        }
                    }

                    return false;
                }
                else if (checkTarget == ActionTarget.NoneInParty)
                {
                    foreach (PlayerData player in PlayerManager.Players)
                    {
                        if (player.playerClass == playerClass)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                if (pDataToUse == null)
                    return false;
                Debug.Log(pDataToUse.playerClass);
                // Other targets compare the chosen hero's class directly.
                return (pDataToUse.playerClass == playerClass);

            case ResponseConditionType.RandomChance:
                // A value set in fixedRandomResult is compared the same way a roll would be.
                if (fixedRandomResult >= 0)
                    return (fixedRandomResult < randomChance);

                // Range with int bounds returns 0 to 99, so randomChance acts as a percentage. For
                // example, 30 passes on rolls 0 to 29, 30 times in 100; 0 never passes and 100 or
                // more always does.
                int random = Random.Range(0, 100);
                Debug.LogError("MHCondition using nondeterministic generator: " + random + " < " + randomChance + "?");
                return (random < randomChance);

            case ResponseConditionType.TimeOfDay:
                return CalendarLogic.timeOfDay == timeOfDay;

            case ResponseConditionType.CalendarDate:
                // The current date index is compared against statAmount, used here as the target
                // date; a check type not listed breaks out and yields false.
                int dateIndex = CalendarLogic.GetCurrentDateIndex();
                switch(flagCheckType)
                {
                    case FlagCheckTypes.Exactly:
                        return (dateIndex == statAmount);

                    case FlagCheckTypes.LessThan:
                        return dateIndex < statAmount;

                    case FlagCheckTypes.GreaterThan:
                        return dateIndex > statAmount;
                
                    case FlagCheckTypes.EqualOrLessThan:
                        return dateIndex <= statAmount;

                    case FlagCheckTypes.EqualOrGreatThan:
                        return dateIndex >= statAmount;

                }
                break;

            case ResponseConditionType.CheckPrevBiomeHeroExists:
                // Missing save data counts as no previous hero.
                if (SaveManager.Instance == null || SaveManager.Instance.msd == null)
                {
                    Debug.Log("SaveManager is null or msd is null");
                    return false;
                }

                // Looks up the hero recorded for the biome field.
                prevBiomeHero = SaveManager.Instance.msd.GetPrevBiomeHero(biome);
                Debug.Log("Prev biome hero is null? : " + (prevBiomeHero != null));

                return ( prevBiomeHero != null);

            case ResponseConditionType.CheckPrevBiomeHeroGender:
                if (SaveManager.Instance == null || SaveManager.Instance.msd == null)
                {
                    return false;
                }

                prevBiomeHero = SaveManager.Instance.msd.GetPrevBiomeHero(biome);
                
                // With no recorded hero, the gender, class and victory checks all fail, whatever
                // value they expect.
                if (prevBiomeHero != null)
                {
                    Debug.Log(prevBiomeHero.playerName);
                    Debug.Log("Gender check for " + prevBiomeHero.playerName + " : " + prevBiomeHero.gender.ToString() + " vs " + gender.ToString());
                    return (prevBiomeHero.gender == gender);
                }
                
                return false;
            case ResponseConditionType.CheckPrevBiomeHeroClass:
                if (SaveManager.Instance == null || SaveManager.Instance.msd == null)
                {
                    return false;
                }

                prevBiomeHero = SaveManager.Instance.msd.GetPrevBiomeHero(biome);
                if (prevBiomeHero != null)
                {
                    return (prevBiomeHero.playerClass == playerClass);
                }
                return false;
            case ResponseConditionType.CheckPrevBiomeHeroVictorious:
                if (SaveManager.Instance == null || SaveManager.Instance.msd == null)
                {
                    return false;
                }

                prevBiomeHero = SaveManager.Instance.msd.GetPrevBiomeHero(biome);
                if (prevBiomeHero != null)
                {
                    Debug.Log("Was hero victorious? " + prevBiomeHero.wasVictorious);
                    // prevHeroVictorious false asks for a hero recorded as not victorious.
                    return (prevBiomeHero.wasVictorious == prevHeroVictorious);
                }
                return false;

            case ResponseConditionType.PlaythroughsCompleted:
                // Compared against the playthroughs field, with the same check types as the
                // calendar date.
                if (SaveManager.Instance == null || SaveManager.Instance.msd == null)
                {
                    return false;
                }
                int playthroughsCompleted = SaveManager.Instance.msd.playthroughsCompleted;
                switch(flagCheckType)
                {
                    case FlagCheckTypes.Exactly:
                        return (playthroughsCompleted == playthroughs);

                    case FlagCheckTypes.LessThan:
                        return playthroughsCompleted < playthroughs;

                    case FlagCheckTypes.GreaterThan:
                        return playthroughsCompleted > playthroughs;
                
                    case FlagCheckTypes.EqualOrLessThan:
                        return playthroughsCompleted <= playthroughs;

                    case FlagCheckTypes.EqualOrGreatThan:
                        return playthroughsCompleted >= playthroughs;

                }
                break;
        }

        // HasBuff, HasItem and any unmatched comparison type end here, so they report not met.
        return false;
    }

    /// <summary>
    /// Evaluates in order and stops at the first failure; an empty list yields true. Each condition
    /// gets a null player, so only Leader, party-wide and player-independent checks have a hero to
    /// read.
    /// </summary>
    static public bool AllConditionsMet(List<MHCondition> _conditions)
    {
        bool conditionsMet = true;
        for (int i = 0; i < _conditions.Count; i++)
        {
            bool condition = _conditions[i].ConditionMet(null);

            if (condition == false)
            {
                conditionsMet = false;
                break;
            }
        }

        return conditionsMet || _conditions.Count < 1;
    }

    public bool CheckFlag(PlayerData pData)
    {
        int currentValue = -1;

        if (EventFlagManager.Instance == null)
        {
            Debug.Log("Event flag manager is null!");
        }
        if (EventFlagManager.Instance.eventFlagDict == null)
        {
            Debug.Log("Event flag dict is null!");
        }

        // A flag that was never stored reads as 0, so LessThan with flagValue 1 passes for an
        // unset flag.
        if (EventFlagManager.Instance.eventFlagDict.ContainsKey(flagName))
        {
            currentValue = EventFlagManager.GetEventFlag(flagName);
        }
        else
            currentValue = 0;

        // In player-number mode the flag holds a player number and passes only for the hero whose
        // playerNumber equals it: flag value 2 matches player 2. flagCheckType is ignored in this
        // mode.
        if (checkPlayerNumber)
        {
            Debug.Log("Checking for currentValue " + currentValue);
            return (pData != null && currentValue == pData.playerNumber);
        }
        else
        {
            switch (flagCheckType)
            {
                case FlagCheckTypes.Exactly:
                    return currentValue == flagValue;

                case FlagCheckTypes.LessThan:
                    return currentValue < flagValue;

                case FlagCheckTypes.GreaterThan:
                    return currentValue > flagValue;
                
                case FlagCheckTypes.EqualOrLessThan:
                    return currentValue <= flagValue;

                case FlagCheckTypes.EqualOrGreatThan:
                    return currentValue >= flagValue;

            }

        }

        // Check types not listed fail.
        return false;
    }

    /// <summary>
    /// Every stat is tested as at least statAmount, and isTrue false flips the test to strictly
    /// below. With statAmount 5, TotalStrength 3 and isTrue false, the result is true.
    /// </summary>
    public bool CheckStat(PlayerData pData)
    {
        bool conditionMet = false;

        switch (statToChange)
        {
            // MaxHealth compares stats.Health, and Money further down compares opals.
            case StatNames.MaxHealth:
                conditionMet = (pData.stats.Health >= statAmount);
                break;
            case StatNames.Agility:
                conditionMet = (pData.stats.TotalAgility >= statAmount);
                break;
            case StatNames.Charisma:
                conditionMet = (pData.stats.TotalCharisma >= statAmount);
                break;
            case StatNames.Endurance:
                conditionMet = (pData.stats.TotalEndurance >= statAmount);
                break;
            case StatNames.Faith:
                conditionMet = (pData.stats.TotalFaith >= statAmount);
                break;
            case StatNames.Intellect:
                conditionMet = (pData.stats.TotalIntellect >= statAmount);
                break;
            case StatNames.Spirit:
                conditionMet = (pData.stats.TotalSpirit >= statAmount);
                break;
            case StatNames.Strength:
                conditionMet = (pData.stats.TotalStrength >= statAmount);
                break;
            case StatNames.Money:
                conditionMet = (pData.stats.opals >= statAmount);
                break;

        }

        // A stat with no case leaves conditionMet false, so it passes only when isTrue is false.
        return (isTrue) ? conditionMet : !conditionMet;
    }
}
