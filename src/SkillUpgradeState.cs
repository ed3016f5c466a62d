// State of a skill upgrade slot in the shop.
public enum SkillUpgradeState { NotAvailable, Available, Purchased }
