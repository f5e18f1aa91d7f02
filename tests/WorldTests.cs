/*
 * Checks cube skills, pickups, tile behaviours, creatures and stage events in games built by
 * Play.Start, which mostly takes a cube resId to choose the leader. Tests press forward and wait
 * on the score, on objects appearing or being destroyed, or on the session ending. They then
 * assert on tile types, layers, positions and components found in the scene. Checks such as !bee,
 * Assert.False(snake) and Assert.True(booster) rely on Unity's bool conversion, which is false for
 * destroyed objects.
 */
using System.Collections;
using System.Linq;
using MapExt;
using UnityEngine;
using Xunit;

public class WorldTests
{
	[Fact]
	public void TwinsStartsWithItsTwin()
	{
		Play.Start("gou01");
		var twin = Object.FindObjectsOfType<Cube>().Single(c => c != Play.Leader);
		Assert.Equal(Play.At(2, 0), Play.Tile(twin));
		Assert.Equal(CubeSkill.None, Play.Leader.skill);
	}

	[Fact]
	public void GardenerPlantsWhereItLeft()
	{
		var game = Play.Start("gardener");
		Play.Control.OnForwardDown();
		Play.Until(() => game.session.score == 1);
		Assert.Equal(TileType.TREE, Play.Map[Global.startPos].tileType);
		Assert.NotNull(MapUtils.GetObj<Tree>(Global.startPos.ToVector3(0)));
	}

	[Fact]
	public void StomperCrushesNails()
	{
		var game = Play.Start("stomper");
		Play.Set(TileType.NAIL_BOARD, Play.At(0, 1));
		Play.Control.OnForwardDown();
		Play.Until(() => game.session.score == 2);
		Assert.Equal(TileType.NAIL_BOARD_CRUSHED, Play.Map[Play.At(0, 1)].tileType);
		Assert.False(Play.Leader.IsFallingOrDead);
	}

	[Fact]
	public void FistsKillCreaturesAhead()
	{
		Play.Start("boxer");
		var bee = Play.Map.CreateBee(Play.At(0, 8), new IntVec2(0, -1)).GetComponent<Bee>();
		// Zeroing velocity keeps the bee in the leader's column.
		bee.velocity = Vector3.zero;
		Play.Set(TileType.SHOOTER_FLOWER, Play.At(0, 9));
		var flower = Object.FindObjectOfType<ShooterFlower>();
		Play.Control.OnForwardDown();
		Play.Until(() => Object.FindObjectOfType<BulletStraight>() != null);
		Assert.Equal(LayerMask.NameToLayer("PlayerBullet"), Object.FindObjectOfType<BulletStraight>().gameObject.layer);
		Play.Until(() => !bee && !flower, 30);
		Assert.Equal(TileType.FLOOR, Play.Map[Play.At(0, 9)].tileType);
		Assert.False(Play.Leader.IsFallingOrDead);
	}

	[Fact]
	public void FiveFistShootersFireEveryStep()
	{
		var game = Play.Start("boxer");
		foreach (var p in new[] { Play.At(1, 1), Play.At(-1, 1), Play.At(1, 2), Play.At(-1, 2) })
			Play.Map.SpawnFriendCube(CubeSpec.table["boxer"], p.ToVector3(0.5f));
		Play.Control.OnForwardDown();
		Play.Until(() => game.session.score == 2);
		Assert.Equal(5, Play.Control.CountMemberSkill(CubeSkill.FistShooter));
		Assert.NotNull(Object.FindObjectOfType<BulletStraight>());
	}

	[Fact]
	public void AlienComesBackAhead()
	{
		var game = Play.Start("alien");
		Play.Control.OnForwardDown();
		Play.Until(() => game.session.score == 2);
		var dead = Play.Leader;
		dead.Die();
		Assert.False(Play.Control.controlStarted);
		var alien = Object.FindObjectsOfType<Cube>().Single(c => c != dead);
		var d = Play.Tile(alien) - Play.Tile(dead);
		Assert.Equal(3, System.Math.Abs(d.x));
		Assert.InRange(d.y, 5, 7);
		Assert.Equal("alien", alien.spec.resId);
	}

