using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TraitData : ScriptableObject {
    // run-time stuff
    public string id;
    public int priority; // this is bonus if above 0, and malus if below 1

    // Game meta stuff that word salad should never need to know about
    public string title;
    public string desc;
    public string flourish;

    // Word salad stuff v
    public string spriteName;
    
	public int gainThreshold = 50;
	public int loseThreshold = 20;

    // amount of text in it
    public List<string> traitGainTextMale = new List<string>();
    public List<string> traitGainTextFemale = new List<string>();
    public List<string> traitLossTextMale = new List<string>();
	public List<string> traitLossTextFemale = new List<string>();
}
