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
		if (ReInput.userDataStore != null)
		{
			ReInput.userDataStore.Save();
		}
		for (int j = 0; j < keybindingPlayerPanels.Length; j++)
		{
			keybindingPlayerPanels[j].CloseWindow();
		}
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
		bool flag = false;
		for (int i = 0; i < keybindingPlayerPanels.Length; i++)
		{
			flag |= keybindingPlayerPanels[i].IsPolling;
		}
		bindingBlocker.SetActive(flag);
		UpdateSystemInput();
		for (int num = 0; num < keybindingPlayerPanels.Length; num++)
		{
			if (keybindingPlayerPanels[num].gameObject.activeSelf)
			{
				return;
			}
		}
		CloseWindow();
	}

	public override void UpdateSystemInput()
	{
		MenuInput systemMenuInput = GameManager.GetSystemMenuInput();
		for (int num = 0; num < keybindingPlayerPanels.Length; num++)
		{
			if (!keybindingPlayerPanels[num].isBeingEdited)
			{
				continue;
			}

			keybindingPlayerPanels[num].UpdateSystemInput();
			return;
		}
		if (systemMenuInput.Left || systemMenuInput.Right)
		{
			int num2 = index;
			keybindingPlayerPanels[num2].OnDeselect();
			if (systemMenuInput.Left)
			{
				num2--;
			}
			if (systemMenuInput.Right)
			{
				num2++;
			}
			if (num2 < 0)
			{
				num2 = 0;
			}
			else if (num2 >= 3)
			{
				num2 = 3;
			}
			if (keybindingPlayerPanels[num2].gameObject.activeSelf)
			{
				keybindingPlayerPanels[num2].OnSelect();
				index = num2;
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
		keybindingPlayerPanels[playerNumber - 1].isBeingEdited = false;
	}
}
