/*
 * Shows a player's traits in the fixed set of TraitControllers. Controllers past the trait count
 * are given null. Each remaining controller gets the player's first trait whose id has not been
 * shown yet, with its sprite looked up by spriteName, so a trait id appears at most once.
 */
using UnityEngine;
using System.Collections.Generic;

public class TraitsPanel : BasePanel
{
	public TraitController[] traitControllers;

    protected override void Awake()
    {

    }

    public override void ShowWindow(PlayerData pData)
    {
        gameObject.SetActive(true);

        List<Trait> traits = new List<Trait>();

        for (int i = 0; i < traitControllers.Length; i++)
        {
            if (i >= pData.traits.Count)
            {
                traitControllers[i].AssignTrait(null, null);
                continue;
            }

            // Scans from the first trait for one whose id isn't in traits yet; if none is found
            // before the loop ends, the controller is left with null.
            for (int j = 0; j < pData.traits.Count; j++)
            {
                Trait t = traits.Find(delegate (Trait tInner) { return tInner.id == pData.traits[j].id; });
                if (t == null)
                {
                    traitControllers[i].gameObject.SetActive(true);
                    // The ResourceLoader sprite table is indexed by the trait's spriteName, so
                    // every shown trait needs an entry there.
                    Sprite traitSprite = ResourceLoader.Instance.traitSprites[pData.traits[j].spriteName];
                    traitControllers[i].AssignTrait(pData.traits[j], traitSprite);

                    traits.Add(pData.traits[j]);
                    break;
                }
                else
                {
                    traitControllers[i].AssignTrait(null, null);
                }
            }
        }
    }
}
