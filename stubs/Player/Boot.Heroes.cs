// The start: the heroes of the classes, their class data and palettes, and the hub's wisp, as their prefabs would hold them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PlayerHost
{
	public static partial class Boot
	{
		static List<PlayerClassData> Classes()
		{
			if (classes != null && classes.TrueForAll(c => c != null) && heroPrefab != null) return classes;
			classes = new List<PlayerClassData>();
			Color[] colors = { new Color(0.85f, 0.2f, 0.2f), new Color(0.3f, 0.5f, 0.95f), new Color(0.3f, 0.8f, 0.3f), new Color(0.7f, 0.3f, 0.85f),
				new Color(0.95f, 0.75f, 0.2f), new Color(0.95f, 0.5f, 0.15f), new Color(0.6f, 0.9f, 0.95f) };
			foreach (PlayerClass pc in System.Enum.GetValues(typeof(PlayerClass)))
			{
				PlayerClassData d = ScriptableObject.CreateInstance<PlayerClassData>();
				d.name = pc + "ClassData";
				d.playerClass = pc;
				d.defaultName = pc.ToString();
				d.color = colors[(int)pc % colors.Length];
				d.prefab = HeroPrefab();
				d.paletteSwaps = new PaletteSwap[5];
				for (int i = 0; i < 5; i++)
					d.paletteSwaps[i] = new PaletteSwap { baseColor = Color.Lerp(d.color, Color.white, i * 0.15f), animator = new AnimatorOverrideController { name = pc + "Palette" + i },
						characterSprite = new Sprite { name = pc + "Sprite" }, portrait = new Sprite { name = pc + "Portrait" }, pixelPortrait = new Sprite { name = pc + "PixelPortrait" } };
				classes.Add(d);
			}
			return classes;
		}

		// The hero object a class spawns: the components that spawning and PlayerControls.Init look up.
		static GameObject HeroPrefab()
		{
			if (heroPrefab == null) heroPrefab = CharacterPrefab("Hero");
			return heroPrefab;
		}

		// The wisp a player walks the hub as: a character object like the hero's.
		static GameObject WispPrefab()
		{
			if (wispPrefab == null) wispPrefab = CharacterPrefab("Wisp");
			return wispPrefab;
		}

		static GameObject CharacterPrefab(string name)
		{
			GameObject g = Engine.NewPrefab(name);
			g.tag = "Player";
			g.layer = LayerMask.NameToLayer("Player");
			GameObject arrow = Child(g, "AimArrow");
			GameObject feet = Child(g, "FootParticles");
			GameObject shadow = Child(g, "ShadowCaster");
			GameObject light = Child(g, "PointLight");
			GameObject spirit = Child(g, "SpiritFX");
			GameObject totem = Child(g, "TotemCollider");
			totem.SetActive(false);
			g.AddComponent<SpriteRenderer>();
			g.AddComponent<Rigidbody2D>();
			g.AddComponent<CircleCollider2D>();
			g.AddComponent<Animator>();
			g.AddComponent<AudioBankManager>();
			g.AddComponent<BaseStatsManager>().creatureType = CreatureType.PLAYER;
			PlayerControls pc = g.AddComponent<PlayerControls>();
			pc.aimArrowSprite = arrow.AddComponent<SpriteRenderer>();
			pc.footParticles = feet.AddComponent<ParticleSystem>();
			pc.shadowCaster = shadow.AddComponent<Light2D>();
			pc.pointLight = light.AddComponent<Light>();
			pc.attentionPrefab = AttentionPrefab();
			pc.spiritFX = spirit;
			pc.totemCollider = totem;
			pc.reviveFXPrefab = ReviveFXPrefab();
			g.GetComponent<BaseStatsManager>().DamageImpactFX = ImpactFXPrefab();
			return g;
		}

		// The burst of light where a character is revived or appears.
		static GameObject ReviveFXPrefab()
		{
			if (reviveFXPrefab != null) return reviveFXPrefab;
			reviveFXPrefab = Engine.NewPrefab("ReviveFX");
			reviveFXPrefab.AddComponent<ParticleSystem>();
			return reviveFXPrefab;
		}

		// The mark a character shows when its player presses interact with nothing to use.
		static GameObject AttentionPrefab()
		{
			GameObject a = Engine.NewPrefab("Attention");
			a.AddComponent<SpriteRenderer>();
			return a;
		}
	}
}
