/*
 * ScriptableObject asset that pairs button names with sprites, holding one list for each of three
 * input device families, along with the serializable name-and-sprite pair type.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RemappableButtonPair
{
    public string buttonName;
    public Sprite sprite;
}

public class RemappableButtonData : ScriptableObject
{
    public List<RemappableButtonPair> ps4ButtonData = new List<RemappableButtonPair>();
    public List<RemappableButtonPair> xboxButtonData = new List<RemappableButtonPair>();
    public List<RemappableButtonPair> keyboardButtonData = new List<RemappableButtonPair>();
}
