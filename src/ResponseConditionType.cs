// The kind of test an MHCondition makes on the game state.
public enum ResponseConditionType
{
	HasTrait,
	HasBuff,
	StatEqualOrGreater,
	FlagSet,
	MetaFlagSet,
	HasIngredient,
	HasItem,
	CheckClass,
	RandomChance,
	TimeOfDay,
	CalendarDate,
	CheckPrevBiomeHeroExists,
	CheckPrevBiomeHeroGender,
	CheckPrevBiomeHeroClass,
	CheckPrevBiomeHeroVictorious,
	PlaythroughsCompleted
}
