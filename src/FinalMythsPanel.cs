/*
 * Presents one player's final myth. ShowMyth fills in the portrait, constellation and localized
 * title and resets the scroll, then waits for the new-constellation animation before showing the
 * myth panel. Input comes from that player's slot, or from system input once an online game is
 * over; it goes to the swap panel if that is open, and otherwise scrolls or confirms the myth.
 * Confirming either opens the constellation swap panel, when a saved flag for this constellation
 * exists, or finishes the myth and reports the FinalMyth event as done.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FinalMythsPanel : BasePanel
{
	[SerializeField]
	private GameObject mythPanel;

	[SerializeField]
	private Text text;

	private RectTransform textRect;

	[SerializeField]
	private Text playerNameText;

	[SerializeField]
	private Image portrait;

	[SerializeField]
	private Image constellation;

	[SerializeField]
	private ConstellationSwapPanel csp;

	[SerializeField]
	private ButtonSpriteSwapper buttonSprite;

	private PlayerData pData;

	private MetaFlag flag;

	private ConstellationData cd;

	private float scrollOffset;

	private float scrollVelocity;

	/// <summary>
	/// Scroll limits for the text's anchored y: minY is the starting position, and maxY is replaced
	/// by the text height in ShowMyth.
	/// </summary>
	private float minY = 187f;

	private float maxY = 500f;

	public void ShowMyth(PlayerData pData, ConstellationData cd, string mythText)
	{
		this.cd = cd;
		this.pData = pData;
		if (this.pData.controls != null)
		{
			this.pData.controls.gameObject.SetActive(true);
		}
		this.portrait.sprite = pData.portrait;
		this.portrait.SetNativeSize();
		this.constellation.sprite = cd.constellationSprite;
		string text = I2.Loc.ScriptLocalization.Get("Constellation/" + cd.flag.ToString() + "_name", false);
		if (!string.IsNullOrEmpty(text))
		{
			// The title is joined to the player name per language. Russian puts it after the name
			// and a comma, and Japanese puts it first followed by の. Other languages append it
			// with its first letter lowered, so a title "Brave" yields "Name brave".
			if (I2.Loc.LocalizationManager.CurrentLanguageCode == "ru")
			{
				text = ", " + text;
				this.playerNameText.text = pData.playerName + text;
			}
			else if (I2.Loc.LocalizationManager.CurrentLanguageCode == "ja")
			{
				text += "の";
				this.playerNameText.text = text + pData.playerName;
			}
			else
			{
				if (char.IsUpper(text[0]))
				{
					text = Char.ToLower(text[0]) + text.Substring(1);
					Debug.Log(text);
				}
				this.playerNameText.text = pData.playerName + " " + text;
			}
		}
		this.text.text = mythText;
		int multiplier = this.text.text.Length/36 + 4;

		Debug.Log("Multiplier: " + multiplier);


		// The text rect's height becomes the scroll limit, so longer myths can scroll further.
		this.maxY = this.text.GetComponent<RectTransform>().rect.height;
		this.textRect = this.text.GetComponent<RectTransform>();
		base.gameObject.SetActive(true);
		this.scrollOffset = this.minY;
		this.scrollVelocity = 0f;
		this.textRect.anchoredPosition = new Vector2(this.textRect.anchoredPosition.x, this.scrollOffset);
		if (this.buttonSprite)
		{
			this.buttonSprite.playerSlot = pData.playerNumber - 1;
		}
		this.flag = cd.flag;

		base.StartCoroutine("DelayedShowMyth");
	}

	private IEnumerator DelayedShowMyth()
	{
		Debug.Log("DelayedShowMyth");
		yield return GraveyardManager.ShowNewConstellationAnimation(this.cd.flag);
		this.mythPanel.SetActive(true);
		yield break;
	}

	public override void UpdateInput(int playerNumber, Player player)
	{
		// Once an online game is over, per-player input is ignored here and UpdateSystemInput
		// drives the panel instead, so only one source acts at a time.
		if (GameManager.Instance.isOnlineGameOver)
		{
			return;
		}
		if (playerNumber != this.pData.playerNumber)
		{
			return;
		}
		MenuInput playerSlotMenuInput = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);
		this.UpdateInputInternal(playerSlotMenuInput);
	}

	public override void UpdateSystemInput()
	{
		if (!GameManager.Instance.isOnlineGameOver)
		{
			return;
		}
		MenuInput systemMenuInput = GameManager.GetSystemMenuInput();
		this.UpdateInputInternal(systemMenuInput);
	}

	public void UpdateInputInternal(MenuInput input)
	{
		if (this.csp.gameObject.activeSelf)
		{
			this.csp.UpdateMenuInput(input);
		}
		else if (this.mythPanel.activeSelf)
		{
			if (input.Confirm)
			{
				this.OnConfirmPressed();
			}
			else if (input.Up || input.Down)
			{
				// Up maps to +1 and Down to -1; holding both gives 0.
				this.Scroll(((!input.Up) ? 0 : 1) + ((!input.Down) ? 0 : -1));
			}
		}
	}

	protected override void Update()
	{
		base.Update();
		this.UpdateSystemInput();
		Vector2 vector = this.textRect.anchoredPosition;
		vector.y = BasePanel.SmoothScroll(vector.y, this.scrollOffset, ref this.scrollVelocity);
		this.textRect.anchoredPosition = vector;
	}

	private void Scroll(float y)
	{
		// The value is negated, so Up lowers the offset; the result is kept within minY..maxY.
		this.scrollOffset = Mathf.Clamp(this.scrollOffset + -y * ScrollSpeed, this.minY, this.maxY);
	}

	public void OnConfirmPressed()
	{
		// When the save already holds this constellation's flag, the swap panel opens with the
		// combined and save-file constellation data instead of finishing straight away.
		if (SaveManager.Instance.msd.metaEventFlags.ContainsKey(this.flag.ToString()))
		{
			this.csp.ShowWindow(this.cd, SaveManager.Instance.combinedMetaSaveData.constellationData[this.flag], SaveManager.Instance.msd.constellationData[this.flag]);
			this.mythPanel.SetActive(false);
			Debug.Log("There's a preexisting flag!");
		}
		else
		{
			this.OnCurrentMythFinished(true);
		}
	}

	public void OnCurrentMythFinished(bool useNewMyth = true)
	{
		this.mythPanel.SetActive(false);
		if (this.csp.gameObject.activeSelf)
		{
			this.csp.CloseWindow();
		}
		// With useNewMyth false, the save-file data for this flag is copied over the combined
		// data.
		if (!useNewMyth)
		{
			SaveManager.Instance.combinedMetaSaveData.constellationData[this.flag] = SaveManager.Instance.msd.constellationData[this.flag];
		}
		EventManager.OnNormalEventFinished(EventDataType.FinalMyth);
	}
}
