/*
 * Builds each player's upgrade shop column when the shop is shown, and closes the shop once every
 * player has readied. ShowWindow seeds a System.Random with the adventure map seed, so the same
 * seed gives the same picks in the same slot order. For each occupied slot it gathers the
 * shopkeeper's fixed upgrades for that class, tops the list up with random class upgrades, fills
 * the slot widgets and then calls the player panel's Init. UpdateInput forwards input to one panel
 * and then runs the ready check. Only the server or an offline game closes the shop, and the
 * server also calls NetworkShopClose.
 */
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillUpgradePanel : BasePanel {
    public UpgradeShopkeeperData shopkeeperData;
	public UpgradeShopkeeperData defaultShopkeeperData;

	public List<SkillUpgradePlayerPanel> upgradeTreePanels = new List<SkillUpgradePlayerPanel>();

	public override void ShowWindow() {
        // One generator is shared by all slots in order, so the upgrades a player draws depend on
        // how many draws the earlier slots used.
        System.Random rand = new System.Random(WorldMapManager.adventureMapSeed);

        gameObject.SetActive(true);

		for (int i = 0; i < upgradeTreePanels.Count; i++) {
			// If a player exists on the slot, display all the upgrades available for that class.
			PlayerData pData = PlayerManager.GetPlayerInSlot(i);
			// An empty slot falls to the else branch, which hides that panel and its money
			// display.
			if (pData != null) {
				List<UpgradeShopData> availableUpgrades = new List<UpgradeShopData>();
				
				// Loop through all the fixed upgrades in the list to add to the list.
                foreach (UpgradeShopData item in shopkeeperData.fixedUpgrades) {
                    // Fixed upgrades for the class are always added, even past itemCount; if they
                    // reach itemCount, no random upgrades follow.
                    if (item.basicSkillInfo.playerClass == pData.playerClass) {
                        availableUpgrades.Add(item);
                    }
                }

				//Prefer adding a tier 1 upgrade when selecting random items if player doesn't have one yet
				bool addedTier1 = false;
                // Holds the class's tier-1 upgrades. Only the first random draw comes from this
                // list, and only when it is not empty.
                List<UpgradeShopData> tier1Upgrades = pData.playerClassData.upgrades.FindAll(u => u.tier == 1);

                // Fill out the rest of the list with upgrades according to the count set in the shopkeeper data.
                while (pData.playerClassData.upgrades.Count > 0 && availableUpgrades.Count < shopkeeperData.itemCount && pData.playerClassData.upgrades.Exists(u => !availableUpgrades.Contains(u))) {
					UpgradeShopData random;
					// If the tier-1 pick is already among the fixed items, Contains drops it, and
					// no further tier-1 preference is given.
					if(tier1Upgrades.Count > 0 && !addedTier1) {
                        random = tier1Upgrades[rand.Next(0, tier1Upgrades.Count)];
						tier1Upgrades.Remove(random);
						addedTier1 = true;
					}
					else {
                        random = pData.playerClassData.upgrades[rand.Next(0, pData.playerClassData.upgrades.Count)];
					}
					if (!availableUpgrades.Contains(random)) {
						availableUpgrades.Add(random);
					}
                }

				// Update the slots with the given items.
				for (int j = 0; j < upgradeTreePanels[i].slots.Count; j++) {
					// Slots past the number of upgrades are hidden. Upgrades past the number of
					// slots get no widget but are still passed to Init.
					if (availableUpgrades.Count > 0 && j < availableUpgrades.Count) {
                        upgradeTreePanels[i].slots[j].AssignData(pData, availableUpgrades[j]);
						upgradeTreePanels[i].slots[j].gameObject.SetActive(true);
					} else {
						upgradeTreePanels[i].slots[j].gameObject.SetActive(false);
					}
				}
                // Init comes after the slots are assigned because it selects slot 0 and reads that
                // slot's position and data.
                upgradeTreePanels[i].Init(pData, availableUpgrades);
                upgradeTreePanels[i].gameObject.SetActive(true);
            } else {
                // Hides the money text's parent object, not just the text.
                upgradeTreePanels[i].moneyText.transform.parent.gameObject.SetActive(false);
                upgradeTreePanels[i].gameObject.SetActive(false);
            }
		}
	}

    /// <summary>
    /// Indexes panels by playerNumber - 1, so player numbers must run from 1 up to the panel count.
    /// It returns at the first panel that is not ready.
    /// </summary>
    void CheckIfAllPanelsReady()
    {
        foreach (PlayerData pData in PlayerManager.Players)
        {
            SkillUpgradePlayerPanel panel = upgradeTreePanels[pData.playerNumber - 1];
            if (!panel.isReady)
            {
                return;
            }
        }

        // Clients skip the close here. The server closes locally first and then calls
        // NetworkShopClose.
        if (GameSync.IsServerOrOffline())
        {
            InternalCloseShopPanel();

            if (GameSync.IsServer())
            {
                GameSync.instance.localPlayerObj.NetworkShopClose();
            }
        }
    }

    /// <summary>
    /// Static, so it can close the shop without a panel instance.
    /// </summary>
    public static void InternalCloseShopPanel()
    {
        Debug.Log("CloseShopPanel");
        UIManager.CloseUpgradeShopPanel();
    }

    #region input
    public override void UpdateInput(int playerNumber, Player player) {
		// playerNumber is 1-based. Numbers above the panel count forward nothing, but the ready
		// check below still runs on every call.
		if (playerNumber <= upgradeTreePanels.Count) {
			upgradeTreePanels[playerNumber-1].UpdateInput(playerNumber, player);
        }

        CheckIfAllPanelsReady();
    }
    #endregion
}
