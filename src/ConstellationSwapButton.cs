/*
 * Shows one hero choice: UpdateHero sets the portrait and name, and Select and Unselect only
 * toggle the highlight image, leaving the background untouched.
 */
using UnityEngine.UI;
using UnityEngine;

public class ConstellationSwapButton : MonoBehaviour
{
    [SerializeField]
    Image portrait;
    [SerializeField]
    Image background;
    [SerializeField]
    Image highlight;
    [SerializeField]
    Text heroNameLabel;

    public void UpdateHero(Sprite sprite, string heroName) {
        portrait.sprite = sprite;
        heroNameLabel.text = heroName;
    }

    public void Select() {
        highlight.enabled = true;
    }
    public void Unselect() {
        highlight.enabled = false;
    }
}
