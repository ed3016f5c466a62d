// One node of a dialogue graph: its content (NewDialogueInfo) and how the panel frames it.
[System.Serializable]
public class NewDialogueNode
{
	public NewDialogueInfo newDialogueInfo = new NewDialogueInfo();
	public bool isRoot;
	public bool isGoddess;
	public bool isNarration;
}
