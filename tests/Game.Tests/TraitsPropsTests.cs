/*
 * Boots a generated adventure level and works its props with real key input. Adventure boots
 * through LevelRunTests, puts a map info and the fixed seed 1234 into WorldMapManager's statics,
 * loads MapGenPlayground through the world map path and returns the first player. Dispose clears
 * those two statics after each test. The shrine test walks to the shrine, presses E, answers two
 * dialogue nodes and checks the trait in the player, the history and the stat panel. The bush test
 * walks into the first OnTouchTrigger and waits for its animator flag.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static TestSetup;

// The shrine of a generated level: its dialogue's answer gives a trait from the trait catalogue; its bushes rustle when a hero walks in.
public class TraitsPropsTests : System.IDisposable
{
	/// <summary>
	/// xUnit calls Dispose after each test, so the map info and seed set by Adventure never carry
	/// into the next test.
	/// </summary>
	public void Dispose() { WorldMapManager.adventureMapInfo = null; WorldMapManager.adventureMapSeed = 0; }

	static PlayerData Adventure(string map)
	{
		LevelRunTests.Boot();
		WorldMapManager.adventureMapInfo = Resources.Load<MapInfo>("MapInfo/" + map);
		// With a fixed seed, each run generates its level from the same value.
		WorldMapManager.adventureMapSeed = 1234;
		GameManager.LoadSceneFromWorldMap("MapGenPlayground");
		LevelRunTests.Load(null);
		return PlayerManager.Players[0];
	}

	[Fact]
	public void ShrineInAGeneratedLevel_AnsweredByKeys_GivesItsTrait()
	{
		PlayerData pd = Adventure("DesertMapInfo");
		GameObject shrine = GameObject.Find("Shrine");
		// The hero starts three units left of the shrine, so holding D walks it right until the
		// shrine joins its interactables.
		pd.controls.TeleportTo(shrine.transform.position + new Vector3(-3f, 0f));
		Engine.RunFrames(2);
		Hold(KeyCode.D, () => pd.controls.interactables.Contains(shrine));
		WorldCombatTests.Press(KeyCode.E);
		CampEndTests.Answer("Shrine", "Root");  // Wait in silence
		CampEndTests.Answer("Shrine", "Wait");
		// Gives the answered dialogue up to 300 frames to grant the trait; Until fails the test if
		// it never arrives.
		Until(() => pd.traits.Any(t => t.id == "Patient"), 300);
		Assert.Contains("+Patient", pd.GetPlayerHistory());
		Assert.Equal("Patient", UIManager.Instance.statPanels[0].traitName.text);
		// Any problems LevelRunTests gathered during the run are joined into the failure message.
		Assert.True(LevelRunTests.problems.Count == 0, string.Join("\n----\n", LevelRunTests.problems));
	}

	[Fact]
	public void BushInAGeneratedLevel_RustlesWhenAHeroWalksIn()
	{
		PlayerData pd = Adventure("MountainMapInfo");
		// First() throws if the generated level holds no OnTouchTrigger at all.
		OnTouchTrigger bush = Object.FindObjectsOfType<OnTouchTrigger>().First();
		pd.controls.TeleportTo(bush.transform.position + new Vector3(-3f, 0f));
		CameraManager.Instance.TeleportToTarget(pd.controls.transform);  // the camera's bounds would pull the hero back
		Engine.RunFrames(2);
		Animator anim = bush.GetComponent<Animator>();
		// Checking that the flag is false before the walk shows that walking in set it, not the
		// spawn.
		Assert.False(anim.GetBool("OnTouch"));
		Hold(KeyCode.D, () => anim.GetBool("OnTouch"));
		Assert.True(anim.GetBool("OnTouch"));
	}
}
