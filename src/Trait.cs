using UnityEngine;
using System.Collections.Generic;

// New Trait Structure
[System.Serializable]
public class Trait {
    // run-time stuff
    public string id;
    public int priority = 1; // this is bonus if above 0, and malus if below 1

    // Game meta stuff that word salad should never need to know about
    public string title;
    public string desc;
    public string flourish;
	public int traitLevel = 1;

    // Word salad stuff v
    public string spriteName;
    public List<TraitCancel> traitCancel;
    public List<TraitCombine> traitCombine;

	public int gainThreshold;
	public int loseThreshold;

    // amount of text in it
    public List<string> traitGainTextMale = new List<string>();
    public List<string> traitGainTextFemale = new List<string>();
    public List<string> traitLossTextMale = new List<string>();
    public List<string> traitLossTextFemale = new List<string>();

    // stuff to calculate which trait is best
    public static int defaultAddAmount = 10;
    public static int defaultRemoveAmount = 10;


    // Constructor
	public Trait(TraitData td) {
		if(td == null) {
			Debug.LogError("Trait data is null!");
			return;
		}
		this.id = td.id;
		this.priority = td.priority;
        this.title = td.title;
        this.desc = td.desc;
        this.flourish = td.flourish;
        this.spriteName = td.spriteName;
		this.gainThreshold = td.gainThreshold;
		this.loseThreshold = td.loseThreshold;

        this.traitGainTextMale = td.traitGainTextMale;
        this.traitGainTextFemale = td.traitGainTextFemale;
        this.traitLossTextMale = td.traitLossTextMale;
        this.traitLossTextFemale = td.traitLossTextFemale;
	} // end constructor

	public string GetGainString(Gender g) {
		if( (int) g == 0 ) { // if male
			if(traitGainTextMale.Count > 0) {
				return "Traits/Trait_Gain_" + title + "_m_" + Random.Range(0, traitGainTextMale.Count);
			}
		}
		else { // if female
			if(traitGainTextFemale.Count > 0) {
				return "Traits/Trait_Gain_" + title + "_f_" + Random.Range(0, traitGainTextFemale.Count);
			}
		}

		return string.Empty;
	}

	public string GetLossString(Gender g) {
		if( (int) g == 0 ) { // if male
			if(traitLossTextMale.Count > 0) {
				return "Traits/Trait_Loss_" + title + "_m_" + Random.Range(0, traitLossTextMale.Count);
			}
			return string.Empty;
		}
		// otherwise female
		if(traitLossTextFemale.Count > 0) {
			return "Traits/Trait_Loss_" + title + "_f_" + Random.Range(0, traitLossTextFemale.Count);
		}
		return string.Empty;
	}
} // end Trait class
