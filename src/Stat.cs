// A player attribute.
public enum Stat { Agility, Charm, Endurance, Faith, Intellect, Spirit, Strength }
