// Terrain flags of a world-map hex; the biome members' names are also the resource biome names.
[System.Flags]
public enum WorldTileType
{
	nothing = 0,
	ground = 1,
	water = 2,
	desert = 4,
	jungle = 8,
	swamp = 16,
	mountain = 32,
	plains = 64,
	sand = 128,
	snow = 256,
	border = 512
}
