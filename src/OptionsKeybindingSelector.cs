// One rebindable action row of the key-binding panel: the action's label and the key or button bound to it, shown as a
// glyph when there is one for the device, else as text.
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class OptionsKeybindingSelector : AnimatedButton
{
	public string action;
	public Text labelText;
	public Text keyText;
	public Image keyImage;
	public GameObject pollingIndicator;

	public string nameText
	{
		get { return labelText != null ? labelText.text : ""; }
		set { if (labelText != null) labelText.text = value; }
	}

	/// <summary>
	/// Finds the glyph by matching key against buttonName in the list for the device: PS4 or Xbox
	/// for a joystick, the keyboard list for any other controller type. With a glyph the image
	/// shows and the text is blanked; without one, or without a ResourceLoader instance, the image
	/// hides and the raw key text shows.
	/// </summary>
	public void UpdateOptions(ControllerType controllerType, KeyBindType keyBindType, string key, string label, bool isPS4)
	{
		nameText = label;
		Sprite glyph = null;
		RemappableButtonData data = ResourceLoader.HasInstance ? ResourceLoader.Instance.remappableButtonData : null;
		if (data != null)
		{
			var pairs = controllerType == ControllerType.Joystick ? (isPS4 ? data.ps4ButtonData : data.xboxButtonData) : data.keyboardButtonData;
			RemappableButtonPair pair = pairs.Find(p => p.buttonName == key);
			if (pair != null)
				glyph = pair.sprite;
		}
		if (keyImage != null)
		{
			keyImage.sprite = glyph;
			keyImage.enabled = glyph != null;
		}
		if (keyText != null)
			keyText.text = glyph != null ? "" : key;
	}

	public void OnPollingStart()
	{
		if (pollingIndicator != null)
			pollingIndicator.SetActive(true);
		if (keyText != null)
			keyText.text = "...";
		if (keyImage != null)
			keyImage.enabled = false;
	}

	public void OnPollingEnd()
	{
		if (pollingIndicator != null)
			pollingIndicator.SetActive(false);
		// Only the "..." placeholder set by OnPollingStart is cleared, so a key name written while
		// polling stays.
		if (keyText != null && keyText.text == "...")
			keyText.text = "";
	}

	/// <summary>
	/// Hides the glyph and blanks the text, leaving the row with no key shown.
	/// </summary>
	public void ClearSprite()
	{
		if (keyImage != null)
		{
			keyImage.sprite = null;
			keyImage.enabled = false;
		}
		if (keyText != null)
			keyText.text = "";
	}
}
