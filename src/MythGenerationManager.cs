/*
 * Builds a myth text by picking a formula and repeatedly replacing its @Name placeholders with
 * segments from the matching rulesets in ResourceLoader. Japanese output uses a copy of the
 * formulas with "@Linking " removed, which Start builds, so Start must run before GenerateMyth.
 * usedDeeds persists across calls and is passed to every ruleset until ClearUsedDeeds empties it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class MythGenerationManager : MonoBehaviour {

    public List<string> mythFormulas = new List<string>();
    List<string> jpMythFormulas = new List<string>();
    List<string> usedDeeds = new List<string>();

    public void ClearUsedDeeds()
    {
        usedDeeds.Clear();
    }

    void Start()
    {
        jpMythFormulas = new List<string>(mythFormulas);
        for (int i = 0; i < jpMythFormulas.Count; i++)
        {
            jpMythFormulas[i] = jpMythFormulas[i].Replace("@Linking ", string.Empty);
        }
    }

    public string GenerateMyth(PlayerData pData, MetaFlag metaFlag, System.Random rng)
    {
        List<string> formulaList = mythFormulas;
        string curLanguageCode = I2.Loc.LocalizationManager.CurrentLanguageCode;
        // The formula is chosen with the caller's rng, so the same seed and inputs give the same
        // formula.
        if (curLanguageCode == "ja") formulaList = jpMythFormulas;

        string myth = formulaList[rng.Next(formulaList.Count)];
        // Spaces are stripped only from the formula; the segments inserted later keep theirs.
        myth = myth.Replace(" ", string.Empty);

        NewMythGenRuleset lastRuleset = null;

        // A placeholder is @ followed by word characters, such as @Prologue in
        // "@Prologue.@Linking". The search runs again on the whole text after each replacement, so
        // the loop ends only when none remain, and a placeholder inside an inserted segment is
        // expanded as well.
        Match ruleSetPlaceholder = Regex.Match(myth, @"\@\w+");
        while (ruleSetPlaceholder.Success)
        {
            NewMythGenRuleset ruleSet = ResourceLoader.Instance.rulesets.Find(ruleset => ruleset.name == ruleSetPlaceholder.Value.Replace("@", string.Empty));
            if(ruleSet != null)
            {
                bool isLocalContext = false;
                if (lastRuleset != null)
                {
                    Debug.Log("Last rule set: " + lastRuleset.name);
                    // isLocalContext tells a segment that it follows a Prologue or Linking
                    // segment; lastRuleset changes only on non-empty segments.
                    isLocalContext = lastRuleset.name == "Prologue" || lastRuleset.name == "Linking";
                }

                string mythSegment = ruleSet.GenerateMythSegment(pData, metaFlag, ref usedDeeds, isLocalContext, rng);
                if (ruleSet.name == "Prologue" && curLanguageCode == "ja") mythSegment += "\n\n";
                // string.Replace swaps every occurrence of this placeholder, so a repeated
                // placeholder gets the same segment.
                myth = myth.Replace(ruleSetPlaceholder.Value, mythSegment);
                if (string.IsNullOrEmpty(mythSegment) == false)
                {
                    lastRuleset = ruleSet;
                }
            }
            else
            {
                // An unknown ruleset name is removed from the text so the loop can move on to the
                // next placeholder.
                myth = myth.Replace(ruleSetPlaceholder.Value, string.Empty);
                if (Util.Debug)
                    Debug.LogError("Could not find ruleset with id: " + ruleSetPlaceholder.Value);
            }
            ruleSetPlaceholder = Regex.Match(myth, @"\@\w+");
        }
        
        // Both the [name] and %name forms are replaced with the player's name.
        myth = myth.Replace("[name]", pData.playerName);
        myth = myth.Replace("%name", pData.playerName);

        return myth;
    }

    /// <summary>
    /// Returns true when two spaces sit next to each other: "a  b" gives true, "a b c" gives false.
    /// </summary>
    public bool HasConsecutiveSpaces(string text)
    {
        bool foundSpace = false;
        foreach (char c in text)
        {
            if (c == ' ')
            {
                if (foundSpace) return true;
                foundSpace = true;
            }
            else foundSpace = false;
        }
        return false;
    }
}
