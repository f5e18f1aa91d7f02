/*
 * Drives whole games frame by frame through the Play and Engine helpers and checks several things:
 * rolling and scoring, stage generation and map expansion, the friend chain, and what blocks a
 * move. Each test begins with Play.Start and uses the game it returns. It then presses the virtual
 * controls and waits on conditions with Play.Until before asserting on tiles, the session and map
 * state. Private members of Map are reached by name through Play.Field, Play.SetField and
 * Play.Call, so renaming them breaks these tests. Generate wraps the static stage generator for
 * the tests that inspect stage lists directly.
 */
using System.Collections.Generic;
using System.Linq;
using MapExt;
using UnityEngine;
using Xunit;

public class SessionTests
{
	[Fact]
	public void SessionRollsNorthScoresAndSteers()
	{
		var game = Play.Start();
		// Trees must already be in the scene before any input is given.
		Assert.NotEmpty(Object.FindObjectsOfType<Tree>());
		Play.Control.OnForwardDown();
		Play.Until(() => game.session.score == 5);
		Assert.Equal(Play.At(0, 5), Play.Tile(Play.Leader));
		Play.Control.OnRightDown();
		Play.Until(() => Play.Tile(Play.Leader).x == 7);
		Play.Control.OnRightUp();
		Play.Control.OnForwardDown();
		Play.Seconds(1);
		Assert.True(Play.Leader.IsIdle);
		// Sideways steps add nothing to the score, so rows above the start row equal the score.
		Assert.Equal(Play.Tile(Play.Leader).y - Global.startPos.y, game.session.score);
	}

	[Fact]
	public void BackEdgeSinksUnderAnIdleLeader()
	{
		var game = Play.Start();
		// Only the tile type is changed here, not through Play.Set.
		Play.Map[Play.At(0, 1)].tileType = TileType.TREE;
		Play.Control.OnForwardDown();
		Play.Until(() => Play.Leader.IsFalling, 300);
		Assert.Equal(TileType.HOLE, Play.Map[Play.At(0, 0)].tileType);
		Assert.Equal(Global.startPos, Play.Tile(Play.Leader));
		Play.Until(() => game.session.over, 60);
	}

	[Fact]
	public void ExpansionKeepsTheLastStageFirst()
	{
		Play.Start();
		var stages = Play.Field<List<Stage>>(Play.Map, "mapStage");
		var last = stages.Last();
		int total = stages.Sum(s => s.length);
		// Before expansion the row just past the end has no tile, so the indexer returns null.
		Assert.Null(Play.Map[new IntVec2(0, total)]);
		Play.Leader.transform.position = new IntVec2(6, total - 1).ToVector3(0.5f);
		Engine.Step(3);
		stages = Play.Field<List<Stage>>(Play.Map, "mapStage");
		Assert.Same(last, stages[0]);
		// The new list stays under the 120-row size, like any generated list.
		Assert.True(stages.Sum(s => s.length) < 120);
		// The old last row now maps to stage index 0, and the row after it gains a tile.
		Assert.Equal(0, Play.Call(Play.Map, "GetStageIndex", total - 1));
		Assert.NotNull(Play.Map[new IntVec2(0, total)]);
		Assert.Equal(last.name, Play.Map.currentStage.name);
	}

	[Fact]
	public void LandGoesOnPastABlockEndingInAShortStage()
	{
		// generatedStageCount is static on Map, so it is set before Start.
		Play.SetField(typeof(Map), "generatedStageCount", 7);
		Play.Start(seed: 25);
		var stages = Play.Field<List<Stage>>(Play.Map, "mapStage");
		Assert.Equal(15, stages.Last().length);
		int total = stages.Sum(s => s.length);
		// The leader is carried north a row a frame, and the view follows as UpdateFloors has it.
		for (int y = Global.startPos.y + 1; y < total + 20; y++)
		{
			Play.Leader.transform.position = new IntVec2(6, y).ToVector3(0.5f);
			Engine.Step();
			Play.Map.ShowMapAt(Play.Tile(Play.Leader));
		}
		var tiles = Play.Field<Dictionary<IntVec2, Transform>>(Play.Map, "activeTiles");
		// A shown tile beyond total + 30 proves the map kept growing past the short stage.
		Assert.Contains(tiles, t => t.Key.y > total + 30);
		foreach (var t in tiles)
			Assert.Equal(Play.Map[t.Key].tileType == TileType.TREE, t.Value.GetComponentInChildren<Tree>() != null);
	}

