// Kind of a myth-generation rule.
public enum RuleType { Gained, Lost, Default, WinBasic, WinTrue, LoseBasic, LoseTrue, EventFlag, MetaFlag, Stat, PlayerClass, HomeTown }