	[Fact]
	public void DyingScreamClearsCreatures()
	{
		Play.Start("screamer");
		var bee = Play.Map.CreateBee(Play.At(4, 10), new IntVec2(0, -1));
		var snake = Play.Map.CreateSnake(Play.At(-4, 10), new IntVec2(0, -1));
		Play.Leader.Die();
		Engine.Step();
		Assert.False(bee);
		Assert.False(snake);
		Assert.NotNull(Object.FindObjectOfType<BarWave>());
	}

	[Fact]
	public void FlowersKeysAndChestsPay()
	{
		var game = Play.Start();
		Play.Set(TileType.FLOWER, Play.At(0, 1));
		Play.Set(TileType.CHEST, Play.At(0, 2));
		Play.Set(TileType.KEY, Play.At(0, 3));
		Play.Set(TileType.CHEST, Play.At(0, 4));
		Play.Control.OnForwardDown();
		Play.Until(() => game.session.score == 2);
		Assert.Equal(3, game.session.coins);
		Assert.Equal(TileType.CHEST, Play.Map[Play.At(0, 2)].tileType);
		Assert.NotNull(MapUtils.GetObj<Chest>(Play.At(0, 2).ToVector3(0)).GetComponentInChildren<TextBubble>());
		Play.Until(() => game.session.score == 3);
		Assert.Equal(1, game.session.keyCount);
		Play.Until(() => game.session.score == 4);
		Assert.Equal(0, game.session.keyCount);
		Assert.Equal(TileType.FLOOR, Play.Map[Play.At(0, 4)].tileType);
		Play.Seconds(2);
		Assert.InRange(game.session.coins, 3 + 25, 3 + 49);
	}

	[Fact]
	public void UnstableFloorShowsThenShakesIntoAHole()
	{
		var game = Play.Start();
		Play.Set(TileType.UNSTABLE_FLOOR, Play.At(0, 1));
		// The tile transform is captured now so the same object can be checked after it sinks.
		var tile = Play.Field<System.Collections.Generic.Dictionary<IntVec2, Transform>>(Play.Map, "activeTiles")[Play.At(0, 1)];
		Play.Control.OnForwardDown();
		Play.Until(() => game.session.score == 1);
		Assert.Equal(TileType.UNSTABLE_FLOOR_SHAKING, Play.Map[Play.At(0, 1)].tileType);
		Play.Seconds(1.6f);
		Assert.Equal(TileType.HOLE, Play.Map[Play.At(0, 1)].tileType);
		Play.Seconds(0.8f);
		Assert.True(tile.position.y < -1);
	}

	[Fact]
	public void AxeBoosterCutsTreesBlinksAndExpires()
	{
		Play.Start();
		Play.Set(TileType.BOOSTER_AXE, Play.At(0, 1));
		Play.Set(TileType.TREE, Play.At(0, 3));
		Play.Control.OnForwardDown();
		Play.Until(() => Play.Map[Play.At(0, 1)].tileType == TileType.FLOOR);
		float picked = Time.time;
		var booster = Object.FindObjectOfType<Booster>();
		var view = booster.GetComponentInChildren<MeshRenderer>();
		Play.Until(() => Play.Tile(Play.Leader).y > Play.At(0, 3).y);
		Play.Control.OnForwardDown();
		Play.Until(() => Time.time >= picked + 4.6f);
		Assert.True(view.enabled);
		Play.Until(() => !view.enabled, 6);
		Play.Until(() => Time.time >= picked + 6.9f);
		Assert.True(booster);
		Play.Until(() => !booster, 9);
	}

