using UnityEngine;
using Xunit;
using static WorldCombatTests;

// Issue 18: the start program's heroes use their class skills by key, through the clips their events come from.
public class HeroSkillTests
{
	static void Hold(int mouseButton, int frames)
	{
		Input.SetMouseButton(mouseButton, true);
		Engine.RunFrames(frames);
		Input.SetMouseButton(mouseButton, false);
	}

	[Fact]
	public void SunCultist_ChakramCostsItsEnergyOnceAndFliesOnRelease()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.SunCultist, Vector2.zero);
		pc.baseStats.stats.Energy = 40;
		Hold(1, 20);
		Engine.RunFrames(20);
		Assert.Equal(25, pc.baseStats.stats.Energy);
		Assert.NotNull(Object.FindObjectOfType<HomingProjectileLogic>());
		Assert.Null(pc.currentSkill);

		pc.baseStats.stats.Energy = 10;  // a throw costs 15
		Hold(1, 20);
		Engine.RunFrames(20);
		Assert.Equal(10, pc.baseStats.stats.Energy);
	}

	[Fact]
	public void Songweaver_NotePlaysASongThatHitsAndReleasesACharge()
	{
		BootGame();
		SongweaverControls sw = ClassHero<SongweaverControls>(PlayerClass.Songweaver, Vector2.zero);
		BaseStatsManager e = Enemy(new Vector2(1, 0));
		sw.baseStats.stats.Energy = 40;
		Hold(0, 2);
		Engine.RunFrames(20);
		Assert.True(e.stats.Health < e.stats.MaxHealth);
		Assert.Equal(30, sw.baseStats.stats.Energy);
		Assert.NotNull(Object.FindObjectOfType<SongweaverCharge>());
		Assert.True(sw.musicBarAnimator.GetBool("Visible"));
	}

	[Fact]
	public void Snowdancer_InnerStormFiresShardsAndRaisesAPuppetAndTheSnowDanceLaysIce()
	{
		BootGame();
		SnowdancerControls sd = ClassHero<SnowdancerControls>(PlayerClass.Snowdancer, Vector2.zero);
		sd.baseStats.stats.Energy = 50;
		Input.SetMouseButton(0, true);
		Engine.RunFrames(20);
		Assert.Equal(3, Object.FindObjectsOfType<InnerStormProjectileLogic>().Length);
		Assert.Null(Object.FindObjectOfType<SnowPuppet>());
		Input.SetMouseButton(0, false);
		Engine.RunFrames(20);
		SnowPuppet puppet = Object.FindObjectOfType<SnowPuppet>();
		Assert.Same(sd, puppet.Owner);
		Assert.Contains(puppet.gameObject, sd.skillObjPool["snowdancer_innerstorm"]);
		Assert.Equal(35, sd.baseStats.stats.Energy);

		Hold(1, 2);
		Engine.RunFrames(30);
		Assert.Equal(LayerMask.NameToLayer("PlayerEvasion"), sd.gameObject.layer);
		Assert.True(System.Array.FindAll(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name.StartsWith("IcyPatch")).Length >= 3);
	}
}
