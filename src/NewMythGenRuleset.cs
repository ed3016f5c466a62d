using UnityEngine;
using System.Collections.Generic;

public class NewMythGenRuleset : ScriptableObject {

    // Variables
	public List<NewMythGenRule> rules = new List<NewMythGenRule>();
	public int maxResults = 1;
	public bool addLineBreak;
	public bool addSpace;

	// Functions

	// Go through game data to determine whether or not something matches an event condition
	public bool CheckCondition( string condition, MetaFlag metaFlag, PlayerData pData, ref List<string> usedDeeds ) {
		
		string[] conditions = condition.Split('*');
        int matches = 0;
		for(int i = 0; i < conditions.Length; i++)
        {
			// --- EVENT CHECK
			if( conditions[i].Contains( "event" ) ) {

				// Split up string
                string[] eventCondition = conditions[i].Split('=');

				// game events

                bool previouslyUsedEvent = false;
				
                previouslyUsedEvent = (usedDeeds.Find(ud => ud == eventCondition[1]) != null);

				// if the condition is true & it has not been previously used
				if( EventFlagManager.GetEventFlag(eventCondition[1]) == int.Parse(eventCondition[2]) && !previouslyUsedEvent ) {
					matches++;
				}
				else {
				}
			}
			// --- META CHECK
			else if( conditions[i].Contains( "meta" ) ) {

				// Split up string
				string[] metaCondition = conditions[i].Split('=');
				
				MetaFlag c = (MetaFlag)System.Enum.Parse( typeof(MetaFlag), metaCondition[1] );
				Dictionary<string, int> metaMap = SaveManager.Instance.combinedMetaSaveData.metaEventFlags;

				// check
				if( metaFlag == c ) { // if the meta game names match
					if( metaCondition.Length == 2 ) { // if it's one of the standalone meta events
						if( metaMap.ContainsKey(metaCondition[1]) ) {
							if(metaMap[metaCondition[1]] == pData.playerNumber) {
								Debug.Log("found the key in metaevent!: " + conditions[i]);
								if( metaCondition[1].Contains("CONSTELLATION") ) { // special case for constellation

									MetaSaveData.ConstellationData cd = SaveManager.Instance.combinedMetaSaveData.constellationData[c];
                                    
									matches++;
								}
								else { // generic meta events

									// if it is in the form meta=STATE metaflag is "true if valid game"
									matches++;
								}
							}
						}
					}
				}
				else {
				}
			}
			// --- STAT CHECK
			else if( conditions[i].Contains( "stat" ) ) {
				// Split up string
				string[] statCondition = conditions[i].Split('=');
				if( statCondition.Length == 3) {
					Stat theStat = (Stat)System.Enum.Parse( typeof(Stat), statCondition[1] );
					int statNum = int.Parse( statCondition[2] ); // threshold for the stat

					if(pData.CheckStatCondition( theStat, statNum )) {
						matches++;
					}
				}
			}
			// --- CLASS CHECK
			else if( conditions[i].Contains( "playerclass" ) ) {
				// Split up string
				string[] classCondition = conditions[i].Split('=');

				PlayerClass plyrClass = (PlayerClass)System.Enum.Parse( typeof(PlayerClass), classCondition[1] );
				if( pData.playerClass == plyrClass ) {
					matches++;
				}
			}
			// --- HOME CHECK
			else if( conditions[i].Contains( "hometown" ) ) {
				// Split up string
				string[] homeCondition = conditions[i].Split('=');

				HomeTown homeTown = (HomeTown)System.Enum.Parse( typeof(HomeTown), homeCondition[1] );
				if( PlayerManager.Instance.partyData.homeTown == homeTown ) {
					matches++;
				}
			}
			// --- CHARACTER HISTORY
			else {
				List<string> history = pData.GetPlayerHistory();
				for( int j=0; j<history.Count; j++ ) {
					if( history[j] == conditions[i] ) {
						matches++;
					}
				}
			}
		} // end for each condition loop

		return( matches >= conditions.Length ); // if everything matches
	} // end bool CheckCondition

