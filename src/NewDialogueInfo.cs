/*
 * Describes a dialogue graph asset and the nodes inside it. NewDialogueGraphInfo is a
 * ScriptableObject that holds the node list and the ID of the root node. NewDialogueInfo holds one
 * node's text, portrait choices, start and end actions, and possible responses.
 * GetCurrentResponseList tests each response's MHCondition list for a given player and applies
 * verb replacements to produce the responses shown.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class NewDialogueGraphInfo : ScriptableObject
{       
    public string dialogueGraphId = string.Empty;
    public int newNodeIndex;
    public string graphTitle = "New Graph Title";
    public bool oneTimeOnly;
    public string rootDialogueID = string.Empty;
    public List<NewDialogueNode> nodes = new List<NewDialogueNode>();
    public bool isTeamChoice = true;
    public bool fadeInOnExit = true;
}

// Responses must be linked to NewDialogueResponse
// NewDialogueAction must be linked to a NewDialogueAction
[System.Serializable]
public class NewDialogueInfo
{
    /// <summary>
    /// Values are distinct powers of two, so each option takes its own bit and options can be
    /// combined as masks; None is zero.
    /// </summary>
    public enum NPCPortraitOptions
    {
        None = 0,
        SameAsPreviousNode = (1 << 0),
        CustomImage = (1 << 1),
        LeaderPlayer = (1 << 2),
        MainOnly = (1 << 3),
        Familiar = (1 << 4)
    }

    public enum PlayerPortraitOptions
    {
        None = 0,
        SameAsPreviousNode = (1 << 0),
        MainOnly = (1 << 1),
        EntireParty = (1 << 2),
        CustomImage = (1 << 3),
        Leader = (1 << 4),
        Familiar = (1 << 5)
    }

    public enum CenterPortraitOptions
     {
         None = 0,
         SameAsPreviousNode = (1 << 0),
         CustomImage = (1 << 1),
         LeaderPlayer = (1 << 2),
         MainOnly = (1 << 3),
         UnlockedIngredient = (1 << 4)
     }

    public string ID = string.Empty;
    public bool useRootTitle;
    public string title = "???";
    public string dialogueText = string.Empty;
    public Sprite NPCImage;
    public bool hideNPCImage;
    public NPCPortraitOptions npcPortraitOptions = NPCPortraitOptions.SameAsPreviousNode;
    public PlayerPortraitOptions playerPortraitOptions = PlayerPortraitOptions.SameAsPreviousNode;
    public CenterPortraitOptions centerPortraitOptions = CenterPortraitOptions.None;
    public Sprite customPlayerImage;
    public Sprite customCenterImage;
    public List<NewDialogueAction> startActionsList = new List<NewDialogueAction>();
    public List<NewDialogueAction> endActionsList = new List<NewDialogueAction>();
    public List<NewDialogueResponse> responseList = new List<NewDialogueResponse>();

    // Default constructor.
    public NewDialogueInfo()
    {
        // Placeholder text marks a freshly created node, and it starts with one response that
        // exits the dialogue, so a new node has a way out.
        ID = "<NEW ID>";
        title = "<NEW TITLE>";
        dialogueText = "<NEW DIALOGUE>";
        NPCImage = null;
        hideNPCImage = false;
        customPlayerImage = null;
        customCenterImage = null;
        startActionsList = new List<NewDialogueAction>();
        responseList = new List<NewDialogueResponse>();
        responseList.Add(new NewDialogueResponse());
        responseList[0].nodeLinkType = NodeLinkType.ExitDialogue;
    }

    /// <summary>
    /// graph and node are not read here; the result depends on pData and on the shared game state
    /// that the conditions consult.
    /// </summary>
    public List<NewDialogueResponse> GetCurrentResponseList(PlayerData pData, NewDialogueGraphInfo graph, NewDialogueNode node)
    {
        List<NewDialogueResponse> returnList = new List<NewDialogueResponse>();

        foreach (NewDialogueResponse response in responseList)
        {
            // At most three responses are returned; once three are collected, later responses,
            // replacements included, are not considered.
            if (returnList.Count >= 3)
                break;
            bool conditionsMet = true;
            if(response.conditionsList != null)
            {
                foreach(MHCondition condition in response.conditionsList)
                {
                    // &= still evaluates every condition after one fails, so random rolls and log
                    // lines still happen; a null or empty list counts as met.
                    conditionsMet &= condition.ConditionMet(pData);
                }
            }
            
            if (conditionsMet)
            {
                Debug.Log("Condition success!");
                if (response.replacesOtherResponse && response.responseVerbToReplace != string.Empty)
                {
                    // Stores the response's own position in responseList as its ID string.
                    response.responseID = responseList.FindIndex( x => (x == response) ).ToString();
                    int responseIndex = returnList.FindIndex(x => x.verb == response.responseVerbToReplace);
                    if (responseIndex >= 0)
                    {
                        NewDialogueResponse removed = returnList[responseIndex];
                        // Inserting before the matched response and then removing the next slot
                        // swaps it in place. For example, [Talk, Leave] with a replacement for
                        // Talk becomes [Replacement, Talk, Leave] and then [Replacement, Leave].
                        returnList.Insert(responseIndex, response );
                        returnList.RemoveAt(responseIndex + 1);
                    }
                    else
                    {
                        // When no earlier collected response uses that verb, the replacement is
                        // dropped, not appended.
                        Debug.LogError("Couldn't find verb to replace: '" + response.responseVerbToReplace + "'");
                    }
                }
                else
                {
                    returnList.Add(response);
                }
            }
            else
                Debug.Log("Condition failed!");
        }

        return returnList;
    }
}
