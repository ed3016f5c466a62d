/*
 * Floats an interaction prompt above a target in world space, showing a verb and the player's
 * button sprite. The mouse player can click the prompt to act as if confirm had been pressed.
 * Initialize must run before Update can position it, and ShowWindow relies on Start having found
 * the CanvasGroup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pairs a verb with its sprite; marked serializable so it can be edited in the inspector.
/// </summary>
[Serializable]
public class ButtonData
{
	public string verb;

	public Sprite sprite;
}

public class InteractPanel : MonoBehaviour
{
	public Transform target;

	private int playerNumber;

	public Text verbText;

	public Image buttonImage;

	public Image bg, arrow;

	public Color textEnabledColor, textDisabledColor;
	public Color enabledColor = Color.white, disabledColor = Color.grey;

	public bool display = true;

	private string verb;

	public ButtonSpriteSwapper bss;

	private RectTransform rect;

	private CanvasGroup canvasGroup;

	private void Start()
	{
		this.canvasGroup = base.GetComponent<CanvasGroup>();
	}

	public void Initialize(Transform target, int playerNumber)
	{
		this.target = target;
		this.playerNumber = playerNumber;
		this.rect = base.GetComponent<RectTransform>();
	}

	public void ShowWindow(string verb, bool isAvailable = true)
	{
		if (!display)
			return;

		this.bss.playerSlot = this.playerNumber - 1;
		this.bss.SpriteSwap();
		this.canvasGroup.alpha = 1f;
		this.canvasGroup.blocksRaycasts = true;
		this.verbText.text = verb;

		base.gameObject.SetActive(true);

		if(isAvailable)
		{
			buttonImage.color = bg.color = arrow.color = enabledColor;
			verbText.color = textEnabledColor;
		}
		else
		{
			buttonImage.color = bg.color = arrow.color = disabledColor;
			verbText.color = textDisabledColor;
		}
	}

	public void CloseWindow()
	{
		// Hides by alpha and raycast blocking and leaves the object active, whereas ShowWindow
		// also activates it.
		this.canvasGroup.alpha = 0f;
		this.canvasGroup.blocksRaycasts = false;
	}

	private void Update()
	{
		if (target == null)
			return;

		Vector3 vector = Camera.main.WorldToScreenPoint(target.position + new Vector3(0f, 1.3f, 0f));
		// Screen pixels are scaled to a 1920x1080 reference: on a screen 3840 pixels wide, x 2000
		// becomes 1000. The y value is also multiplied by UIManager.YScale.
		float screenRatioX = 1920f / (float)Screen.width;
		float screenRatioY = 1080f / (float)Screen.height;
		vector.x *= screenRatioX;
		vector.y *= screenRatioY * UIManager.YScale;
		this.rect.anchoredPosition = vector;
	}

	public void OnClick()
	{
		if (PlayerManager.MousePlayerNumber == this.playerNumber)
		{
			if (PlayerManager.GetPlayerInSlot(this.playerNumber - 1) != null)
			{
				GameManager.ForceMenuConfirmForPlayerSlot(this.playerNumber - 1);
				PlayerManager.GetPlayerInSlot(this.playerNumber - 1).controls.CheckInteractableObjects();
			}
		}
	}
}
