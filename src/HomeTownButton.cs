/*
 * Shows a home-town button as locked or unlocked from the town's meta flag each time it is
 * enabled; the None town is always unlocked and has its flag written. Locked buttons have their
 * AnimatedButton and Animator turned off, their banner and description hidden, and their name
 * replaced with a localized label.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class HomeTownButton : MonoBehaviour
{
    public HomeTown homeTown;
    public bool unlocked = false;
    public Image BG_banner;
    public Text descriptionText;
    public Image villageImage;
    public Image villageImageBG;
    public Text villageName;
    public Color lockedTextColor;

    private string org_villageName;
    private Color unlockedTextColor;

    public void OnEnable()
    {
        unlocked = EventFlagManager.GetMetaFlag(EventFlagManager.GetHomeTownFlagName(homeTown).ToString()) == 1;
        if(homeTown == HomeTown.None)
        {
            unlocked = true;
            EventFlagManager.SetMetaFlagNoPlaythroughUnlock(EventFlagManager.GetHomeTownFlagName(homeTown).ToString(), 1);
        }

        if(!unlocked)
        {
            GetComponent<AnimatedButton>().enabled = false;
            GetComponent<Animator>().enabled = false;
        }
        else
        {
            GetComponent<AnimatedButton>().enabled = true;
            GetComponent<Animator>().enabled = true;
        }
        // The authored name and color are cached only once, so a button that becomes unlocked
        // later can restore them instead of keeping the locked label.
        if(org_villageName == null)
        {
            org_villageName = villageName.text;
            unlockedTextColor = villageName.color;
        }
        UpdateButtonState();
    }

    public void UpdateButtonState()
    {
        BG_banner.enabled = unlocked;
        descriptionText.enabled = unlocked;
        if(!unlocked)
        {
            // Half-transparent black darkens the village image of a locked town.
            villageImage.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
            villageImageBG.color = Color.gray;
            villageName.text = ScriptLocalization.Get("Title/Locked", false);
            villageName.color = lockedTextColor;
        }
        else
        {
            villageImage.color = Color.white;
            villageImageBG.color = Color.white;
            villageName.text = org_villageName;
            villageName.color = unlockedTextColor;
        }
    }
}
