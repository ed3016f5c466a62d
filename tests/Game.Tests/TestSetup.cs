using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The setup the test classes share (`using static TestSetup;`).
static class TestSetup
{
	internal const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	// Sets a field as the inspector would (public or private; a static field through its Type).
	internal static void Set(object o, string field, object value)
	{
		for (Type t = o as Type ?? o.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, Any);
			if (f != null) { f.SetValue(f.IsStatic ? null : o, value); return; }
		}
		throw new MissingFieldException(field);
	}

	internal static T Get<T>(object o, string field)
	{
		for (Type t = o as Type ?? o.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, Any);
			if (f != null) return (T)f.GetValue(f.IsStatic ? null : o);
		}
		throw new MissingFieldException(field);
	}

	// The dialogue on show lives in NewDialogueManager's statics, which outlast Engine.Reset: a test that leaves one open ends
	// with none showing, or the next test's E starts no dialogue.
	internal static void NoDialogueShowing()
	{
		NewDialogueManager.showingDialogue = false;
		NewDialogueManager.CurrentSelector = null;
		NewDialogueManager.CurrentDialogueGraph = null;
		NewDialogueManager.CurrentDialogueNode = null;
	}

	// Runs frames until done (at most `frames`), and asserts it.
	internal static void Until(Func<bool> done, int frames)
	{
		for (int f = 0; f < frames && !done(); f++) Engine.Step();
		Assert.True(done());
	}

	// Holds a key down until done.
	internal static void Hold(KeyCode key, Func<bool> done, int frames = 600)
	{
		Input.SetKey(key, true);
		try { Until(done, frames); } finally { Input.SetKey(key, false); }
		Engine.RunFrames(2);
	}

	// A manager object as the scene holds it, without running its Awake (tests set what they need).
	internal static T Dormant<T>(string name) where T : Component
	{
		var g = new GameObject(name);
		g.SetActive(false);
		return g.AddComponent<T>();
	}

	// A PlayerManager with `count` playing slots; heroes on the field, a unit apart, when asked.
	internal static List<PlayerData> Players(int count, bool heroes = false)
	{
		var g = new GameObject("PlayerManager");
		g.SetActive(false);
		PlayerManager pm = g.AddComponent<PlayerManager>();
		pm.playerClassDataList = new List<PlayerClassData>();
		pm.defaultPlayerClasses = new List<int>();
		g.SetActive(true);
		pm.enabled = false;
		var list = new List<PlayerData>();
		for (int i = 0; i < count; i++)
		{
			var pd = new PlayerData { playerName = "P" + (i + 1) };
			PlayerManager.AddPlayerData(pd);
			pd.stats.DeriveStats(true, true);
			if (heroes) { pd.controls = Hero("Hero" + (i + 1), new Vector3(i, 0, 0)); pd.controls.pData = pd; }
			list.Add(pd);
		}
		PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
		return list;
	}

	// A hero as the class prefab builds it; its own Start/Update stay off so tests drive it alone.
	internal static PlayerControls Hero(string name, Vector3 pos)
	{
		PlayerControls pc = Creature<PlayerControls>(name, "Player", CreatureType.PLAYER, pos);
		pc.enabled = false;
		pc.GetComponent<BaseStatsManager>().enabled = false;
		return pc;
	}

	// A creature on the layer of its tag, with the body, stats and controller (T) its prefab gives it.
	internal static T Creature<T>(string name, string tag, CreatureType type, Vector3 pos) where T : Component
	{
		var g = new GameObject(name);
		g.SetActive(false);
		g.tag = tag;
		g.layer = LayerMask.NameToLayer(tag);
		g.transform.position = pos;
		g.AddComponent<SpriteRenderer>();
		g.AddComponent<Rigidbody2D>();
		g.AddComponent<CircleCollider2D>();
		g.AddComponent<Animator>();
		BaseStatsManager bsm = g.AddComponent<BaseStatsManager>();
		bsm.creatureType = type;
		bsm.frozenFX = Engine.NewPrefab("FrozenFX");
		bsm.frozenExplosion = Engine.NewPrefab("FrozenExplosion");
		T controller = g.AddComponent<T>();
		g.SetActive(true);
		return controller;
	}
}
