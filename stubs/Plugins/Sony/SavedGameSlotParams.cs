// Stand-in for the Sony PS4/Vita saved-game plugins' slot parameters (Sony.*.SavedGame.SaveLoad), written for this build: see README.
namespace Sony.PS4.SavedGame.SaveLoad
{
	public struct SavedGameSlotParams { public int userId; public string titleId; public string dirName; public string fileName; public int sizeKiB; }
}

namespace Sony.Vita.SavedGame.SaveLoad
{
	public struct SavedGameSlotParams { public string title; public string subTitle; }
}
