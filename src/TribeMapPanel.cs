/*
 * Rebuilds the tribe map from TribeData's map prefab on each Initialize. It copies each plot's
 * availability, visible structure, popups and multi-select flag onto the matching TribeUIPlot. The
 * four arrays are per player slot, indexed by player number minus one, and each present player's
 * icon starts on the default plot.
 */
using UnityEngine;


public class TribeMapPanel : MonoBehaviour
{
	public TribeMap tribeMap;

	public PlayerIcon[] playerIcons = new PlayerIcon[4];

	public TribeUIPlot[] playerPlots = new TribeUIPlot[4];
	public TribeUIPlot[] playerSelectedPlots = new TribeUIPlot[4];

	public void Initialize(TribeData td)
	{
		// The previous map is destroyed first, so only one map instance stays under this panel.
		if (tribeMap != null)
		{
			Destroy(tribeMap.gameObject);
		}

		GameObject instance = Instantiate(td.tribeMap);
		// SetParent with false keeps the prefab's local layout instead of its world position.
		instance.transform.SetParent(transform, false);

		tribeMap = instance.GetComponent<TribeMap>();

        // td.plots and tribeMap.uiPlots are matched by index, so uiPlots needs at least as many
        // entries as td.plots.
        for (int i = 0; i < td.plots.Count; i++)
		{
			int structureIndex = td.plots[i].chosenStructure;

            if (td.plots[i].isAvailable)
            {
                tribeMap.uiPlots[i].Enabled = true;
                tribeMap.uiPlots[i].isSelectable = true;
            }
            else
            {
                tribeMap.uiPlots[i].Enabled = false;
                tribeMap.uiPlots[i].isSelectable = false;
            }

			for (int j = 0; j < tribeMap.uiPlots[i].structures.Length; j++)
			{
				// Only the chosen structure is shown, and only on an available plot, but every
				// structure's popup gets its text.
				tribeMap.uiPlots[i].structures[j].gameObject.SetActive(td.plots[i].isAvailable && j == structureIndex);
				tribeMap.uiPlots[i].popUps[j].UpdateText(td.plots[i].structures[j].action.actionName, td.plots[i].structures[j].structureName, "");

				if (j == structureIndex)
				{
					tribeMap.uiPlots[i].enabledObject = tribeMap.uiPlots[i].structures[j];
					tribeMap.uiPlots[i].enabledPopUp = tribeMap.uiPlots[i].popUps[j];
				}
			}
            
            tribeMap.uiPlots[i].allowMultiSelect = td.plots[i].structures[structureIndex].action.allowMultipleSelection;
        }

        // Slot i holds player number i + 1, which is why ShowPlayerIcon receives i + 1.
        for (int i = 0; i < playerIcons.Length; i++)
        {
            PlayerData player = PlayerManager.GetPlayerInSlot(i);
            if (player != null)
            {
				playerIcons[i].Initialize(player.uiAnimator);
                playerPlots[i] = tribeMap.defaultPlot;
                tribeMap.defaultPlot.enabledPopUp.gameObject.SetActive(true);
                playerSelectedPlots[i] = null;
                ShowPlayerIcon(i + 1, false);
            }
			else
			{
				playerIcons[i].HidePlayerIcon();
			}
        }
    }

	public void UpdateInput(int playerNumber)
	{

	}

	public void ShowPlayerIcon(int playerNumber, bool isInside)
	{
		if (isInside)
		{
			playerIcons[playerNumber - 1].ShowPlayerIcon(playerNumber, playerPlots[playerNumber - 1].transform, "TribeManagementSit");
        }
		else
		{
			playerIcons[playerNumber - 1].ShowPlayerIcon(playerNumber, playerPlots[playerNumber - 1].transform, "TribeManagementIdle");
        }
	}

	/// <summary>
	/// structureIndex here indexes enabledUIPlots, the enabled subset TribeMap builds in OnEnable,
	/// not uiPlots.
	/// </summary>
	public void ShowPlayerIcon(int playerNumber, int structureIndex, bool isInside)
	{
		if (isInside)
		{
			playerIcons[playerNumber - 1].ShowPlayerIcon(playerNumber, tribeMap.enabledUIPlots[structureIndex].enabledObject.transform, "TribeManagementSit");
        }
		else
		{
			playerIcons[playerNumber - 1].ShowPlayerIcon(playerNumber, tribeMap.enabledUIPlots[structureIndex].enabledObject.transform, "TribeManagementIdle");
        }
	}
}
