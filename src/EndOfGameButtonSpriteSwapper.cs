/*
 * Chooses an end-of-game prompt sprite from one static flag that all instances share. A joystick
 * player gets the console sprite with key text off; otherwise the keyboard sprite is used, with
 * key text following useEmptyKeyboardImage.
 */
using UnityEngine;

public class EndOfGameButtonSpriteSwapper : ButtonSpriteSwapper
{
	public static bool isLocalPlayerUsingJoystick;
	public override void SpriteSwap()
	{
		if (this.image == null)
		{
			this.image = base.GetComponent<UnityEngine.UI.Image>();
		}
		if (EndOfGameButtonSpriteSwapper.isLocalPlayerUsingJoystick)
		{
			this.SetImageSprite(this.ConsoleSprite);
			this.SetKeyTextEnabled(false);
		}
		else
		{
			this.SetImageSprite(this.keyboardSprite);
			this.SetKeyTextEnabled(this.useEmptyKeyboardImage);
		}
		if (this.image && this.image.sprite == null)
		{
			this.image.enabled = false;
		}
	}
}
