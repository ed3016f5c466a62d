// Kind of place a world-map location is.
public enum WorldMapLocationType { city, adventure, landmark }
