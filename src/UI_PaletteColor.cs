/*
 * Drives one palette swatch on a class-selection screen. updateButton takes a class's data and
 * decides whether this slot is locked. When a parent ClassSelector exists, it also shows the
 * cursor and pushes the matching paletteSwaps entry into that selector.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_PaletteColor : MonoBehaviour
{
    public int index;
    public Image image;
    public Image cursor;

    void Start () {

    }

    void Update () {
	
	}

    public bool isAvailable = true;
    public void updateButton(PlayerClassData classData)
    {
        // Each listed class maps to its own meta flag name; any other class leaves s empty.
        string s = string.Empty;
        switch (classData.playerClass)
        {
            case PlayerClass.Spellblade:
                s = MetaFlag.PALETTE_SPELLBLADE.ToString();
                break;
            case PlayerClass.Druid:
                s = MetaFlag.PALETTE_DRUID.ToString();
                break;
            case PlayerClass.Witch:
                s = MetaFlag.PALETTE_WITCH.ToString();
                break;
            case PlayerClass.Ritualist:
                s = MetaFlag.PALETTE_RITUALIST.ToString();
                break;
            case PlayerClass.SunCultist:
                s = MetaFlag.PALETTE_SUNCULTIST.ToString();
                break;
            case PlayerClass.Songweaver:
                s = MetaFlag.PALETTE_SONGWEAVER.ToString();
                break;
            case PlayerClass.Snowdancer:
                s = MetaFlag.PALETTE_SNOWDANCER.ToString();
                break;
        }

        // Only the slot at index 4 is gated, and it locks when the class's flag reads 0; the early
        // return keeps a locked slot from touching the selector.
        if (index == 4 && EventFlagManager.GetMetaFlag(s) == 0)
        {
            isAvailable = false;
            cursor.enabled = false;
            image.color = new Color(0, 0, 0, 0.15f);
            image.GetComponent<Shadow>().effectColor = Color.black;

            GetComponent<CustomButtonHandler>().enabled = false;
            return;
        }

        else
        {
            GetComponent<CustomButtonHandler>().enabled = true;
        }

        ClassSelector ourSelector = GetComponentInParent<ClassSelector>();

        if (!ourSelector)
            return;

        isAvailable = true;
        // Only the swatch whose index matches selectedPaletteIndex shows its cursor and copies its
        // sprites and color into the selector.
        cursor.enabled = (ourSelector.selectedPaletteIndex == index);
        if (cursor.enabled)
        {
            ourSelector.characterSprite.sprite = classData.paletteSwaps[index].characterSprite;
            ourSelector.portrait.sprite = classData.paletteSwaps[index].portrait;
            ourSelector.PlayerNumberImage.color = classData.paletteSwaps[index].baseColor;
        }


        image.color = classData.paletteSwaps[index].baseColor;
        image.GetComponent<Shadow>().effectColor = Color.black;
        // An unavailable class still gets its sprites above; only this swatch is dimmed, using the
        // same faint black as a locked slot.
        if (!classData.isAvailable)
        {
            image.color = new Color(0, 0, 0, 0.15f);
        }

    }
}
