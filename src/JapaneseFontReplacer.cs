/*
 * Switches a Text to the Japanese or Chinese font from SettingsManager while that language is
 * active, and otherwise restores the font and style it started with. The switch runs in a
 * coroutine that first waits for SettingsManager to exist. It is rerun on enable, on start and on
 * every localization event, and each run stops the one before it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class JapaneseFontReplacer : MonoBehaviour
{
	private Text text;
	private Font startingFont;
	private FontStyle startingStyle;
	private Coroutine fontRoutine;

	private void Awake()
	{
		// Only the first replacer on the object stays; any later duplicate removes itself.
		if(GetComponent<JapaneseFontReplacer>() != this)
		{
			UnityEngine.Object.Destroy(this);
		}
		text = GetComponent<Text>();
		if(text)
		{
			startingFont = text.font;
			startingStyle = text.fontStyle;
		}
	}

	private void Start()
	{
		LocalizationManager.OnLocalizeEvent += ChangeFont;
		if (fontRoutine != null)
		{
			StopCoroutine(fontRoutine);
		}
		fontRoutine = StartCoroutine(ChangeFontRoutine());
	}

	private void OnEnable()
	{
		ChangeFont();
	}

	public void ChangeFont()
	{
		if (fontRoutine != null)
		{
			StopCoroutine(fontRoutine);
		}
		fontRoutine = StartCoroutine(ChangeFontRoutine());
	}

	private IEnumerator ChangeFontRoutine()
	{
		while (SettingsManager.instance == null)
		{
			yield return null;
		}
		if (text)
		{
			string language = LocalizationManager.CurrentLanguageCode;

			if (language == "ja")
			{
				text.font = SettingsManager.instance.japanFont;
				text.fontStyle = FontStyle.Normal;
			}
			else if (language == "zh")
			{
				text.font = SettingsManager.instance.chineseFont;
				text.fontStyle = FontStyle.Normal;
			}
			else if (LocalizationManager.CurrentLanguageCode != "ja" && LocalizationManager.CurrentLanguageCode != "zh")
			{
				// Fonts are compared by name, so a font with a matching name is left in place.
				if (startingFont != null && startingFont.name != text.font.name)
				{
					text.font = startingFont;
					text.fontStyle = startingStyle;
				}
			}
		}
	}

	private void OnDestroy()
	{
		I2.Loc.LocalizationManager.OnLocalizeEvent -= ChangeFont;
	}
}
