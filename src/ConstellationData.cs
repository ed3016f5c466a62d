using UnityEngine;

// An unlockable constellation of the night sky, with the traits a hero carries under it.
public class ConstellationData : ScriptableObject
{
	public bool isActive = true;
	public bool unlockedAtStart;
	public MetaFlag flag;
	public TraitData[] traits = new TraitData[0];
	public Sprite constellationSprite;
}
