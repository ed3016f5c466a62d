// The peoples an NPC or dialogue can belong to.
public enum Tribe { None, Dustfolk, HighTribe, WolfClan, Celestins, Silkhood }
