/*
 * Event assets tied to the structures that can trigger them, each with a dialogue and a condition
 * holding the required work result and rarity.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]

public class TribeEventCondition : DialogueCondition
{
    public CampResult workResult;
    public RarityLevel rarity;
}

[System.Serializable]
public class TribeEvent : ScriptableObject, IRarity{
    
	public List<TribeStructure> triggeringStructures;
    public TextAsset npcAsset;
    public NewDialogueGraphInfo dialogueGraph;
    public TribeEventCondition condition;  
    /// <summary>
    /// Rarity reads and writes condition.rarity, so condition must be set.
    /// </summary>
    public RarityLevel rarity
    {
        get
        {
            return condition.rarity;
        }
        set
        {
            condition.rarity = value;
        }
    }
}
