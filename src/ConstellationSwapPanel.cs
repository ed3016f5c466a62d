// Offered when a constellation already holds a myth: shows the kept myth beside the new one and lets the player choose
// which stays; the choice goes back to the FinalMythsPanel.
using UnityEngine;
using UnityEngine.UI;

public class ConstellationSwapPanel : MonoBehaviour
{
	public FinalMythsPanel mythsPanel;
	public Text titleText;
	public Text oldMythText;
	public Text newMythText;
	public Text oldHeroText;
	public Text newHeroText;
	public Animator oldMythAnimator;
	public Animator newMythAnimator;

	/// <summary>
	/// True while the new myth is highlighted; this is the choice Confirm reports to the myths
	/// panel.
	/// </summary>
	bool chooseNew = true;
	/// <summary>
	/// Frame the panel opened on; input on that frame is ignored so the press that opened it does
	/// not also make the choice.
	/// </summary>
	int openedFrame;

	/// <summary>
	/// Missing kept or current data leaves that side's texts empty; the new myth always starts
	/// selected.
	/// </summary>
	public void ShowWindow(ConstellationData cd, MetaSaveData.ConstellationData kept, MetaSaveData.ConstellationData current)
	{
		gameObject.SetActive(true);
		openedFrame = Time.frameCount;
		if (mythsPanel == null)
			mythsPanel = GetComponentInParent<FinalMythsPanel>();
		if (titleText != null)
			titleText.text = I2.Loc.ScriptLocalization.Get("Constellation/" + cd.flag + "_name");
		if (oldMythText != null)
			oldMythText.text = kept != null ? kept.mythText : "";
		if (newMythText != null)
			newMythText.text = current != null ? current.mythText : "";
		if (oldHeroText != null)
			oldHeroText.text = kept != null ? kept.playerName : "";
		if (newHeroText != null)
			newHeroText.text = current != null ? current.playerName : "";
		Select(true);
	}

	void Select(bool newMyth)
	{
		chooseNew = newMyth;
		if (oldMythAnimator != null)
			oldMythAnimator.SetBool("Highlighted", !newMyth);
		if (newMythAnimator != null)
			newMythAnimator.SetBool("Highlighted", newMyth);
	}

	public void UpdateMenuInput(MenuInput input)
	{
		if (Time.frameCount == openedFrame)
			return;
		if (input.Left || input.Right)
		{
			// Right selects the new myth and Left the kept one; with both held, Right wins.
			Select(input.Right);
			UIManager.PlayScrollSound();
		}
		else if (input.Confirm)
		{
			UIManager.PlayConfirmSound();
			// Confirm hands the choice to the FinalMythsPanel; without one the panel only closes
			// and the choice goes nowhere.
			if (mythsPanel != null)
				mythsPanel.OnCurrentMythFinished(chooseNew);
			else
				CloseWindow();
		}
	}

	public void CloseWindow()
	{
		gameObject.SetActive(false);
	}
}
