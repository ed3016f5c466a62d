/*
 * Shows a keyed sprite in a UI image and positions the bubble over a world point. ShowSpeechBubble
 * takes the first pair whose key matches, sizes the image to the sprite and reveals its parent.
 * ConvertToScreenValue raises the point by one world unit, projects it with the main camera and
 * rescales the pixels to a 1920 by 1080 reference.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

[System.Serializable]
public class KeySpritePair {
    public string key;
    public Sprite sprite;
}

public class SpeechBubble : MonoBehaviour {
    public Image image;
    public GameObject imageParent;
    public List<KeySpritePair> sprites = new List<KeySpritePair>();

    RectTransform rect;

    void OnEnable () {

    }

    public void ShowSpeechBubble(string key) {
        image.sprite = sprites.Find(s => s.key == key).sprite;
        image.SetNativeSize();
        imageParent.SetActive(true);
    }

    public void ConvertToScreenValue(Vector3 pos) {
        if (rect == null) {
            // The RectTransform is cached on first use.
            rect = GetComponent<RectTransform>();
        }
        Vector3 screenVal = Camera.main.WorldToScreenPoint(pos + new Vector3(0f, 1f, 0f));
        // Example: on a 960 by 540 screen, a projected x of 480 becomes 960.
        screenVal.x *= 1920f / Screen.width;
        screenVal.y *= 1080f / Screen.height;
        rect.anchoredPosition = screenVal;
    }
}
