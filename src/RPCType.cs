// Remote calls carried by PlayerControls' two-integer commands and arena events; sent as an int, so members keep their order.
public enum RPCType
{
	ShopSelecSlot,
	ShopPurchaseSlot,
	InitializeShop,
	ShopClose,
	RevivePlayer,
	SetBossHealthBarVisible,
	SetBossHealthBarRatio,
	SetLavaGiantArmBladeAngle,
	SetLavaGiantSolarPrayerReticleActive,
	UnlockIngredient,
	ShopClosePlayerPanel,
	SongweaverMusicOpen,
	SongweaverMusicSetIcon,
	SongweaverMusicClose,
	CookingIngredientChosen,
	CookingSelectButton,
	GainCurrency,
	LavaGiantContinueStomp,
	SnowDancerSpawnPuppet,
	SetBossActive,
	SetArenaObjectActive,
	SetBossPosition
}
