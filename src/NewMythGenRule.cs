/*
 * Describes editor-authored myth rules as lists of typed conditions and turns them into condition
 * strings whose steps are joined by '*', the separator MythGenRuleset.CheckCondition splits on.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// One condition of a rule; GetCondition reads only the fields that belong to rule, such as
/// traitData for Gained and Lost.
/// </summary>
[Serializable]
public class RuleTraitPair{
	public RuleType rule;
	public TraitData traitData;

	public string eventFlagID;
	public string eventFlagValue;

	public MetaFlag metaFlagID;

    public Stat stat;
    public int statRequired;

    public PlayerClass playerClass;

    public HomeTown homeTown;
}

[Serializable]
public class NewMythGenRule
{
    public string name = "New Rule";
    public List<RuleTraitPair> conditions = new List<RuleTraitPair>();
	public int priority = 1;
	public string mythTextFeminine;
	public string mythTextMasculine;
    public bool unlockNewContent;
    public MetaFlag contentID;

    /// <summary>
    /// Builds one token per condition and joins them with '*'. A Gained trait with id X followed by
    /// WinBasic gives "+X*winbasic", and a Stat condition on stat S needing 5 gives "stat=S=5".
    /// </summary>
    public string GetCondition()
	{
		string condition = string.Empty;

		for (int i = 0; i < conditions.Count; i++) {
			switch (conditions [i].rule) {
			case RuleType.Gained:
				condition += "+" + conditions [i].traitData.id;
				break;
			case RuleType.Lost:
				condition += "-" + conditions [i].traitData.id;
				break;
			// Produces the literal "default", the same condition MythGenRuleset uses as its
			// fallback.
			case RuleType.Default:
				condition += "default";
				break;
			case RuleType.WinBasic:
				condition += "winbasic";
				break;
			case RuleType.WinTrue:
				condition += "wintrue";
				break;
			case RuleType.LoseBasic:
				condition += "losebasic";
				break;
			case RuleType.LoseTrue:
				condition += "losetrue";
				break;
			case RuleType.EventFlag:
				condition += "event=" + conditions [i].eventFlagID + "=" + conditions [i].eventFlagValue;
				break;
			case RuleType.MetaFlag:
				condition += "meta=" + conditions [i].metaFlagID.ToString ();
				break;
            case RuleType.Stat:
                condition += "stat=" + conditions[i].stat.ToString() + "=" + conditions[i].statRequired;
                break;
            case RuleType.PlayerClass:
                condition += "playerclass=" + conditions[i].playerClass.ToString();
                break;
            case RuleType.HomeTown:
                condition += "hometown=" + conditions[i].homeTown.ToString();
                break;
            // An unhandled type adds no text but still gets a separator.
            default:
				break;
			}
			// A separator follows every condition except the last, so a single condition gets
			// none.
			if (conditions.Count > 1 && i < conditions.Count - 1) {
				condition += "*";
			}
		}
		return condition;
	}
}