	/// <summary>
	/// Calls the static GenerateStages by reflection. maxSize bounds the summed stage length, and
	/// the tests pass -1 or 3 as difficulty.
	/// </summary>
	static List<Stage> Generate(int maxSize, int difficulty)
	{
		return (List<Stage>)Play.Call(typeof(Map), "GenerateStages", maxSize, difficulty);
	}

	[Fact]
	public void StagesStartWithPaddingAndStayUnderTheSize()
	{
		Play.Start();
		var stages = Generate(120, -1);
		// Stages are compared by identity: padding first, then the starting stage.
		Assert.Same(MapData.paddingStage, stages[0]);
		Assert.Same(MapData.startingStage, stages[1]);
		Assert.True(stages.Sum(s => s.length) < 120);
	}

	[Fact]
	public void SpecialStagesWaitForNineGamesAndNoneRepeats()
	{
		Play.Start(games: 8);
		var runs = Enumerable.Range(0, 10).Select(i => Generate(1000, 3)).ToList();
		Assert.DoesNotContain(runs.SelectMany(r => r), s => s.randomEvent != StageEvent.None);
		Singleton<PlayerData>.Inst.effectiveGameCount.val = 9;
		runs.AddRange(Enumerable.Range(0, 10).Select(i => Generate(1000, 3)));
		Assert.Contains(runs.SelectMany(r => r), s => s.randomEvent != StageEvent.None);
		foreach (var run in runs)
			for (int i = 1; i < run.Count; i++)
				Assert.NotSame(run[i - 1], run[i]);
	}

	[Fact]
	public void FirstStagesStayEasyBeforeFiveGames()
	{
		Play.Start(games: 4);
		Play.SetField(typeof(Map), "generatedStageCount", 0);
		Assert.All(Generate(120, -1).Skip(2), s => Assert.Contains(s, MapData.easyStage));
		Play.SetField(typeof(Map), "generatedStageCount", 0);
		Singleton<PlayerData>.Inst.effectiveGameCount.val = 5;
		Assert.Contains(Generate(120, -1), s => MapData.mediumStage.Contains(s));
	}

	[Fact]
	public void ChainJoinsFollowsAndPassesOnTheLead()
	{
		var game = Play.Start();
		int friends = 0;
		// Keeps the last value of the event's count entry.
		Singleton<GameEventManager>.Inst.Subscribe(GE.FriendCountChanged, a => friends = (int)a["count"]);
		var friend = Play.Map.SpawnFriendCube(CubeSpec.table["plain"], Play.At(1, 1).ToVector3(0.5f)).GetComponent<Cube>();
		Play.Set(TileType.NAIL_BOARD, Play.At(0, 4));
		Play.Control.OnForwardDown();
		Play.Until(() => friends == 1);
		Engine.Step();
		// One frame after joining, the friend carries no text bubble.
		Assert.Null(friend.GetComponentInChildren<TextBubble>());
		Play.Until(() => Play.Tile(friend) == Play.At(0, 2));
		Play.Until(() => Play.Leader == friend);
		Assert.Equal(0, friends);
		Assert.False(Play.Control.controlStarted);
		Play.Control.OnForwardDown();
		Play.Until(() => friend.IsFallingOrDead);
		Play.Until(() => game.session.over, 40);
	}

	[Fact]
	public void FriendKeepsInStepThroughATurnMidRoll()
	{
		Play.Start();
		int friends = 0;
		Singleton<GameEventManager>.Inst.Subscribe(GE.FriendCountChanged, a => friends = (int)a["count"]);
		var friend = Play.Map.SpawnFriendCube(CubeSpec.table["plain"], Play.At(1, 1).ToVector3(0.5f)).GetComponent<Cube>();
		Play.Control.OnForwardDown();
		Play.Until(() => friends == 1);
		// Tile y maps to world z, so this compares the leader's z position against the row.
		Play.Until(() => Play.Leader.transform.position.z > Play.At(0, 5).y + 0.3f);
		Play.Control.OnRightDown();
		Play.Until(() => Play.Tile(Play.Leader).x == 7);
		Play.Control.OnRightUp();
		Play.Seconds(1.5f);
		Assert.Equal(1, friends);
		Assert.Equal(1, Play.Tile(friend).RectDistance(Play.Tile(Play.Leader)));
	}

