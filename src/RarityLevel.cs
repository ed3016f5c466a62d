// Spawn rarity; levels 0 to 5 match TagsInfo.GetRandomRarityLevel, from most to least common.
public enum RarityLevel { Common, Uncommon, Rare, VeryRare, Epic, Legendary, NeverSpawns }
