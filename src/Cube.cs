using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A cube of the chain, or one stranded on the map. It rolls one tile per Move and reacts to the
/// tile it stands on.
/// </summary>
public class Cube : MonoBehaviour
{
	/// <summary>
	/// Callbacks of whoever owns the cube; any of them may be null.
	/// </summary>
	public class EventHandler
	{
		public Action<Cube, Vector3> OnMoveEnd;
		public Action<Cube, IntVec2> OnGiftPickup;
		public Action<Cube> OnDeath;
	}

	private enum State
	{
		Idle,
		Rolling,
		Falling,
		Dead,
	}

	public static Dictionary<MapDir, Vector3> DirectionTable = new Dictionary<MapDir, Vector3>
	{
		{ MapDir.North, Vector3.forward },
		{ MapDir.South, Vector3.back },
		{ MapDir.West, Vector3.left },
		{ MapDir.East, Vector3.right },
	};

	public static Dictionary<IntVec2, MapDir> VecToMapDirTable = new Dictionary<IntVec2, MapDir>
	{
		{ new IntVec2(0, 1), MapDir.North },
		{ new IntVec2(0, -1), MapDir.South },
		{ new IntVec2(-1, 0), MapDir.West },
		{ new IntVec2(1, 0), MapDir.East },
	};

	/// <summary>
	/// Seconds of one roll at speed factor 1.
	/// </summary>
	public const float baseRollTime = 0.25f;

	public CubeSpec spec;
	public bool isPlayer;
	public bool allowEnemyCollisionDamage;
	public EventHandler eventHandler;
	public MapDir moveDirAlt;
	public float modifierRollFactor = 1f;

	private Map map;
	private State state = State.Idle;
	private Vector3 fromPos;
	private Quaternion fromRot;
	private float rollProgress;

	public CubeSkill skill
	{
		get { return spec.skill; }
	}

	public bool IsIdle { get { return state == State.Idle; } }
	public bool IsRolling { get { return state == State.Rolling; } }
	public bool IsFalling { get { return state == State.Falling; } }
	public bool IsFallingOrDead { get { return state == State.Falling || state == State.Dead; } }

	public void Init(Map map, CubeSpec spec)
	{
		this.map = map;
		this.spec = spec;
		state = State.Idle;
	}

	/// <summary>
	/// A roll still under way is finished first, so a chain moved in the frame its rolls end keeps
	/// in step.
	/// </summary>
	public void Move(MapDir dir)
	{
		if (state == State.Rolling)
			EndRoll();
		if (state != State.Idle)
			return;
		moveDirAlt = dir;
		fromPos = transform.position;
		fromRot = transform.rotation;
		rollProgress = 0;
		state = State.Rolling;
	}

	void Update()
	{
		if (state != State.Rolling)
			return;
		var cc = CubeController.Inst;
		float speed = cc.stageRollFactor * cc.cubeRollFactor * cc.timeRollFactor * modifierRollFactor;
		rollProgress += Time.deltaTime * speed / baseRollTime;
		if (rollProgress >= 1f)
			EndRoll();
		else
			PoseRoll(rollProgress);
	}

	/// <summary>
	/// Tips over the leading bottom edge: the centre follows an arc, the cube turns 90°.
	/// </summary>
	void PoseRoll(float t)
	{
		var dir = DirectionTable[moveDirAlt];
		float lift = 0.5f * (Mathf.Sqrt(2f) - 1f) * Mathf.Sin(t * Mathf.PI);
		transform.position = fromPos + dir * t + Vector3.up * lift;
		transform.rotation = Quaternion.AngleAxis(90f * t, Vector3.Cross(Vector3.up, dir)) * fromRot;
	}

	void EndRoll()
	{
		PoseRoll(1f);
		var tile = transform.position.RoundToInt();
		transform.position = tile.ToVector3(0.5f);
		state = State.Idle;
		modifierRollFactor = 1f;
		if (eventHandler != null && eventHandler.OnMoveEnd != null)
			eventHandler.OnMoveEnd(this, fromPos);
		if (map[tile].tileType == TileType.CHEST && eventHandler != null && eventHandler.OnGiftPickup != null)
			eventHandler.OnGiftPickup(this, tile);
		ReactToCurrentTile();
	}

	/// <summary>
	/// Each reaction changes the tile or the cube's state, so calling this again does nothing more.
	/// </summary>
	public void ReactToCurrentTile()
	{
		if (!IsIdle)
			return;
		var tile = transform.position.RoundToInt();
		if (map.IsHollowAt(tile))
		{
			Fall(tile);
			return;
		}
		switch (map[tile].tileType)
		{
		case TileType.NAIL_BOARD:
			Die();
			break;
		case TileType.UNSTABLE_FLOOR:
			map.FallUnstableFloor(tile);
			break;
		case TileType.FLOWER:
			map.PickFlower(tile, 3);
			break;
		case TileType.KEY:
			map.PickKey(tile);
			break;
		case TileType.BOOSTER_AXE:
		case TileType.BOOSTER_LOG:
			var booster = MapUtils.GetObj<Booster>(transform.position);
			if (isPlayer && booster)
				CubeController.Inst.OnBoosterPickup(this, booster);
			break;
		}
	}

	/// <summary>
	/// The cube sinks into the hole and stays there as a corpse that fills it.
	/// </summary>
	void Fall(IntVec2 tile)
	{
		state = State.Falling;
		map.AddFloatingCorpse(transform);
		Singleton<GameEventManager>.Inst.Dispatch(GE.StartingFalling, new Hashtable { { "obj", gameObject }, { "p", tile } });
		if (eventHandler != null && eventHandler.OnDeath != null)
			eventHandler.OnDeath(this);
		transform.DOMoveY(-0.4f, 0.5f);
	}

	public void Die()
	{
		if (IsFallingOrDead)
			return;
		state = State.Dead;
		if (eventHandler != null && eventHandler.OnDeath != null)
			eventHandler.OnDeath(this);
		Destroy(gameObject, 0.5f);
	}

	void OnTriggerEnter(Collider col)
	{
		if (!allowEnemyCollisionDamage)
			return;
		var o = col.gameObject;
		if (o.GetComponent<Bee>() || o.GetComponent<Frog>() || o.GetComponent<Snake>() || o.GetComponent<Scorpion>()
			|| o.GetComponent<BunnyKing>() || o.GetComponent<ShooterFlower>()
			|| (o.GetComponent<BulletStraight>() && !BulletStraight.IsPlayerBullet(o)))
		{
			Die();
		}
	}
}