	[Fact]
	public void SorterDropsACubeNoLongerLinked()
	{
		Play.Start();
		int friends = 0;
		Singleton<GameEventManager>.Inst.Subscribe(GE.FriendCountChanged, a => friends = (int)a["count"]);
		var tail = Play.Map.SpawnFriendCube(CubeSpec.table["plain"], Play.At(1, 1).ToVector3(0.5f));
		Play.Map.SpawnFriendCube(CubeSpec.table["plain"], Play.At(-1, 1).ToVector3(0.5f));
		Play.Control.OnForwardDown();
		Play.Until(() => friends == 2);
		Play.Control.OnForwardDown();
		Play.Seconds(0.5f);
		// Half a second after the second press the tail is still on its joining tile.
		Assert.Equal(Play.At(1, 1), Play.Tile(tail.transform));
		tail.transform.position = Play.At(1, 0).ToVector3(0.5f);
		Play.Control.OnForwardDown();
		Play.Until(() => friends == 1, 20);
	}

	[Fact]
	public void FallingDeathKeepsControlAndSkipsDeathSkills()
	{
		var game = Play.Start("alien");
		Play.Map[Play.At(0, 1)].tileType = TileType.HOLE;
		Play.Control.OnForwardDown();
		Play.Until(() => Play.Leader.IsFalling);
		Assert.True(Play.Control.controlStarted);
		Play.Until(() => game.session.over, 40);
		Assert.Single(Object.FindObjectsOfType<Cube>());
		Assert.True(Play.Leader.transform.position.y < 0);
	}

	[Theory]
	[InlineData("plain", TileType.TREE, false)]
	[InlineData("lumberjack", TileType.TREE, true)]
	[InlineData("ghost", TileType.TREE, true)]
	[InlineData("ghost", TileType.TRUNK, true)]
	[InlineData("lumberjack", TileType.TRUNK, false)]
	[InlineData("builder", TileType.HOLE, true)]
	[InlineData("plain", TileType.HOLE, false)]
	[InlineData("plain", TileType.FLOAT_LOG, true)]
	public void WhatStandsAheadBlocksOrNot(string resId, TileType ahead, bool passes)
	{
		Play.Start(resId);
		Play.Set(ahead, Play.At(0, 1));
		Play.Control.OnForwardDown();
		Play.Seconds(1);
		Assert.Equal(passes, Play.Tile(Play.Leader).y > Play.At(0, 1).y);
	}

	[Fact]
	public void LiveCubeBlocks()
	{
		Play.Start();
		Play.Map.SpawnFriendCube(CubeSpec.table["plain"], Play.At(0, 1).ToVector3(0.5f));
		Play.Control.OnForwardDown();
		Play.Seconds(1);
		Assert.Equal(Global.startPos, Play.Tile(Play.Leader));
	}

	[Fact]
	public void FloorsFollowTheirWeights()
	{
		Play.Start();
		var names = Enumerable.Range(0, 1000).Select(i => Play.Map.CreateFloor(new IntVec2(0, -50)).name).ToList();
		Assert.InRange(names.Count(n => n.StartsWith("grass_01")), 850, 950);
		Assert.DoesNotContain(names, n => n.StartsWith("grass_02"));
		for (int y = 0; y < Global.startPos.y; y++)
			for (int x = 0; x < 12; x++)
				Assert.Contains(Play.Map[new IntVec2(x, y)].tileType, new[] { TileType.FLOOR, TileType.TREE });
	}

	[Fact]
	public void GridWrapsAtTheSidesAndPastTheLastRow()
	{
		Play.Start();
		// Columns wrap, so -1 reaches column 11, and row 270 returns the same tile as row 30.
		Assert.Same(Play.Map[new IntVec2(11, 30)], Play.Map[new IntVec2(-1, 30)]);
		Assert.Same(Play.Map[new IntVec2(3, 30)], Play.Map[new IntVec2(3, 270)]);
	}

	[Theory]
	[InlineData(1, true)]
	[InlineData(2, false)]
	public void NailsOnBothSidesHintToMoveForward(int right, bool hint)
	{
		Play.Start();
		bool hinted = false;
		Singleton<GameEventManager>.Inst.Subscribe(GE.UseMoveForward, a => hinted = true);
		Play.Set(TileType.NAIL_BOARD, Play.At(-1, 1), Play.At(right, 1));
		Play.Control.OnForwardDown();
		Engine.Step(2);
		Play.Control.OnForwardDown();
		Play.Seconds(0.5f);
		Assert.Equal(Play.At(0, 1), Play.Tile(Play.Leader));
		Assert.Equal(hint, hinted);
	}
}
