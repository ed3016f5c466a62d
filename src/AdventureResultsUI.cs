// One player's card on the end-of-adventure results screen: the award won and the run's counts; the player confirms
// to mark themselves ready, and the screen moves on when every card is ready.
using UnityEngine;
using UnityEngine.UI;

public class AdventureResultsUI : MonoBehaviour
{
	public bool showing;
	public bool ready;
	public Animator animator;
	public Text playerNameText;
	public Text awardText;
	public Text killsText;
	public Text deathsText;
	public Text opalsText;
	public Text revivesText;
	public GameObject readyMarker;

	/// <summary>
	/// Falls back to an Animator on the same object when none is assigned in the Inspector.
	/// </summary>
	protected virtual void Awake()
	{
		if (animator == null)
			animator = GetComponent<Animator>();
	}

	/// <summary>
	/// Puts the card back to its blank state: not ready or showing, ready marker off, texts empty
	/// and every count at zero.
	/// </summary>
	public void ResetStartValues()
	{
		ready = false;
		showing = false;
		if (readyMarker != null)
			readyMarker.SetActive(false);
		SetText(playerNameText, "");
		SetText(awardText, "");
		SetText(killsText, "0");
		SetText(deathsText, "0");
		SetText(opalsText, "0");
		SetText(revivesText, "0");
	}

	public void UpdateResults(PlayerData pData)
	{
		if (pData == null)
			return;
		SetText(playerNameText, pData.playerName);
		// A selected award wins; otherwise the last entry of awardsWon is shown, and with neither
		// the award text stays empty.
		AdventureAward award = pData.selectedAward;
		if (award == null && pData.awardsWon.Count > 0)
			award = pData.awardsWon[pData.awardsWon.Count - 1];
		SetText(awardText, award != null ? award.title : "");
		// trackingInfo must be set here; only pData itself is checked for null above.
		SetText(killsText, pData.trackingInfo.kills.ToString());
		SetText(deathsText, pData.trackingInfo.deaths.ToString());
		SetText(opalsText, pData.trackingInfo.opalsCollected.ToString());
		SetText(revivesText, pData.trackingInfo.revivedOther.ToString());
	}

	public void ShowResults()
	{
		showing = true;
		gameObject.SetActive(true);
		if (animator != null)
			animator.SetBool("Visible", true);
	}

	/// <summary>
	/// Hiding also clears ready, so a card shown again starts unconfirmed.
	/// </summary>
	public void HideResults()
	{
		showing = false;
		ready = false;
		if (animator != null)
			animator.SetBool("Visible", false);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// ready is set before UIManager.CheckResultsAllReady runs, so this card already counts as
	/// ready in that check.
	/// </summary>
	public void PlayReadyAnimation()
	{
		ready = true;
		if (readyMarker != null)
			readyMarker.SetActive(true);
		if (animator != null)
			animator.SetBool("Ready", true);
		UIManager.PlayConfirmSound();
		UIManager.CheckResultsAllReady();
	}

	/// <summary>
	/// Unreadying plays the cancel sound but does not run the all-ready check.
	/// </summary>
	public void PlayUnreadyAnimation()
	{
		ready = false;
		if (readyMarker != null)
			readyMarker.SetActive(false);
		if (animator != null)
			animator.SetBool("Ready", false);
		UIManager.PlayCancelSound();
	}

	static void SetText(Text text, string value)
	{
		if (text != null)
			text.text = value;
	}
}
