/*
 * Handles I2 Localization's modify-localization callback by replacing the {PLAYER_COLOR}
 * placeholder in the main translation with the translated "Color/Red" term, skipping empty
 * translations.
 */
using UnityEngine;

namespace I2.Loc
{
	public class CallbackNotification : MonoBehaviour 
	{
		public void OnModifyLocalization()
		{
			if (string.IsNullOrEmpty(Localize.MainTranslation))
				return;

            // Replace placeholders for dynamic terms.
            string term = LocalizationManager.GetTermTranslation("Color/Red", false);
            Localize.MainTranslation = Localize.MainTranslation.Replace("{PLAYER_COLOR}", term);
        }
    }
}