	[Fact]
	public void LotusLeafSinksAndTheCorpseFillsIt()
	{
		var game = Play.Start();
		var friend = Play.Map.SpawnFriendCube(CubeSpec.table["plain"], Play.At(1, 1).ToVector3(0.5f)).GetComponent<Cube>();
		Play.Set(TileType.LOTUS_LEAF, Play.At(0, 3));
		var leaf = Object.FindObjectOfType<LotusLeaf>();
		Play.Control.OnForwardDown();
		Play.Until(() => Play.Leader == friend);
		Assert.Equal(TileType.HOLE, Play.Map[Play.At(0, 3)].tileType);
		Assert.False(Play.Map.IsHollowAt(Play.At(0, 3)));
		Play.Until(() => Play.Tile(friend).y > Play.At(0, 3).y);
		Assert.False(friend.IsFallingOrDead);
		Assert.True(!leaf || leaf.transform.position.y < 0);
	}

	[Fact]
	public void SunkLeafLeavesItsCell()
	{
		Play.Start();
		Play.Set(TileType.LOTUS_LEAF, Play.At(0, 1));
		Play.Map[Play.At(-1, 17)].tileType = TileType.LOTUS_LEAF;
		var sunk = Object.FindObjectsOfType<LotusLeaf>().Single(l => Play.Tile(l) == Play.At(0, 1));
		// The event carries the falling object under obj and the cell as a nullable IntVec2 under
		// p.
		Singleton<GameEventManager>.Inst.Dispatch(GE.StartingFalling, new Hashtable { { "obj", Play.Leader.gameObject }, { "p", (IntVec2?)Play.At(0, 1) } });
		Play.Seconds(1);
		Play.Map.ShowMapAt(Play.At(0, 1));
		var leaf = Object.FindObjectsOfType<LotusLeaf>().Single(l => Play.Tile(l) == Play.At(-1, 17));
		Assert.Same(sunk, leaf);
		Play.Map.ShowMapAt(Play.At(0, 9));
		Play.Seconds(5);
		Assert.True(leaf.gameObject.activeSelf);
		Assert.Equal(0f, leaf.transform.position.y);
	}

	[Fact]
	public void BeeStingKills()
	{
		var game = Play.Start();
		Play.Map.CreateBee(Play.At(0, 3), new IntVec2(0, -1));
		Play.Until(() => game.session.over, 150);
	}

	[Fact]
	public void SnakeBitesThenGoesWithItsTail()
	{
		var game = Play.Start();
		var snake = Play.Map.CreateSnake(Play.At(0, 3), new IntVec2(0, -1));
		var tail = Play.Map.transform.FindChild("snake_tail");
		Play.Until(() => game.session.over, 150);
		Play.Until(() => !snake, 240);
		Assert.False(tail);
	}

	[Fact]
	public void FrogRainFallsThenClears()
	{
		Play.Start();
		Engine.Step();
		Play.Map.currentStage.randomEvent = StageEvent.FrogRain;
		Engine.Step();
		Assert.Equal(WeatherSystem.Weather.Rainy, WeatherSystem.Inst.weather);
		Play.Until(() => Object.FindObjectsOfType<Frog>().Any(f => f.transform.position.y < 0.1f), 60);
		Play.Until(() => WeatherSystem.Inst.weather == WeatherSystem.Weather.Sunny, 1200);
	}

	[Fact]
	public void BunnyKingChargesTheChain()
	{
		var game = Play.Start();
		Engine.Step();
		Play.Map.currentStage.randomEvent = StageEvent.BunnyGiant;
		Engine.Step();
		var bunny = Object.FindObjectOfType<BunnyKing>();
		Assert.Equal(Play.At(0, 16), Play.Tile(bunny));
		Play.Until(() => game.session.over, 240);
	}

	[Fact]
	public void ShooterFlowerShootsTheLeader()
	{
		var game = Play.Start();
		Play.Set(TileType.SHOOTER_FLOWER, Play.At(0, 4));
		Play.Until(() => Object.FindObjectOfType<BulletStraight>() != null, 90);
		Assert.NotEqual(LayerMask.NameToLayer("PlayerBullet"), Object.FindObjectOfType<BulletStraight>().gameObject.layer);
		Play.Until(() => game.session.over, 90);
	}
}
