/*
 * Runs a key-binding screen built from per-player sub-panels. When GameSync exists, ShowWindow
 * opens only the sub-panels for local players; otherwise it opens all of them, and in both cases
 * it selects one. Each Update shows a blocker while any sub-panel is polling, routes menu input,
 * and closes the screen once every sub-panel is hidden. While a sub-panel is being edited it gets
 * all input until OnEditFinished clears its flag. Closing saves Rewired user data and returns to
 * an options panel.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class KeyBindingPanel : BasePanel
{
	[SerializeField]
	private OptionsPanel optionsPanel;
	[SerializeField]
	private OptionsPanel graveyardOptionsPanel;
	[SerializeField]
	private KeybindingPlayerPanel[] keybindingPlayerPanels;
	public GameObject bindingBlocker;
	public KeybindingPlayerPanel kbm_player;
	private int index;

	protected override void Awake()
	{
	}

	public override void ShowWindow()
	{
		if (GameManager.lastLoadedLevel == "Graveyard")
		{
		}
		else
		{
			UIManager.Instance.HideStatPanels();
			UIManager.Instance.ShowStatPanels();
		}
		base.gameObject.SetActive(true);
		for (int i = 0; i < keybindingPlayerPanels.Length; i++)
		{
			// With GameSync present, only slots that hold a local player are shown. If several
			// qualify, the last one keeps the selection.
			if ((bool)GameSync.instance)
			{
				if (PlayerManager.GetPlayerInSlot(i) != null && PlayerManager.GetPlayerInSlot(i).controls.isLocalPlayer)
				{
					keybindingPlayerPanels[i].ShowWindow();
					keybindingPlayerPanels[i].OnSelect();
					systemPlayerIndex = i;
					index = i;
				}
				else
				{
					keybindingPlayerPanels[i].CloseWindow();
				}
			}
			else
			{
				// Without GameSync every sub-panel is shown, and each pass resets the selection to
				// slot 0.
				keybindingPlayerPanels[i].ShowWindow();
				keybindingPlayerPanels[i].OnDeselect();
				systemPlayerIndex = 0;
				index = 0;
				keybindingPlayerPanels[0].OnSelect();
			}
		}
		UIManager.Instance.SetStatPanelsCanvasGroupCollider(false);
	}

	public override void CloseWindow()
	{
		if (GameManager.lastLoadedLevel == "TitleScreen")
		{
			ControllerManager.AllowNewPlayers = false;
		}
		base.CloseWindow();
		UIManager.Instance.SetStatPanelsCanvasGroupCollider(true);
		for (int i = 0; i < ReInput.players.playerCount; i++)
		{
			Debug.Log("Player " + (i + 1) + " has mouse?" + ReInput.players.GetPlayer(i).controllers.hasMouse);
			Debug.Log("Player " + (i + 1) + " mouse map enabled? " + ReInput.players.GetPlayer(i).controllers.maps.GetMap(ControllerType.Mouse, 0, 0, 0).enabled);
		}
		// Saves changed bindings before the sub-panels close.
		if (ReInput.userDataStore != null)
		{
			ReInput.userDataStore.Save();
		}
		for (int j = 0; j < keybindingPlayerPanels.Length; j++)
		{
			keybindingPlayerPanels[j].CloseWindow();
		}
		// Returns to the graveyard options panel when a GraveyardManager exists, otherwise to the
		// general one.
		if (GraveyardManager.Instance != null)
		{
			graveyardOptionsPanel.ShowWindow();
		}
		else
		{
			optionsPanel.ShowWindow();
		}
	}

	private void Update()
	{
		bool anyPolling = false;
		for (int i = 0; i < keybindingPlayerPanels.Length; i++)
		{
			anyPolling |= keybindingPlayerPanels[i].IsPolling;
		}
		bindingBlocker.SetActive(anyPolling);
		UpdateSystemInput();
		// Returns while any sub-panel is still active; otherwise the whole screen closes.
		for (int i = 0; i < keybindingPlayerPanels.Length; i++)
		{
			if (keybindingPlayerPanels[i].gameObject.activeSelf)
			{
				return;
			}
		}
		CloseWindow();
	}

	public override void UpdateSystemInput()
	{
		MenuInput systemMenuInput = GameManager.GetSystemMenuInput();
		for (int i = 0; i < keybindingPlayerPanels.Length; i++)
		{
			// The first sub-panel being edited takes the input alone, and navigation, confirm and
			// cancel are skipped.
			if (!keybindingPlayerPanels[i].isBeingEdited)
			{
				continue;
			}

			keybindingPlayerPanels[i].UpdateSystemInput();
			return;
		}
		if (systemMenuInput.Left || systemMenuInput.Right)
		{
			int newIndex = index;
			keybindingPlayerPanels[newIndex].OnDeselect();
			if (systemMenuInput.Left)
			{
				newIndex--;
			}
			if (systemMenuInput.Right)
			{
				newIndex++;
			}
			// The index is clamped to 0..3, so Right from 3 stays at 3. If the target sub-panel is
			// inactive, the old selection is restored.
			if (newIndex < 0)
			{
				newIndex = 0;
			}
			else if (newIndex >= 3)
			{
				newIndex = 3;
			}
			if (keybindingPlayerPanels[newIndex].gameObject.activeSelf)
			{
				keybindingPlayerPanels[newIndex].OnSelect();
				index = newIndex;
			}
			else
			{
				keybindingPlayerPanels[index].OnSelect();
			}
		}
		base.UpdateSystemInput();
		if (systemMenuInput.Confirm || systemMenuInput.Down)
		{
			keybindingPlayerPanels[index].StartEdit();
		}
		else if (systemMenuInput.Cancel)
		{
			CloseWindow();
		}
	}

	public void OnEditFinished(int playerNumber)
	{
		// playerNumber is 1-based, so player 1 clears element 0.
		keybindingPlayerPanels[playerNumber - 1].isBeingEdited = false;
	}
}
