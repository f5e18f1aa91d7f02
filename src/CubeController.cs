/*
 * Drives the player's group of cubes: one leader plus a friend queue that follows it tile by tile.
 * Update turns held buttons into a direction, moves the leader when it is idle, then re-chains the
 * queue with CubeSorter so each friend one tile behind its predecessor steps into that cube's old
 * spot. Cube callbacks arrive through two shared event handlers, one for the leader and one for
 * all friends. On leader death the first friend is promoted; with no friends left the session ends
 * after one second. Init must run before Update or any callback, since they use map and the
 * handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CubeController : Singleton<CubeController>
{
	private Map map;
	private Cube leader;
	/// <summary>
	/// Shared by every leader in turn; SetCubeAsLeader assigns it, so it must exist before the
	/// first call.
	/// </summary>
	public Cube.EventHandler leaderEventHandler;
	/// <summary>
	/// One instance shared by all recruited friends, assigned in AddToFriendQueue.
	/// </summary>
	public Cube.EventHandler friendEventHandler;
	/// <summary>
	/// Order matters: index 0 follows the leader directly and becomes the next leader, and the last
	/// entry is the tail that plants trees.
	/// </summary>
	private List<Cube> friends = new List<Cube>();
	public float stageRollFactor = 1f;
	public float cubeRollFactor = 1f;
	public float timeRollFactor = 1f;
	private Booster booster;
	private CubeSkill boosterSkill;
	/// <summary>
	/// Counts completed leader moves; drives the every-second-step sound and the fist-shooter
	/// firing interval.
	/// </summary>
	private int step;
	public bool controlStarted;
	private MapDir joystickMoveDir;
	/// <summary>
	/// False while a left or right press has not yet produced a move. A quick tap released before
	/// the leader is idle still moves once, because joystickMoveDir keeps West or East until the
	/// move runs and this flag turns true.
	/// </summary>
	private bool nextTouchExecuted = true;
	private bool leftPressed;
	private bool rightPressed;
	private bool forwardPressed;

	public Cube leaderCube
	{
		get
		{
			return leader;
		}
	}

	/// <summary>
	/// The four orthogonal neighbours scanned for cubes to recruit after each leader move.
	/// </summary>
	private static Vector3[] LookDirs = new Vector3[]
	{
		Cube.DirectionTable[MapDir.North],
		Cube.DirectionTable[MapDir.South],
		Cube.DirectionTable[MapDir.West],
		Cube.DirectionTable[MapDir.East]
	};

	/// <summary>
	/// Handlers are built before SetCubeAsLeader, which copies leaderEventHandler into the cube.
	/// </summary>
	public void Init(Map map, Cube playerCube)
	{
		this.map = map;
		leaderEventHandler = new Cube.EventHandler();
		leaderEventHandler.OnMoveEnd = OnLeaderMoveEnd;
		leaderEventHandler.OnGiftPickup = OnLeaderGiftPickup;
		leaderEventHandler.OnDeath = OnLeaderDeath;
		SetCubeAsLeader(playerCube);
		leader.transform.position = Global.startPos.ToVector3(0.5f);
		friendEventHandler = new Cube.EventHandler();
		friendEventHandler.OnMoveEnd = OnFriendMoveEnd;
		friendEventHandler.OnDeath = OnFriendDeath;
		Singleton<GameCamera>.Inst.FocusOnPlayer();
		// The Twins skill is used up here: the leader's skill becomes None and a second cube is
		// placed two tiles east, rotated to face the other way. It is not put into the friend
		// queue at this point.
		if (leader.skill == CubeSkill.Twins)
		{
			leader.spec.skill = CubeSkill.None;
			GameObject twin = Utils.MakeResObj<GameObject>("Cubes/gou02");
			twin.transform.SetParent(map.transform);
			twin.transform.rotation =
				Quaternion.AngleAxis(180f, Vector3.up);
			twin.transform.position =
				Utils.withY(Global.startPos.ToVector3(0f), 0.5f) +
				new Vector3(2f, 0f, 0f);
			twin.GetComponent<Cube>().Init(map, new CubeSpec("gou01", "Twins", string.Empty, CubeSkill.None));
		}
	}

	/// <summary>
	/// Used both at start and when a friend is promoted; it does not move the cube.
	/// </summary>
	public void SetCubeAsLeader(Cube cube)
	{
		leader = cube;
		leader.isPlayer = true;
		leader.allowEnemyCollisionDamage = true;
		leader.eventHandler = leaderEventHandler;
	}

	private void OnLeaderMoveEnd(Cube self, Vector3 fromPos)
	{
		IntVec2 tilePos = Utils.RoundToInt(leader.transform.position);
		map.ShowMapAt(tilePos, false);
		// Plays the step sound on every second move only.
		if (step % 2 == 0)
		{
			Singleton<AudioManager>.Inst.Play(Singleton<ResKeeper>.Inst.CubeStepClip, 1f);
		}
		// Scores only for northward progress: a move from tile y 3 to y 4 adds score, while
		// sideways moves do not.
		if (tilePos.y - Utils.RoundToInt(fromPos).y >= 1)
		{
			Singleton<GameEventManager>.Inst.Dispatch(GE.AddScore, null);
		}
		LookForNewFriends();
		// With no friends the leader plants on the tile it left; otherwise the tail does it in
		// OnFriendMoveEnd.
		if (self.skill == CubeSkill.PlantTrees && friends.Count == 0)
		{
			map.PlantTree(Utils.RoundToInt(fromPos));
		}
		if (self.skill == CubeSkill.NailStomper && map[tilePos].tileType == TileType.NAIL_BOARD)
		{
			map.CrushNail(tilePos);
		}
		step++;
		if (HasMemberSkill(CubeSkill.FistShooter))
		{
			int shooters = CountMemberSkill(CubeSkill.FistShooter);
			// Clamping keeps the divisor 5 - shooters between 1 and 4, so it never reaches zero.
			shooters = Mathf.Max(1, Mathf.Min(shooters, 4));
			// One shooter fires every 4th step, two every 3rd, three every 2nd, four or more every step.
			if (step % (5 - shooters) == 0)
			{
				GameObject bullet = Utils.MakeResObj<GameObject>("Floors/bullet_fist");
				bullet.transform.SetParent(map.transform, false);
				bullet
					.GetComponent<BulletStraight>()
					.Init(Utils.withY(self.transform.position, 0.5f), Vector3.forward, 8f, 6, "PlayerBullet");
			}
		}
		// Before the player takes control, a leader hemmed in on both sides by nail boards or
		// hollows triggers the forward-move event.
		if (!isControlStarted)
		{
			bool leftBlocked = false;
			if (MapUtils.GetObj<NailBoard>(self.transform.position + Vector3.left) != null ||
			    map.IsHollowAt(Utils.RoundToInt(self.transform.position + Vector3.left)))
			{
				leftBlocked = true;
			}
			bool rightBlocked = false;
			if (MapUtils.GetObj<NailBoard>(self.transform.position + Vector3.right) != null ||
			    map.IsHollowAt(Utils.RoundToInt(self.transform.position + Vector3.right)))
			{
				rightBlocked = true;
			}
			if (leftBlocked && rightBlocked)
			{
				Singleton<GameEventManager>.Inst.Dispatch(GE.UseMoveForward, null);
			}
		}
	}

	/// <summary>
	/// Only one booster is active at a time: the old one is force-expired before the new one is
	/// wired up, and boosterSkill is set last.
	/// </summary>
	public void OnBoosterPickup(Cube self, Booster newBooster)
	{
		if (booster)
		{
			booster.ForceExpire();
		}
		booster = newBooster;
		booster.transform.SetParent(map.transform);
		booster.OnBoosterExpired += OnBoosterExpired;
		booster.FollowLeaderAsStatus(self);
		map.PickBooster(Utils.RoundToInt(self.transform.position));
		boosterSkill = newBooster.boosterSkill;
	}
	
	private void OnBoosterExpired()
	{
		booster = null;
		boosterSkill = CubeSkill.None;
	}

	private void OnLeaderGiftPickup(Cube self, IntVec2 tileCoords)
	{
		// Integer Range excludes the maximum, giving 25 to 49 coins.
		int coins = UnityEngine.Random.Range(25, 50);
		// A key opens the chest and is consumed; without one a NeedKey marker is attached one unit
		// above the chest.
		if (Singleton<GameManager>.Inst.session.keyCount > 0)
		{
			map.OpenChest(coins, tileCoords);
			Singleton<GameManager>.Inst.session.keyCount--;
		}
		else
		{
			var chest = MapUtils.GetObj<Chest>(tileCoords.ToVector3(0f));
			var needKeyObj = Utils.MakeResObj<GameObject>("NeedKey");
			needKeyObj.transform.SetParent(chest.transform, false);
			needKeyObj.transform.localPosition = Vector3.up;
		}
	}

    private void OnLeaderDeath(Cube self)
    {
        // Input is cleared only when the cube did not fall; TimeWarp and DyingScream likewise fire
        // only on non-falling deaths.
        if (!self.IsFalling)
        {
            ClearMove();
        }
        if (self.skill == CubeSkill.TimeWarp && !self.IsFalling)
        {
            AlienWarp(self);
        }
        if (self.skill == CubeSkill.DyingScream && !self.IsFalling)
        {
            AnimLib.CreateCubicWave(null, self.transform.position.withY(0f));
            DyingScream();
        }
        // Resource id and spawn point are taken from the dead cube before promotion, and the
        // delayed end-of-session call keeps these captured values.
        var cubeResId = self.spec.resId;
        var nextSpawn = FindNextSpawnPosition(self.transform.position.RoundToInt());
        if (!SetNextCubeAsPlayer())
        {
            Singleton<FuncRunner>.Inst.Run(1f, delegate
            {
                Singleton<GameManager>.Inst.EndGameSession(cubeResId, nextSpawn, false);
            }, null);
        }
    }
    
    private void OnFriendMoveEnd(Cube self, Vector3 fromPos)
    {
        // Only the last cube in the queue plants, and only if the leader or any friend has
        // PlantTrees.
        if (friends.IndexOf(self) == friends.Count - 1 && HasMemberSkill(CubeSkill.PlantTrees))
        {
            map.PlantTree(fromPos.RoundToInt());
        }
    }
    
    private void OnFriendDeath(Cube self)
    {
        if (self.skill == CubeSkill.TimeWarp && !self.IsFalling)
        {
            AlienWarp(self);
        }
        if (self.skill == CubeSkill.DyingScream && !self.IsFalling)
        {
            AnimLib.CreateCubicWave(null, self.transform.position.withY(0f));
            DyingScream();
        }
        // Removing the cube keeps it from being chosen by SetNextCubeAsPlayer or counted by the
        // skill queries.
        friends.Remove(self);
        DispatchFriendCountChanged();
    }
    
    /// <summary>
    /// Scans rows 1 to 29 ahead, three columns each from left to right, and returns the first floor
    /// tile. From (4,10) it checks (3,11), (4,11), (5,11), (3,12) and onward; with no floor found
    /// it returns the tile straight ahead.
    /// </summary>
    private IntVec2 FindNextSpawnPosition(IntVec2 p)
    {
        for (var i = 1; i < 30; i++)
        {
            for (var j = -1; j < 2; j++)
            {
                var candidate = p + new IntVec2(j, i);
                if (map[candidate].tileType == TileType.FLOOR)
                {
                    return candidate;
                }
            }
        }
        return p + new IntVec2(0, 1);
    }

	/// <summary>
	/// When a floor tile is found, spawns an alien friend cube there that grows from zero to full
	/// scale over half a second, with a spawn particle destroyed after one second.
	/// </summary>
	private void AlienWarp(Cube self)
	{
		IntVec2? warpPos = FindAlienWarpPosition(self.transform.position.RoundToInt());
		if (warpPos != null)
		{
			int index = UnityEngine.Random.Range(0, CubeSpec.table.Count);
			CubeSpec spec = CubeSpec.table["alien"];

			GameObject alien = map.SpawnFriendCube(spec, warpPos.Value.ToVector3(0.5f));
			alien.transform.localScale = Vector3.zero;
			alien.transform.DOScale(Vector3.one, 0.5f);
			GameObject particle = UnityEngine.Object.Instantiate<GameObject>(Singleton<ResKeeper>.Inst.SpawnParticle);
			particle.transform.SetParent(map.transform, false);
			particle.transform.position = alien.transform.position.withY(0.1f);
			UnityEngine.Object.Destroy(particle, 1f);
		}
	}

	/// <summary>
	/// Up to 20 random tries at 5 to 7 rows ahead and exactly 3 columns to either side, because
	/// integer Range excludes its maximum; returns null if none lands on floor.
	/// </summary>
	public IntVec2? FindAlienWarpPosition(IntVec2 p)
	{
		for (var i = 0; i < 20; i++)
		{
			var dy = UnityEngine.Random.Range(5, 8);
			var dx = UnityEngine.Random.Range(3, 4) * Utils.RandomSignInt();
			var candidate = p + new IntVec2(dx, dy);
			if (map[candidate].tileType == TileType.FLOOR)
			{
				return candidate;
			}
		}
		return null;
	}

	/// <summary>
	/// Kills every frog, bee, scorpion, snake and shooter flower in the scene; straight bullets and
	/// BunnyKing objects are destroyed outright instead.
	/// </summary>
	public void DyingScream()
	{
		Frog[] frogs = UnityEngine.Object.FindObjectsOfType<Frog>();
		foreach (Frog frog in frogs)
		{
			frog.Die();
		}
		Bee[] bees = UnityEngine.Object.FindObjectsOfType<Bee>();
		foreach (Bee bee in bees)
		{
			bee.Die();
		}
		Scorpion[] scorpions = UnityEngine.Object.FindObjectsOfType<Scorpion>();
		foreach (Scorpion scorpion in scorpions)
		{
			scorpion.Die();
		}
		Snake[] snakes = UnityEngine.Object.FindObjectsOfType<Snake>();
		foreach (Snake snake in snakes)
		{
			snake.Die();
		}
		ShooterFlower[] shooterFlowers = UnityEngine.Object.FindObjectsOfType<ShooterFlower>();
		foreach (ShooterFlower shooterFlower in shooterFlowers)
		{
			shooterFlower.Die();
		}
		BulletStraight[] bullets = UnityEngine.Object.FindObjectsOfType<BulletStraight>();
		foreach (BulletStraight bulletStraight in bullets)
		{
			UnityEngine.Object.Destroy(bulletStraight.gameObject);
		}
		BunnyKing[] bunnyKings = UnityEngine.Object.FindObjectsOfType<BunnyKing>();
		foreach (BunnyKing bunnyKing in bunnyKings)
		{
			UnityEngine.Object.Destroy(bunnyKing.gameObject);
		}
	}

	/// <summary>
	/// Drops 50 coins around the leader at random gaps of up to 0.2 seconds, stopping early if the
	/// leader is gone. Each coin stops colliding and turns kinematic after 1.5 seconds.
	/// </summary>
	private IEnumerator RainCoins()
	{
		int count = 0;
		while (count < 50)
		{
			if (leader == null)
			{
				break;
			}
			Action action = new Action(() =>
			{
				Vector3 leaderPos = leader.transform.position;
				GameObject coin = Utils.MakeResObj<GameObject>("Floors/gold_coin");
				Rigidbody body = coin.GetComponent<Rigidbody>();
				body.name = "gcoin" + UnityEngine.Random.Range(0, 999999);
				body.position = leaderPos + new Vector3(UnityEngine.Random.Range(-4f, 4f), 8f, UnityEngine.Random.Range(-4f, 4f));
				body.rotation = Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f);
				body.velocity = new Vector3(0f, -3f, 0f);
				Vector3 torque = new Vector3(0f, UnityEngine.Random.Range(0.5f, 1f) * Utils.RandomSign(), 0f) * 800f;
				body.AddTorque(torque, ForceMode.Acceleration);
				Singleton<FuncRunner>.Inst.Run(1.5f, delegate
				{
					if (body)
					{
						body.detectCollisions = false;
						body.isKinematic = true;
					}
				}, null);
			});
			action();
			yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.2f));
			count++;
		}
		yield break;
	}

	/// <summary>
	/// Returns true if any friend or the leader has the skill.
	/// </summary>
	public bool HasMemberSkill(CubeSkill skill)
	{
		for (int i = 0; i < friends.Count; i++)
		{
			if (friends[i].skill == skill)
			{
				return true;
			}
		}
		return leader.skill == skill;
	}

	public int CountMemberSkill(CubeSkill skill)
	{
		int count = 0;
		for (int i = 0; i < friends.Count; i++)
		{
			if (friends[i].skill == skill)
			{
				count++;
			}
		}
		if (leader.skill == skill)
		{
			count++;
		}
		return count;
	}

	/// <summary>
	/// Promotes the front friend and reports the smaller count; returns false when the queue is
	/// empty.
	/// </summary>
	private bool SetNextCubeAsPlayer()
	{
		if (friends.Count > 0)
		{
			Cube cube = friends[0];
			friends.RemoveAt(0);
			DispatchFriendCountChanged();
			SetCubeAsLeader(cube);
			return true;
		}
		return false;
	}

	private void LookForNewFriends()
	{
		Cube self = leader;
		for (int i = 0; i < LookDirs.Length; i++)
		{
			Cube cube = MapUtils.GetObj<Cube>(self.transform.position + LookDirs[i] * 1.1f);
			// Skips cubes already queued and ones that are falling or dead, and removes the
			// recruit's text bubble.
			if (cube != null && !friends.Contains(cube) && !cube.IsFallingOrDead)
			{
				AddToFriendQueue(cube);
				TextBubble bubble = cube.GetComponentInChildren<TextBubble>();
				if (bubble && bubble.gameObject)
				{
					UnityEngine.Object.Destroy(bubble.gameObject);
				}
			}
		}
	}

	private void AddToFriendQueue(Cube cube)
	{
		cube.isPlayer = false;
		cube.eventHandler = friendEventHandler;
		cube.allowEnemyCollisionDamage = true;
		friends.Add(cube);
		// Indexes the clip table by resource id, so every recruitable cube needs an entry there.
		AudioClip clip = Singleton<ResKeeper>.Inst.CubeAudioClipTable[cube.spec.resId];
		Singleton<AudioManager>.Inst.Play(clip, UnityEngine.Random.Range(0.95f, 1.05f));
		DispatchFriendCountChanged();
	}

	private void DispatchFriendCountChanged()
	{
		var hashtable = new Hashtable();
		hashtable.Add("count", friends.Count);
		Singleton<GameEventManager>.Inst.Dispatch(GE.FriendCountChanged, hashtable);
	}

	/// <summary>
	/// Returns false when the move is blocked, so Update leaves friends in place. A tree blocks
	/// unless the leader or booster has TreeStomper, which cuts it first, or the cube is a Ghost. A
	/// trunk blocks non-ghosts. A live cube on the target tile also blocks. BridgeBuilder fills a
	/// hollow before the move.
	/// </summary>
	private bool MoveLeaderCube(Cube cube, MapDir dir)
	{
		Vector3 nextPos = cube.transform.position + Cube.DirectionTable[dir];
		IntVec2 tilePos = Utils.RoundToInt(nextPos);
		if (map[tilePos].tileType == TileType.TREE)
		{
			if (leader.skill == CubeSkill.TreeStomper || boosterSkill == CubeSkill.TreeStomper)
			{
				map.CutTree(tilePos);
				Singleton<AudioManager>.Inst.RandomPlay(new AudioClip[]
				{
					Resources.Load<AudioClip>("Sound/Treant")
				});
			}
			else if (cube.skill != CubeSkill.Ghost)
			{
				return false;
			}
		}
		if (map.IsHollowAt(tilePos) && (leader.skill == CubeSkill.BridgeBuilder || boosterSkill == CubeSkill.BridgeBuilder))
		{
			map.PutLogInWater(tilePos);
		}
		if (map[tilePos].tileType == TileType.TRUNK && cube.skill != CubeSkill.Ghost)
		{
			return false;
		}
		Cube blocker = MapUtils.GetObj<Cube>(nextPos);
		if (blocker && !blocker.IsFallingOrDead)
		{
			return false;
		}
		cube.Move(dir);
		return true;
	}

	/// <summary>
	/// Turns the one-tile offset into a MapDir through VecToMapDirTable; Update calls this only for
	/// targets at distance 1.
	/// </summary>
	private static void MoveFriendCube(Cube cube, Vector3 nextPos)
	{
		IntVec2 nextTile = Utils.RoundToInt(nextPos);
		IntVec2 tile = Utils.RoundToInt(cube.transform.position);
		cube.Move(Cube.VecToMapDirTable[nextTile - tile]);
	}

	public void ClearMove()
	{
		joystickMoveDir = MapDir.None;
		nextTouchExecuted = true;
		controlStarted = false;
	}

	/// <summary>
	/// Iterates a copy because a reaction can kill a friend, and OnFriendDeath then removes it from
	/// the list.
	/// </summary>
	public void ReactToTile()
	{
		leader.ReactToCurrentTile();
		foreach (Cube cube in friends.ToArray())
		{
			if (cube != null && cube.gameObject != null)
			{
				cube.ReactToCurrentTile();
			}
		}
	}

    private void Update()
    {
        if (leader == null)
        {
            return;
        }
        if (!controlStarted)
        {
            return;
        }
        // Held buttons take priority left, then right, then forward; with nothing held and the
        // last tap already executed, the group keeps rolling north.
        if (leftPressed)
        {
            joystickMoveDir = MapDir.West;
        }
        else if (rightPressed)
        {
            joystickMoveDir = MapDir.East;
        }
        else if (forwardPressed)
        {
            joystickMoveDir = MapDir.North;
        }
        else if (nextTouchExecuted)
        {
            joystickMoveDir = MapDir.North;
        }
        // Each friend slows the group by 0.09, down to a floor of 0.5: 3 friends give 0.73, while
        // 6 friends would give 0.46 and are clamped to 0.5.
        cubeRollFactor = Mathf.Max(0.5f, 1f - friends.Count * 0.09f);
        if (leader.IsRolling && joystickMoveDir != MapDir.None)
        {
            MapDir moveDir = joystickMoveDir;
            // A direction change during a roll sets the 0.75 turn modifier on the leader and on
            // every friend.
            if (moveDir != leader.moveDirAlt)
            {
                float turnRollFactor = 0.75f;
                leader.modifierRollFactor = turnRollFactor;
                for (int j = 0; j < friends.Count; j++)
                {
                    friends[j].modifierRollFactor = turnRollFactor;
                }
            }
        }
        // A new move starts only once the leader is idle.
        if (!leader.IsIdle || joystickMoveDir == MapDir.None)
        {
            return;
        }
        MapDir dir = joystickMoveDir;
        nextTouchExecuted = true;
        // The leader's tile before the move is the target for the first friend.
        Vector3 position = leaderCube.transform.position;
        if (!MoveLeaderCube(leaderCube, dir))
        {
            return;
        }
        // Count is taken before removing destroyed entries and sorting, so any drop is reported
        // once below.
        int count = friends.Count;
        
        friends.RemoveAll((Cube x) => x == null);
        CubeSorter.Sort(ref friends, leader);
        for (int i = 0; i < friends.Count; i++)
        {
            Cube cube = friends[i];
            IntVec2 tile = Utils.RoundToInt(cube.transform.position);
            // Each friend chases the cube ahead of it, which already moved or was left in place;
            // friends farther than one tile stay where they are.
            Vector3 target = (i == 0) ? position : friends[i - 1].transform.position;
            int distance = tile.RectDistance(Utils.RoundToInt(target));
            if (distance == 1)
            {
                MoveFriendCube(cube, target);
            }
        }
        if (count != friends.Count)
        {
            DispatchFriendCountChanged();
        }
    }

	public bool isControlStarted
	{
		get
		{
			 return controlStarted;
		}
	}

	public void OnLeftDown()
	{
		controlStarted = true;
		nextTouchExecuted = false;
		leftPressed = true;
	}

	public void OnLeftUp()
	{
		leftPressed = false;
	}

	public void OnRightDown()
	{
		controlStarted = true;
		nextTouchExecuted = false;
		rightPressed = true;
	}

	public void OnRightUp()
	{
		rightPressed = false;
	}

	/// <summary>
	/// Toggles automatic movement, so pressing forward also pauses and resumes.
	/// </summary>
	public void OnForwardDown()
	{
		controlStarted = !controlStarted;
	}

	public void OnForwardUp()
	{
	}

	/// <summary>
	/// Rebuilds the queue depth-first from the leader, adding each live cube adjacent to the last
	/// one added. Cubes that cannot be reached through adjacent cubes, or that are falling or dead,
	/// are left out of the new list and so drop out of the queue.
	/// </summary>
	private class CubeSorter
	{
		public static void Sort(ref List<Cube> queue, Cube root)
		{
			List<Cube> sorted = new List<Cube>(queue.Count);
			SearchBody(queue, root, sorted);
			queue = sorted;
		}

		private static void SearchBody(List<Cube> queue, Cube root, List<Cube> freshQueue)
		{
			// The index is not advanced after a removal, because the next cube has shifted into
			// slot i and the recursion may have removed more.
			if (IsLeaf(queue, root))
			{
				return;
			}
			int i = 0;
			while (i < queue.Count)
			{
				Cube cube = queue[i];
				if (IsAdjacent(root, cube) && !cube.IsFallingOrDead)
				{
					freshQueue.Add(cube);
					queue.Remove(cube);
					SearchBody(queue, cube, freshQueue);
				}
				else
				{
					i++;
				}
			}
		}

		private static bool IsAdjacent(Cube root, Cube other)
		{
			// RectDistance gives an integer, so this allows a distance of 0 or 1, including a cube
			// on the same tile.
			return Utils.RoundToInt(other.transform.position)
			       .RectDistance(Utils.RoundToInt(root.transform.position)) <= 1.1f;
		}

		/// <summary>
		/// Counts falling cubes as neighbours too; the loop in SearchBody still skips them.
		/// </summary>
		private static bool IsLeaf(List<Cube> queue, Cube root)
		{
			for (int i = 0; i < queue.Count; i++)
			{
				if (IsAdjacent(root, queue[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
}
