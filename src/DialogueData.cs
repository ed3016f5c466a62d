/*
 * Describes a branching dialogue. Each node holds its text, a mood, effects that apply when it is
 * shown, and a list of choices. Each choice links to a next node, and can swap in an alternate
 * label and node when the player meets a trait, event-flag or stat requirement. Validation moves
 * from node to choice to child node and joins the results into one pass/fail value. It logs
 * problems only while Util.Debug is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogueNode : IValidator
{
    public string description;
    public Mood mood;
    public bool isDemocratic;

    public Stat resultStat;
    public int resultStatValue;

    public string resultTraitID;

    public string eventFlagKey;
    public int eventFlagValue;
    /// <summary>
    /// When both the value and the increment are nonzero, DialogueManager first sets the flag to
    /// eventFlagValue and then passes the increment to ModifyEventFlag. A zero in either field
    /// skips that step.
    /// </summary>
    public int eventFlagIncrement;

    //e.g. a house being built
    public string loadNewSceneAfterCutscene;
    public string particlePrefabName;

    public DialogueEndType endType;

    public bool hideHeroPortrait;

    public List<DialogueChoice> choices = new List<DialogueChoice>();

	public bool Validate(string name = "")
	{
		bool result = true;

		if (string.IsNullOrEmpty(description))
		{
			if (Util.Debug)
			{
				Debug.LogError(name + ": Description is null!");
			}
			result = false;
		}

		if (choices == null)
		{
			if (Util.Debug)
			{
				Debug.LogError(name + ": Choices list is null!");
			}
			result = false;
		}

		if (eventFlagValue < 0)
		{

			if (Util.Debug)
			{
				Debug.LogError(name + ": eventFlagValue is less than 0!");
			}
			result = false;
		}

		if (choices != null)
		{
			foreach(DialogueChoice choice in choices)
			{
				// Validate is called before the && so every choice is checked and logged even
				// after an earlier failure; with result first, the && would short-circuit and skip
				// it.
				result = choice.Validate(name) && result;
			}
		}

		return result;
	}
}

public class DialogueChoice : IValidator
{
    public string choiceName;
    public DialogueNode node;

    // alternate reqs
    public string altChoiceName;
    public ConditionType altReqType;
    public Stat altReqStatType;
    public int altReqValue;
    public string altReqID;
    public DialogueNode altNode;

    public string GetChoiceName(PlayerData pData)
    {
        if (CheckAltRequirements(pData))
        {
            return altChoiceName;
        }
        return choiceName;
    }

    public DialogueNode GetChoiceNode(PlayerData pData)
    {
        if (CheckAltRequirements(pData))
        {
            return altNode;
        }
        return node;
    }

    public bool CheckAltRequirements(PlayerData pData)
    {
        if (pData == null)
        {
            return false;
        }

        // Without an alternate node the alternate label is never shown either, because
        // GetChoiceName and GetChoiceNode both depend on this check.
        if (altNode == null)
        {
            return false;
        }

        switch (altReqType)
        {
            case ConditionType.Trait:
                return pData.CheckTraitCondition(altReqID);
            case ConditionType.Event:
                int flag = EventFlagManager.GetEventFlag(altReqID);
                // Passes only when the flag is nonzero and at least altReqValue. With altReqValue
                // 3, a flag of 3 or 5 passes and 2 fails; a flag of 0 fails even when altReqValue
                // is 0.
                return (flag == 0 || flag < altReqValue) ? false : true;
            case ConditionType.Stat:
                return pData.CheckStatCondition(altReqStatType, altReqValue);
            default:
                return false;
        }
    }

	public bool Validate(string name = "")
	{
		bool result = true;

		if (node == null)
		{
			if (Util.Debug)
			{
				Debug.LogError(name + "=> " + choiceName + ": no dialogue node assigned!");
			}
			result = false;
		}
		else
		{
			result = node.Validate(name + " => " + choiceName);
		}

		switch (altReqType)
		{
			// The trait lookup runs only while Util.Debug is set, and only an unknown trait ID
			// clears result. An empty altReqID is logged but still passes.
			case ConditionType.Trait:
				{
					if (Util.Debug)
					{
						if (string.IsNullOrEmpty(altReqID))
						{
							Debug.LogError(name + "=> " + altChoiceName + ": altReqID cannot be null for Trait checks!");
						}
						else if (ResourceLoader.Instance.traits.Exists(t => t.id == altReqID) == false)
						{
							Debug.LogError(name + "=> " + choiceName + ": could not find trait named " + altReqID);
							result = false;
						}
					}
					break;
				}
			case ConditionType.Event:
				{
					if (Util.Debug && string.IsNullOrEmpty(altReqID))
					{
						Debug.LogError(name + "=> " + altChoiceName + ": altReqID cannot be null for Event checks!");
					}
					break;
				}
			case ConditionType.Stat:
				{
					if (altReqValue <= 0)
					{
						if (Util.Debug)
						{
							Debug.LogError(name + "=> " + altChoiceName + ": altStatValue cannot be 0 or less for Stat checks!");
						}
						result = false;
					}

					break;
				}
		}

		return result;
	}
}
