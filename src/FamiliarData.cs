/*
 * Describes a familiar asset. Two instances count as equal when their type matches, and the hash
 * code is taken from type so it agrees with Equals.
 */
using UnityEngine;

[System.Serializable]
public class FamiliarData : ScriptableObject 
{
	public FamiliarType type;
	public Sprite portrait;
	public string displayName;
	public NewDialogueGraphInfo deadDialogue;
	public BuffData[] familiarBuff;
	public GameObject prefab;

	public override bool Equals(object other)
	{
		return ((FamiliarData)other).type == this.type;
	}

    public override int GetHashCode()
    {
        return type.GetHashCode();
    }
}
