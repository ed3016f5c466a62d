using System.Linq;
using UnityEngine;
using Xunit;

// The shrine of a generated level: its dialogue's answer gives a trait from the trait catalogue.
public class TraitsPropsTests : System.IDisposable
{
	public void Dispose() { WorldMapManager.adventureMapInfo = null; WorldMapManager.adventureMapSeed = 0; }

	[Fact]
	public void ShrineInAGeneratedLevel_AnsweredByKeys_GivesItsTrait()
	{
		LevelRunTests.Boot();
		WorldMapManager.adventureMapInfo = Resources.Load<MapInfo>("MapInfo/DesertMapInfo");
		WorldMapManager.adventureMapSeed = 1234;
		GameManager.LoadSceneFromWorldMap("MapGenPlayground");
		LevelRunTests.Load(null);
		PlayerData pd = PlayerManager.Players[0];
		GameObject shrine = GameObject.Find("Shrine");
		pd.controls.TeleportTo(shrine.transform.position + new Vector3(-3f, 0f));
		Engine.RunFrames(2);
		CampEndTests.Hold(KeyCode.D, () => pd.controls.interactables.Contains(shrine));
		WorldCombatTests.Press(KeyCode.E);
		CampEndTests.Answer("Shrine", "Root");  // Wait in silence
		CampEndTests.Answer("Shrine", "Wait");
		CampEndTests.Until(() => pd.traits.Any(t => t.id == "Patient"), 300);
		Assert.Contains("+Patient", pd.GetPlayerHistory());
		Assert.Equal("Patient", UIManager.Instance.statPanels[0].traitName.text);
		Assert.True(LevelRunTests.problems.Count == 0, string.Join("\n----\n", LevelRunTests.problems));
	}
}
