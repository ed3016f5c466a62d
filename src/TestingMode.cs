// What the adventure map test scene measures.
public enum TestingMode { Trials, Time, Verification }
