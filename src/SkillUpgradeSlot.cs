/*
 * One upgrade widget in the shop. AssignData fills its title, description, cost and icon from an
 * UpgradeShopData. UpdateAvailability puts it in the Purchased, Available or NotAvailable state
 * for a player, and UpdateColor turns that state into a background tint. OnSelect and OnDeselect
 * send UI select events to the highlight object and set the animator's Selected flag. OnPurchase
 * marks the slot bought and fires the Purchased trigger. The four target fields link neighbouring
 * slots, and the player panel follows them for directional moves.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillUpgradeSlot : MonoBehaviour {
	/// <summary>
	/// Read by UpdateAvailability: the button image shows only while the slot is selected.
	/// </summary>
	bool isSelected;
	public Image icon;
	public Image iconBackground;
	public Image background;
	public Text titleText;
	public Text descriptionText;
	public Text costText;
	public Image highlight;
	public Image buttonImage;
	public UpgradeShopData upgradeData;
	public PlayerData pData;
	
	public GameObject upTarget;
	public GameObject leftTarget;
	public GameObject rightTarget;
	public GameObject downTarget;

	public Color32 normalColor = Color.white;
	public Color32 purchasedColor = Color.green;
	/// <summary>
	/// Used for the NotAvailable state.
	/// </summary>
	public Color32 expensiveColor = new Color32(220, 220, 220, 255);

	public SkillUpgradeState state;
	Animator animator;

	/// <summary>
	/// True while layer 0 of the animator is in a state tagged purchase. Before AssignData has
	/// found an animator it is false.
	/// </summary>
	public bool PlayingPurchaseAnim {
		get {if(animator)
			return animator.GetCurrentAnimatorStateInfo(0).IsTag("purchase");
			else
			return false;}
	}

    public void AssignData(PlayerData _pData, UpgradeShopData _upgradeData) {
        isSelected = false;
        pData = _pData;
        // The animator is found here. OnMouseSelect, OnMouseDeselect and OnPurchase use it without
        // a null check, so they need AssignData first.
        animator = GetComponent<Animator>();
        upgradeData = _upgradeData;

        // For an owned upgrade, UpdateAvailability below replaces this with the localized Active
        // label.
        costText.text = upgradeData.cost.ToString() + " <b>Ф</b>";

        // If this is an improved skill upgrade, get the strings corresponding to this upgrade.
        if (upgradeData.improvedSkillInfo) {
            // Localization keys are built from the asset name; an asset named Dash, for example,
            // gives "UpgradeShop/Dash_name" and "UpgradeShop/Dash_desc".
            titleText.text = ScriptLocalization.Get("UpgradeShop/" + upgradeData.improvedSkillInfo.name + "_name");
            descriptionText.text = ScriptLocalization.Get("UpgradeShop/" + upgradeData.improvedSkillInfo.name + "_desc");
        }
        // If this is a skill upgrade, get the strings corresponding to this upgrade.
        else if (upgradeData.skillUpgradeInfo) {
            titleText.text = ScriptLocalization.Get("UpgradeShop/" + upgradeData.skillUpgradeInfo.name + "_name");
            descriptionText.text = ScriptLocalization.Get("UpgradeShop/" + upgradeData.skillUpgradeInfo.name + "_desc");
        }

        UpdateIcon();
        // Runs last so it can overwrite the cost text and set the colour for the new data.
        UpdateAvailability(_pData, upgradeData);
    }

    public void OnSelect() {
		isSelected = true;
		// Sends the event to handlers on the highlight object, not on this slot.
		ExecuteEvents.Execute<ISelectHandler>(highlight.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);
		if (animator) {
			animator.SetBool("Selected", true);
		}
	}

	public void OnDeselect() {
		isSelected = false;
		ExecuteEvents.Execute<IDeselectHandler>(highlight.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.deselectHandler);
		if (animator) {
			animator.SetBool("Selected", false);
		}
	}

	public void OnMouseSelect() {
		animator.SetBool("Selected", true);
	}

	public void OnMouseDeselect() {
		animator.SetBool("Selected", false);
	}

	public void UpdateAvailability(PlayerData pData, UpgradeShopData _upgradeData) {
		// Starts as NotAvailable. Checks run in order: owned improved skill, owned skill upgrade,
		// affordable, owned prerequisite. Example: opals 20, cost 40, one prerequisite owned: the
		// first three checks fail and the loop makes it Available.
		state = SkillUpgradeState.NotAvailable;

		// If the player already has one of the upgrades, mark it as purchased.
		if (_upgradeData.improvedSkillInfo != null && pData.improvedSkills.Contains(_upgradeData.improvedSkillInfo)) {
			state = SkillUpgradeState.Purchased;
			costText.text = ScriptLocalization.Get("General/Active");
		} else if (_upgradeData.skillUpgradeInfo != null && pData.skillUpgrades.Contains(_upgradeData.skillUpgradeInfo)) {
			state = SkillUpgradeState.Purchased;
			costText.text = ScriptLocalization.Get("General/Active");
		// If the player can afford the upgrade, it's available.
		} else if (pData.stats.opals >= upgradeData.cost) {
			state = SkillUpgradeState.Available;
		// If there are prerequisites, and the player has at least one of them, it's available.
		} else {
			// An empty prerequisites list leaves the state NotAvailable.
			foreach (UpgradeShopData s in _upgradeData.prerequisites) {
				if (s.improvedSkillInfo != null && pData.improvedSkills.Contains(s.improvedSkillInfo)) {
					state = SkillUpgradeState.Available;
					break;
				} else if (s.skillUpgradeInfo != null && pData.skillUpgrades.Contains(s.skillUpgradeInfo)) {
					state = SkillUpgradeState.Available;
					break;
				}
			}
        }

		buttonImage.enabled = isSelected && state == SkillUpgradeState.Available;
		UpdateColor();
	}

	public void UpdateIcon() {
		icon.sprite = upgradeData.iconSprite;
	}

	public void UpdateColor() {
		switch (state) {
			case SkillUpgradeState.Available:
				background.color = normalColor;
				break;
			case SkillUpgradeState.Purchased:
				background.color = purchasedColor;
				break;
			case SkillUpgradeState.NotAvailable:
				background.color = expensiveColor;
				break;
			// An unknown state leaves the background colour unchanged.
			default:
				break;
		}
	}

	public void OnPurchase() {
		Debug.Log("On purchase");
		// A literal string; the next UpdateAvailability call replaces it with the localized label.
		costText.text = "Active";
		highlight.enabled = false;
		buttonImage.enabled = false;
		state = SkillUpgradeState.Purchased;
		UpdateColor();

		animator.SetTrigger("Purchased");
		UIManager.PlayConfirmSound();
    }
}
