/*
 * Tests that drive class heroes only through simulated mouse buttons, keys and mouse position,
 * then check energy, health, spawned objects and hero state. Each test calls BootGame, spawns one
 * hero at the origin with ClassHero, and sets Energy wherever a skill costs it. Input changes
 * alternate with Engine.RunFrames, so skill logic advances only while frames run. Enemies placed
 * with Enemy are checked against their MaxHealth.
 */
using UnityEngine;
using Xunit;
using static WorldCombatTests;

// The start program's heroes use their class skills by key (held and aimed too), through the clips their events come from.
public class HeroSkillTests
{
	/// <summary>
	/// The button is released without running another frame, so anything the release triggers only
	/// shows after the caller's next RunFrames.
	/// </summary>
	static void Hold(int mouseButton, int frames)
	{
		Input.SetMouseButton(mouseButton, true);
		Engine.RunFrames(frames);
		Input.SetMouseButton(mouseButton, false);
	}

	/// <summary>
	/// Input takes screen coordinates, so the world point is projected through the main camera.
	/// </summary>
	static void AimAt(Vector3 world) => Input.SetMousePosition(Camera.main.WorldToScreenPoint(world));

	[Fact]
	public void SunCultist_ChakramCostsItsEnergyOnceAndFliesOnRelease()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.SunCultist, Vector2.zero);
		pc.baseStats.stats.Energy = 40;
		Hold(1, 20);
		Engine.RunFrames(2);
		// Energy went from 40 to 25 across a 20-frame hold plus two frames, so the chakram's cost
		// of 15 was paid once, not once per held frame.
		Assert.Equal(25, pc.baseStats.stats.Energy);
		Assert.NotNull(Object.FindObjectOfType<HomingProjectileLogic>());
		Assert.Null(pc.currentSkill);
	}

	[Fact]
	public void SunCultist_FlameSwipeHitsOnEveryTap()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.SunCultist, Vector2.zero);
		BaseStatsManager e = Enemy(new Vector2(0.8f, 0));
		AimAt(new Vector3(3, 0, 0));
		for (int i = 0; i < 3; i++)
		{
			// The 30 frames after each 4-frame tap let that swipe finish before the next one
			// starts.
			Hold(0, 4);
			Engine.RunFrames(30);
		}
		// The enemy at x 0.8 sits in swipe reach; three taps at 10 damage each leave it at
		// MaxHealth minus 30.
		Assert.Equal(e.stats.MaxHealth - 3 * 10, e.stats.Health);
	}

	[Fact]
	public void SunCultist_HeldSolarPrayerDropsAFireballWhereTheReticleIsLetGoAndAFlameSwipeHitsAfter()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.SunCultist, Vector2.zero);
		pc.baseStats.stats.Energy = 40;
		AimAt(new Vector3(3, 0, 0));
		Input.SetKey(KeyCode.LeftShift, true);
		Engine.RunFrames(30);
		SunCultistSolarPrayerReticle reticle = Object.FindObjectOfType<SunCultistSolarPrayerReticle>();
		// While Shift is held, the reticle moves toward the aim point at x 3. The enemy is then
		// placed on the reticle, so the fireball dropped on release lands on it.
		Assert.True(reticle.transform.position.x > 1f);
		BaseStatsManager e = Enemy(reticle.transform.position);
		Input.SetKey(KeyCode.LeftShift, false);
		Engine.RunFrames(10);
		Assert.True(e.stats.Health < e.stats.MaxHealth);
		Engine.RunFrames(20);
		// A fresh enemy is placed, so exactly one swipe of 10 damage is measured.
		e = Enemy(new Vector2(0.8f, 0));
		Hold(0, 4);
		Engine.RunFrames(30);
		Assert.Equal(e.stats.MaxHealth - 10, e.stats.Health);
	}

	[Fact]
	public void Songweaver_ASongHitsReleasesAChargeAndEndsWhenPlayedOut()
	{
		BootGame();
		SongweaverControls sw = ClassHero<SongweaverControls>(PlayerClass.Songweaver, Vector2.zero);
		BaseStatsManager e = Enemy(new Vector2(1, 0));
		sw.baseStats.stats.Energy = 40;
		Hold(0, 2);
		Engine.RunFrames(20);
		Assert.True(e.stats.Health < e.stats.MaxHealth);
		// Energy drops from 40 to 30, so one note costs 10.
		Assert.Equal(30, sw.baseStats.stats.Energy);
		Assert.NotNull(Object.FindObjectOfType<SongweaverCharge>());
		Assert.True(sw.musicBarAnimator.GetBool("Visible"));

		Engine.RunFrames(30);  // no other note: the song plays out and the music bar closes
		Assert.False(sw.Playing);
		Assert.False(sw.musicBarAnimator.GetBool("Visible"));
		// Health is saved so that a second song started after the bar closes must add new damage.
		int health = e.stats.Health;
		Hold(0, 2);
		Engine.RunFrames(20);
		Assert.True(e.stats.Health < health);
	}

	[Fact]
	public void Songweaver_SongsPlayOutWhileMoreNotesCome()
	{
		BootGame();
		SongweaverControls sw = ClassHero<SongweaverControls>(PlayerClass.Songweaver, Vector2.zero);
		sw.baseStats.stats.Energy = 40;
		Hold(0, 2);
		Hold(1, 2);  // while the first song starts
		Engine.RunFrames(20);
		Press(KeyCode.Space);  // while a song plays
		Engine.RunFrames(120);  // the three songs play out, and the music bar closes
		Assert.False(sw.Playing);
		Assert.False(sw.musicBarAnimator.GetBool("Visible"));
	}

	[Fact]
	public void Witch_ChargeColliderIsOffAfterTheChargeStab()
	{
		BootGame();
		PlayerControls pc = ClassHero<PlayerControls>(PlayerClass.Witch, Vector2.zero);
		Press(KeyCode.Space);  // defend: the charge stab
		Engine.RunFrames(40);
		// The enemy appears on the hero after the stab's 40 frames; full health afterwards shows
		// the charge collider no longer hits.
		BaseStatsManager e = Enemy(pc.transform.position);
		Engine.RunFrames(10);
		Assert.Equal(e.stats.MaxHealth, e.stats.Health);
	}

	[Fact]
	public void Snowdancer_InnerStormFiresShardsAndRaisesAPuppet()
	{
		BootGame();
		SnowdancerControls sd = ClassHero<SnowdancerControls>(PlayerClass.Snowdancer, Vector2.zero);
		sd.baseStats.stats.Energy = 50;
		Input.SetMouseButton(0, true);
		Engine.RunFrames(20);
		// While the button is held, three shards exist and no puppet; the puppet appears only
		// after release.
		Assert.Equal(3, Object.FindObjectsOfType<InnerStormProjectileLogic>().Length);
		Assert.Null(Object.FindObjectOfType<SnowPuppet>());
		Input.SetMouseButton(0, false);
		Engine.RunFrames(3);
		SnowPuppet puppet = Object.FindObjectOfType<SnowPuppet>();
		Assert.Same(sd, puppet.Owner);
		Assert.Contains(puppet.gameObject, sd.skillObjPool["snowdancer_innerstorm"]);
		// The skill cost 15, from 50 down to 35.
		Assert.Equal(35, sd.baseStats.stats.Energy);
	}

	[Fact]
	public void Snowdancer_SnowDanceLaysIceAndItsInvulnerabilityEnds()
	{
		BootGame();
		SnowdancerControls sd = ClassHero<SnowdancerControls>(PlayerClass.Snowdancer, Vector2.zero);
		sd.baseStats.stats.Energy = 50;
		Hold(1, 2);
		Engine.RunFrames(10);
		Assert.True(sd.baseStats.isInvulnerable);
		Assert.Equal(LayerMask.NameToLayer("PlayerEvasion"), sd.gameObject.layer);
		Engine.RunFrames(150);
		Assert.False(sd.baseStats.isInvulnerable);
		Assert.Equal(LayerMask.NameToLayer("Player"), sd.gameObject.layer);
		Assert.False(sd.ForceMovement);
		// Ice patches are counted by the name prefix of their sprite renderers.
		Assert.True(System.Array.FindAll(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name.StartsWith("IcyPatch")).Length >= 3);
	}
}
