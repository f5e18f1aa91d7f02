// The host's part: what the scene and the UI would do in Unity. It starts a session through
// GameManager, turns typed commands into the controller's button calls, steps the engine
// stand-in and prints what a screen would show.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static class Program
{
	/// <summary>
	/// Each command runs 15 frames: 15 / 2 = 7 frames with a or d held, then 8 frames after both
	/// are let go.
	/// </summary>
	const int FramesPerCommand = 15;

	/// <summary>
	/// Every TileType value has a character here, so the lookup in Show cannot miss. Both unstable
	/// floor states print as 'u'.
	/// </summary>
	static readonly Dictionary<TileType, char> tileChars = new Dictionary<TileType, char>
	{
		{ TileType.FLOOR, '.' }, { TileType.HOLE, '~' }, { TileType.FLOWER, '*' },
		{ TileType.SHOOTER_FLOWER, 'F' }, { TileType.NAIL_BOARD, '^' }, { TileType.NAIL_BOARD_CRUSHED, '_' },
		{ TileType.TREE, 'T' }, { TileType.TRUNK, '#' }, { TileType.CHEST, 'C' }, { TileType.KEY, 'k' },
		{ TileType.FLOAT_LOG, '=' }, { TileType.LOTUS_LEAF, 'o' }, { TileType.BOOSTER_AXE, 'X' },
		{ TileType.BOOSTER_LOG, 'L' }, { TileType.UNSTABLE_FLOOR, 'u' }, { TileType.UNSTABLE_FLOOR_SHAKING, 'u' },
	};

	/// <summary>
	/// The last count sent by FriendCountChanged. It is kept between screens until the next event
	/// changes it.
	/// </summary>
	static int friends;
	/// <summary>
	/// Set by UseMoveForward and cleared by the next Show, so the hint prints once for each event.
	/// </summary>
	static bool hint;

	static int Main(string[] args)
	{
		var cubes = CubeSpec.table;
		// The first argument picks the cube by resId. Without one, the table's first key is used.
		string resId = args.Length > 0 ? args[0] : cubes.Keys.First();
		// An unknown id prints the known ids and exits with code 1.
		if (!cubes.ContainsKey(resId))
		{
			Console.WriteLine("Unknown cube '" + resId + "'. Known cubes: " + string.Join(", ", cubes.Keys));
			return 1;
		}

		var game = Singleton<GameManager>.Inst;
		// Subscribed before StartGameSession, so events raised while the session starts are caught
		// too.
		Singleton<GameEventManager>.Inst.Subscribe(GE.FriendCountChanged, a => friends = (int)a["count"]);
		Singleton<GameEventManager>.Inst.Subscribe(GE.UseMoveForward, a => hint = true);
		game.StartGameSession(resId);
		Camera.main.gameObject.AddComponent<FPS>();
		var control = Singleton<CubeController>.Inst;

		Console.WriteLine("Cube: " + cubes[resId].name + " - " + cubes[resId].desc);
		Console.WriteLine("Commands: w start/stop rolling north, a left, d right, empty line wait, q quit.");
		Engine.Step();
		Show(game);

		string line;
		// The loop ends on q, at the end of input (ReadLine returns null) or when the session is
		// over.
		while ((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line == "q")
				break;
			// a and d are held for one roll, then let go.
			if (line == "a")
				control.OnLeftDown();
			else if (line == "d")
				control.OnRightDown();
			else if (line == "w")
			{
				// Pressing and releasing forward together makes w a toggle, as the help line says.
				control.OnForwardDown();
				control.OnForwardUp();
			}
			// Any other line, the empty one included, just lets the frames run.
			Engine.Step(FramesPerCommand / 2);
			// Both buttons are let go after every command. This does no harm when neither was
			// held.
			control.OnLeftUp();
			control.OnRightUp();
			Engine.Step(FramesPerCommand - FramesPerCommand / 2);
			Show(game);
			if (game.session.over)
				break;
		}
		return 0;
	}

	/// <summary>
	/// Draws 12 columns by 13 rows around the leader: from 9 rows ahead to 3 behind, and columns
	/// x-6 to x+5.
	/// </summary>
	static void Show(GameManager game)
	{
		var map = game.map;
		var leader = Singleton<CubeController>.Inst.leaderCube;
		var marks = new Dictionary<IntVec2, char>();
		// A falling or dead cube shows 'x', the leader '@', a friend 'f' and any other cube 'c'.
		// The Mark calls after this overwrite the same tile, so creatures and bullets show over
		// cubes.
		foreach (var c in UnityEngine.Object.FindObjectsOfType<Cube>())
			marks[c.transform.position.RoundToInt()] = c.IsFallingOrDead ? 'x' : c == leader ? '@'
				: c.eventHandler == Singleton<CubeController>.Inst.friendEventHandler ? 'f' : 'c';
		Mark(marks, UnityEngine.Object.FindObjectsOfType<Bee>(), 'b');
		Mark(marks, UnityEngine.Object.FindObjectsOfType<Frog>(), 'g');
		Mark(marks, UnityEngine.Object.FindObjectsOfType<Snake>(), 's');
		Mark(marks, UnityEngine.Object.FindObjectsOfType<BunnyKing>(), 'B');
		Mark(marks, UnityEngine.Object.FindObjectsOfType<BulletStraight>(), '|');

		// A destroyed leader tests false, so the view then centres on Global.startPos.
		var at = leader ? leader.transform.position.RoundToInt() : Global.startPos;
		for (int y = at.y + 9; y >= at.y - 3; y--)
		{
			var row = new char[12];
			for (int x = 0; x < 12; x++)
			{
				var p = new IntVec2(at.x - 6 + x, y);
				char mark;
				// A mark on a tile wins over the tile's own character.
				row[x] = marks.TryGetValue(p, out mark) ? mark : tileChars[map[p].tileType];
			}
			Console.WriteLine("  " + new string(row));
		}
		var s = game.session;
		Console.WriteLine("score " + s.score + "  coins " + s.coins + "  keys " + s.keyCount + "  friends " + friends
			+ "  stage " + (map.currentStage != null ? map.currentStage.name : "-") + "  " + string.Join(" ", GUI.labels));
		if (hint)
			Console.WriteLine("hint: press w to roll forward");
		hint = false;
		if (s.over)
			Console.WriteLine("game over");
	}

	/// <summary>
	/// When several objects stand on one tile, the last one in objs wins.
	/// </summary>
	static void Mark<T>(Dictionary<IntVec2, char> marks, T[] objs, char c) where T : Component
	{
		foreach (var o in objs)
			marks[o.transform.position.RoundToInt()] = c;
	}
}