	 // Generates a player's myth
	public string GenerateMythSegment( PlayerData pData, MetaFlag metaFlag, ref List<string> usedDeeds, bool useLower, System.Random rng ) {

		string formattedMythText = string.Empty;
		
        List<NewMythGenRule> matches = new List<NewMythGenRule>();

		for(int p = 3; p >= 0; p--) { // priority levels 3 down to 0
			if(matches.Count >= maxResults) {
				continue;
			}
            foreach(NewMythGenRule rule in rules) { // for every rule in mythgenset

				if(CheckCondition( rule.GetCondition(), metaFlag, pData, ref usedDeeds ) && rule.priority == p) { // if the condition matches and the priority is correct

					matches.Add(rule);
					Debug.Log("Adding " + rule.conditions[0].eventFlagID);
				}
			}
        }

		Debug.Log(this.name + ": Total matches " + matches.Count );

		for(int r = 0; r < maxResults; r++) {
			
			string curMyth = string.Empty;

			if(matches.Count > 0) { // if there are any matches
				// choose a random match
				int rngIndex = rng.Next(matches.Count);
				NewMythGenRule toShow = matches[ rngIndex ];
				Debug.Log("Showing standard match: " + toShow.name);

				if( pData.playerClassData.gender == Gender.Female ) {
					curMyth = I2.Loc.ScriptLocalization.Get("MythGenRule/" + this.name + "_" + toShow.name +"_desc_f");
				}
				else {
					curMyth = I2.Loc.ScriptLocalization.Get("MythGenRule/" + this.name + "_" + toShow.name + "_desc_m");
				}
				
				// Need to remove the match so we don't get the same second rule
				matches.Remove(toShow);

				// Add to the usedDeeds
				if(toShow.conditions[0].eventFlagID != string.Empty) {
					usedDeeds.Add(toShow.conditions[0].eventFlagID);
				}
			}
			else { // otherwise
				// if no matches, print a default
				List<NewMythGenRule> defaultRules = rules.FindAll(rule => (rule.GetCondition() == "default"));
				if(defaultRules.Count > 0) { // if there are any matches
					
					// choose a random match
					int rngIndex = rng.Next(defaultRules.Count);
					NewMythGenRule toShow = defaultRules[rngIndex];
					Debug.Log("Showing default text: " + toShow.name);

					if(pData.playerClassData.gender == Gender.Female) {
						curMyth = I2.Loc.ScriptLocalization.Get( "MythGenRule/" + this.name + "_" + toShow.name + "_desc_f" );
					}
					else {
						curMyth = I2.Loc.ScriptLocalization.Get( "MythGenRule/" + this.name + "_" + toShow.name + "_desc_m" );
					}
				}
				else { // finally, if nothing matches
					if( Util.Debug )
						Debug.LogError("No default rule available for " + this.name);
				}
			}
			
			// format text
			if( !string.IsNullOrEmpty(curMyth) && useLower && r == 0 && I2.Loc.LocalizationManager.CurrentLanguageCode != "de" ) {
				string firstChar = curMyth.Substring(0,1);
				string restOfMyth = curMyth.Substring(1,curMyth.Length-1);
				firstChar = firstChar.ToLower();
				curMyth = firstChar + restOfMyth;
			}

			// make the myth
			formattedMythText += curMyth;
			if( r < maxResults-1 && curMyth != string.Empty ) {
				formattedMythText += "\n\n";
			}
			
            Debug.Log(this.name + ": " + formattedMythText);
        }

		if(formattedMythText != string.Empty) {
			if(addSpace) {
				formattedMythText += " ";
			}
			if(addLineBreak) {
				formattedMythText += "\n\n";
			}
		}

		// return
		return formattedMythText;
    } //end public string GenerateMythSegment
}
