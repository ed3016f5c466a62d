/*
 * Displays one buff on the HUD. A short-term buff shows a bar that Update refills each frame from
 * the buff's timer and duration. A long-term buff hides the bar and shows its remaining days as
 * text instead, or an infinity sign for a permanent buff. The owning panel wires OnBuffUpdate and
 * OnBuffRemoved to the buff's events.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuffIcon : MonoBehaviour {

    [SerializeField]
    Image iconImage;
    [SerializeField]
    Image durationBar;
    [SerializeField]
    Image durationBackground;
    [SerializeField]
    Text durationText;

    BuffEffect buffEffect;
    LongTermBuffEffect longTermBuffEffect;

    public void InitShortTerm(BuffEffect buffEffect)
    {
        iconImage.sprite = buffEffect.icon;
        this.buffEffect = buffEffect;
        durationBar.enabled = true;
        durationBackground.enabled = true;
        durationText.enabled = false;
    }

    public void InitLongTerm(LongTermBuffEffect buffEffect)
    {
        this.longTermBuffEffect = buffEffect;
        iconImage.sprite = buffEffect.icon;
        durationBar.enabled = false;
        durationBackground.enabled = false;
        UpdateText();
        durationText.enabled = true;
    }

    // Update is called once per frame
    void Update () {
        if (buffEffect != null)
        {
            // Only short-term icons set buffEffect; the fill is timer divided by duration.
            durationBar.fillAmount = buffEffect.timer / buffEffect.duration;
        }
    }

    public void OnBuffRemoved()
    {
		// The Unity null check skips an icon that has already been destroyed when the event fires.
		if (this) {
			GameObject.Destroy(gameObject);
		}
    }

    public void OnBuffUpdate()
    {
        if (this && longTermBuffEffect != null)
        {
            UpdateText();
        }
    }

    void UpdateText()
    {
        if (longTermBuffEffect.isPermanentBuff)
        {
            durationText.text = "∞";
            durationText.fontSize = 24;
        }
        else
        {
            // Half-days are converted to days, so 5 half-days shows "2.5 days".
            durationText.text = (longTermBuffEffect.RemainingHalfDays * .5f).ToString() + " days";
            durationText.fontSize = 14;
        }
    }
}
