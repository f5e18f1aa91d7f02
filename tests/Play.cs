using System;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts sessions the way the host does, and lets time pass.
/// </summary>
static class Play
{
	public static GameManager Start(string resId = "plain", int seed = 3, int games = 0)
	{
		Engine.Reset();
		UnityEngine.Random.InitState(seed);
		Singleton<PlayerData>.Inst.effectiveGameCount.val = games;
		var game = Singleton<GameManager>.Inst;
		game.StartGameSession(resId);
		return game;
	}

	public static CubeController Control { get { return Singleton<CubeController>.Inst; } }
	public static Cube Leader { get { return Control.leaderCube; } }
	public static Map Map { get { return Singleton<GameManager>.Inst.map; } }

	public static IntVec2 Tile(Component c)
	{
		return c.transform.position.RoundToInt();
	}

	public static IntVec2 At(int dx, int dy)
	{
		return Global.startPos + new IntVec2(dx, dy);
	}

	/// <summary>
	/// Sets cells relative to the start and rebuilds the shown tiles, by looking far south and back.
	/// </summary>
	public static void Set(TileType type, params IntVec2[] tiles)
	{
		foreach (var p in tiles)
			Map[p].tileType = type;
		Map.ShowMapAt(Global.startPos + new IntVec2(0, -200));
		Map.ShowMapAt(Tile(Leader));
	}

	/// <summary>
	/// Steps frame by frame until cond holds; fails after max frames.
	/// </summary>
	public static void Until(Func<bool> cond, int max = 300)
	{
		for (int i = 0; i < max; i++)
		{
			if (cond())
				return;
			Engine.Step();
		}
		Assert.True(cond(), "condition not reached in " + max + " frames");
	}

	public static void Seconds(float s)
	{
		Engine.Step((int)Math.Ceiling(s * 30));
	}

	// Private members of the game's classes: target is an instance, or a Type for static members.
	const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

	static Type TypeOf(object target) { return target as Type ?? target.GetType(); }
	static object Instance(object target) { return target is Type ? null : target; }

	public static object Call(object target, string method, params object[] args)
	{
		return TypeOf(target).GetMethod(method, Any).Invoke(Instance(target), args);
	}

	public static void SetField(object target, string name, object value)
	{
		TypeOf(target).GetField(name, Any).SetValue(Instance(target), value);
	}

	public static T Field<T>(object target, string name)
	{
		return (T)TypeOf(target).GetField(name, Any).GetValue(Instance(target));
	}
}
