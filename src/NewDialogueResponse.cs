// One answer a dialogue node offers: its verb, where it leads, the trait it nudges for whoever votes for it, and the
// conditions under which it is offered.
using System.Collections.Generic;

[System.Serializable]
public class NewDialogueResponse
{
	public string responseID = string.Empty;
	public string verb = string.Empty;
	public NodeLinkType nodeLinkType = NodeLinkType.Internal;
	public string localLinkedNodeID = string.Empty;
	public bool replacesOtherResponse;
	public string responseVerbToReplace = string.Empty;
	public TraitData adjustTrait;
	public int adjustTraitAmount;
	public List<MHCondition> conditionsList = new List<MHCondition>();
}
