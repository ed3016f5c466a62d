// How a stat change applies: a flat amount or a percentage.
public enum StatMode { Normal, Percentage, Number }
