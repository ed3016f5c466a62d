// A stat that events and dialogue change or show.
public enum StatNames { Agility, Charisma, Endurance, Faith, Intellect, MaxHealth, Spirit, Strength, Money }
