using UnityEngine;
using System.Collections.Generic;

// Extra attack sprites a character shows when its attack reaches further.
public class AttackSpriteManager : MonoBehaviour
{
	public List<GameObject> additionalSprites = new List<GameObject>();

	public void ShowAdditionalSprites()
	{
		foreach(GameObject sprite in additionalSprites)
		{
			if(sprite != null)
				sprite.SetActive(true);
		}
	}
}
