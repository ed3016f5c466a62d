/*
 * Picks one text segment from a named set of rules by matching each rule's condition against the
 * player's history and keeping only the highest-priority matches. CheckCondition does the
 * matching. GenerateMythSegment picks the result and falls back to rules whose condition is
 * "default". Validate checks the set and each of its rules.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class MythGenRuleset : IValidator
{
    public string id;
    public List<MythGenRule> rules;

    /// <summary>
    /// Treats the condition as '*'-separated steps that must appear in the player's history in the
    /// same order, though not necessarily next to each other. For "a*b", the history a, x, b
    /// matches but b, a does not; an empty history never matches.
    /// </summary>
    public bool CheckCondition(string condition, PlayerData pData)
    {
        bool retVal = false;

        string[] splitCondition = condition.Split('*');

        int i = 0;
        foreach (string playerDeed in pData.GetPlayerHistory())
        {
            if (playerDeed == splitCondition[i])
            {
                i++;
                if (i >= splitCondition.Length)
                {
                    retVal = true;
                    break;
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// A higher priority replaces the candidate list and an equal one joins it, so only the top
    /// tier remains. Ties go to UnityEngine.Random.Range, whose integer upper bound is exclusive.
    /// </summary>
    public string GenerateMythSegment(PlayerData pData)
    {
        List<string> validTargets = new List<string>();
        int highestPriority = 0;
        foreach(MythGenRule rule in rules)
        {
            if(CheckCondition(rule.condition, pData))
            {
                if(rule.priority > highestPriority)
                {
                    highestPriority = rule.priority;
                    validTargets = new List<string>() { rule.target };
                }
                else if (rule.priority == highestPriority)
                {
                    validTargets.Add(rule.target);
                }
            }
        }
        if (validTargets.Count > 0)
        {
            return validTargets[UnityEngine.Random.Range(0, validTargets.Count)];
        }
        // With no matching rule, a random rule whose condition is exactly "default" is used; if
        // there is none, the result is an empty string.
        List<MythGenRule> defaultRuleMultiple = rules.FindAll(rule => rule.condition == "default");
        if(defaultRuleMultiple.Count > 0)
        {
            return defaultRuleMultiple[UnityEngine.Random.Range(0, defaultRuleMultiple.Count)].target;
        }

        if (Util.Debug)
            Debug.LogError("No default rule available for " + id);
        return string.Empty;
    }

    /// <summary>
    /// An empty id or rule list fails at once. Otherwise every rule is validated with id as its
    /// prefix, so every rule problem is logged.
    /// </summary>
    public bool Validate(string name = "")
    {
        if (string.IsNullOrEmpty(id))
        {
            if (Util.Debug)
                Debug.LogError(name + ": rulset id is null");
            return false;
        }
        if (rules.Count == 0)
        {
            if (Util.Debug)
                Debug.LogError(name + id + ": rulset has no rules");
            return false;
        }
        bool isValid = true;
        foreach(MythGenRule rule in rules)
        {
            isValid = rule.Validate(id) && isValid;
        }
        return isValid;
    }

}
