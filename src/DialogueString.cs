/*
 * Holds a dialogue tree by its first node and keeps the player's position in currentNode.
 * GetFirstNode resets to the start, GetNextNode follows a choice, and Validate checks the whole
 * tree from firstNode.
 */
using UnityEngine;


public class DialogueString : IValidator
{
    public string id;

	public DialogueNode currentNode;

	public DialogueNode firstNode;

    public DialogueNode GetFirstNode()
    {
		currentNode = firstNode;
        return currentNode;
    }

    public DialogueNode GetNextNode(int choice = 0, PlayerData pData = null)
    {

        if (currentNode == null)
        {
            Debug.Log("Current node is null");
        }

        // These checks only log. A null currentNode, or a choice index outside
        // currentNode.choices, still throws on the access below.
        if (currentNode.choices[choice] == null)
        {
            Debug.Log("Choice is null");
        }

        if (currentNode.choices[choice].GetChoiceNode(pData) == null)
        {
            Debug.Log("Pdata is null");
        }
		
		
		// With pData null the alternate requirements fail, so the choice's primary node is taken.
		return currentNode = currentNode.choices[choice].GetChoiceNode(pData);
    }

	public bool Validate(string name = "")
	{
		if (Util.Debug)
		{
			Debug.Log(id + ": Starting validation");
		}

		bool result = true;

		if (firstNode == null)
		{
			if (Util.Debug)
			{
				Debug.LogError(id + ": Start node is null.");
			}
			result = false;
		}
		else
		{
			result = firstNode.Validate("Start");
		}

		if (Util.Debug)
		{
			if (result == true)
			{
				Debug.Log(id + ": Validation successful!");
			}
			else
			{
				Debug.LogError(id + ": Validation failed!");
			}
		}

		return result;
	}
}
