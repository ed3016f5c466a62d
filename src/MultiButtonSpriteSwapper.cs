/*
 * Picks one entry by index from the parallel ps4, xbox and keyboard lists and pushes it into the
 * ButtonSpriteSwapper on the same object, caching that component on first use; all three lists
 * must share the same indexes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MultiButtonSpriteSwapper : MonoBehaviour {
    private ButtonSpriteSwapper bss;

    public List<Sprite> ps4Sprites = new List<Sprite>();
    public List<Sprite> xboxSprites = new List<Sprite>();
    public List<string> keyboardButtonNames = new List<string>();

    public void SetSprite(int spriteIndex, int playerSlot = 0) {
        if (bss == null) {
            bss = GetComponent<ButtonSpriteSwapper>();
        }

        bss.ps4Sprite = ps4Sprites[spriteIndex];
        bss.xboxSprite = xboxSprites[spriteIndex];
        bss.keyText.text = keyboardButtonNames[spriteIndex];
        bss.playerSlot = playerSlot;

        bss.SpriteSwap();
    }
}
