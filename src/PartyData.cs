using System;

// What the whole party shares on a run: home town and familiar.
[Serializable]
public class PartyData
{
	public bool isFamiliarActive;
	public HomeTown homeTown;
	public FamiliarType familiar;
}
