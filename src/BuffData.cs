/*
 * Asset holding a buff's name, icon, UI visibility, health and energy change amounts, duration,
 * tick interval and stat changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffData : ScriptableObject
{
    public string buffName;
    public bool hiddenFromUI;
    public Sprite icon;
    public int healthChangeAmount;
    public int energyChangeAmount;
    public float duration;
    public float tick = 0.3f;
    public List<StatValuePair> statChanges = new List<StatValuePair>();
    public List<DerivedStatValuePair> derivedStatChanges = new List<DerivedStatValuePair>();
}
