/*
 * Sets the font style of the first Text found on this object or its children, looked up once in
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextModifier : MonoBehaviour {
    Text text;

    // Use this for initialization
    void Awake () {
        text = GetComponentInChildren<Text>();
    }
	
	public void SetFontStyle(FontStyle style) {
        text.fontStyle = style;
    }

	void OnDisable() {
	}
}
