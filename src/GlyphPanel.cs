/*
 * Shows an overlay that limits input to menus and closes itself after five seconds, at which point
 * it restores full input and clears the overlay slot; it ignores player input.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class GlyphPanel : BasePanel
{
	private bool[] confirmedPlayers;

	public override void ShowWindow()
	{
		base.gameObject.SetActive(true);
		UIManager.Instance.OverlayPanel = this;
		this.confirmedPlayers = new bool[PlayerManager.PlayerCount];
		PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);
		base.Invoke("CloseWindow", 5f);
	}

	public override void CloseWindow()
	{
		base.gameObject.SetActive(false);
		PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
		UIManager.Instance.OverlayPanel = null;
	}

	public override void UpdateInput(int playerNumber, Player player)
	{
	}
}
