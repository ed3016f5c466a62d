/*
 * Switches a button prompt image between a controller sprite and a keyboard sprite, depending on
 * whether the player slot has a joystick. It checks on enable and then every tenth frame. In
 * keyboard mode, an optional key label can be shown over the image, and the image is hidden when
 * the chosen sprite is null.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSpriteSwapper : MonoBehaviour
{
    public Sprite xboxSprite;
    public Sprite ps4Sprite;
    public Sprite keyboardSprite;

    public bool useEmptyKeyboardImage;
    public Text keyText;
    public int playerSlot;

    protected Image image;

    /// <summary>
    /// Always returns xboxSprite for any joystick.
    /// </summary>
    protected Sprite ConsoleSprite { get { return xboxSprite; } }

    // Use this for initialization
    void Awake ()
    {
        image = GetComponent<Image>();

        if (keyText == null)
        {
            // Falls back to the first Text found on this object or its children when none is
            // assigned.
            keyText = GetComponentInChildren<Text>();
        }

        if (!enabled) return;
    }

    void OnEnable()
    {
        // Stops any coroutines on this behaviour before the sprite is refreshed at once, so the
        // prompt is correct the moment it shows.
        StopAllCoroutines();
        SpriteSwap();
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Polling every tenth frame keeps the prompt current if a controller is connected or
        // removed, without checking every frame.
        if(Time.frameCount % 10 == 0)
        {
            SpriteSwap();
        }
    }

    /// <summary>
    /// SetImageSprite re-enables the image before the null-sprite check, so an image hidden earlier
    /// comes back when a sprite becomes available.
    /// </summary>
    public virtual void SpriteSwap()
    {
        if (image == null)
            image = GetComponent<Image>();

        if (ControllerManager.PlayerSlotHasJoystick(playerSlot))
        {
            SetImageSprite(ConsoleSprite);
            SetKeyTextEnabled(false);
        }
        else
        {
            SetImageSprite(keyboardSprite);
            // On keyboard, the key label is shown only when useEmptyKeyboardImage is set.
            SetKeyTextEnabled(useEmptyKeyboardImage);
        }

        if(image && image.sprite == null)
        {
            image.enabled = false;
        }
    }

    protected void SetImageSprite(Sprite sprite)
    {
        if(image != null)
        {
            image.enabled = true;
            image.sprite = sprite;
        }
    }

    protected void SetKeyTextEnabled(bool newEnabled)
    {
        if (keyText != null)
        {
            keyText.enabled = newEnabled;
        }
    }
}
