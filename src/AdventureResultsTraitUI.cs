// A results-screen card telling that a player gained a trait during the adventure (PlayerData.recentTrait).
using UnityEngine;
using UnityEngine.UI;

public class AdventureResultsTraitUI : MonoBehaviour
{
	public Text playerNameText;
	public Text traitNameText;
	public Text traitGainText;
	public Image traitIcon;

	/// <summary>
	/// With no player or no recent trait the card hides itself; otherwise it turns itself on and
	/// fills each assigned field.
	/// </summary>
	public void ShowTraitChange(PlayerData pData)
	{
		Trait trait = pData != null ? pData.recentTrait : null;
		if (trait == null)
		{
			HideTraitChange();
			return;
		}
		gameObject.SetActive(true);
		if (playerNameText != null)
			playerNameText.text = pData.playerName;
		if (traitNameText != null)
			traitNameText.text = I2.Loc.ScriptLocalization.Get("Traits/Trait_Name_" + trait.title);
		if (traitGainText != null)
			traitGainText.text = trait.GetGainString(pData.playerClassData != null ? pData.playerClassData.gender : Gender.Male);
		Sprite icon;
		// The icon changes only when the loader exists and holds a sprite under the trait's sprite
		// name; otherwise the previous sprite stays.
		if (traitIcon != null && ResourceLoader.HasInstance && trait.spriteName != null && ResourceLoader.Instance.traitSprites.TryGetValue(trait.spriteName, out icon))
			traitIcon.sprite = icon;
	}

	public void HideTraitChange()
	{
		gameObject.SetActive(false);
	}
}
