// One save slot on the load-game screen: empty ("new game") or a summary of the saved party, with a join prompt per
// hero row while players pick their controllers.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// isUsed tells a saved slot from an empty one, and PlayerCount gives the saved party size.
/// </summary>
public class SaveSlot : MonoBehaviour
{
	public bool isUsed;
	public Animator animator;
	public GameObject emptyLabel;
	public Text locationText;
	public Text dateText;
	public List<Text> playerNameTexts = new List<Text>();
	public List<GameObject> joinPrompts = new List<GameObject>();

	int playerCount;

	public int PlayerCount { get { return playerCount; } }

	void Awake()
	{
		if (animator == null)
			animator = GetComponent<Animator>();
	}

	/// <summary>
	/// Out-of-range rows and missing prompt objects are ignored.
	/// </summary>
	public void SetJoinPromptVisible(int row, bool visible)
	{
		if (row >= 0 && row < joinPrompts.Count && joinPrompts[row] != null)
			joinPrompts[row].SetActive(visible);
	}

	/// <summary>
	/// Blanks every text and hides every join prompt.
	/// </summary>
	public void InitEmptySlot()
	{
		isUsed = false;
		playerCount = 0;
		if (emptyLabel != null)
			emptyLabel.SetActive(true);
		if (locationText != null)
			locationText.text = "";
		if (dateText != null)
			dateText.text = "";
		for (int i = 0; i < playerNameTexts.Count; i++)
			if (playerNameTexts[i] != null)
				playerNameTexts[i].text = "";
		for (int i = 0; i < joinPrompts.Count; i++)
			SetJoinPromptVisible(i, false);
	}

	/// <summary>
	/// Unlike InitEmptySlot, this leaves join prompts as they were. PlayerCount counts every saved
	/// hero even when there are fewer name rows. With four rows and two heroes, rows 2 and 3 are
	/// blanked.
	/// </summary>
	public void Init(GameSaveData data)
	{
		isUsed = true;
		playerCount = data.psds.Count;
		if (emptyLabel != null)
			emptyLabel.SetActive(false);
		if (locationText != null)
			locationText.text = data.locationName;
		if (dateText != null)
			dateText.text = data.dateTime;
		for (int i = 0; i < playerNameTexts.Count; i++)
			if (playerNameTexts[i] != null)
				playerNameTexts[i].text = i < data.psds.Count ? data.psds[i].playerName : "";
	}
}
