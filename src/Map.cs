/*
 * Builds and streams an endlessly extending tile map as a MonoBehaviour. Stage lists come from a
 * difficulty chain and are rendered into a cell grid, and ExpandMap writes a new batch whenever
 * the leader cube reaches the last stage. Each frame Update finds the leader's stage, expands if
 * needed, spawns friends, bees, snakes and stage events, and UpdateFloors moves the visible window
 * so ShowMapAt creates pooled tile objects ahead and drops those left behind. Gameplay calls such
 * as CutTree or PickFlower change a cell's tileType and its live object in activeTiles together.
 * Update reads mapStage and grid, which Init fills and Clear empties.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MovementEffects;

public class Map : MonoBehaviour {
	public GameObject  sea1;
	public GameObject  sea2;
	
	/// <summary>
	/// Stages covering the rows from basePosOffset upward, in order; GetStage and GetStageIndex
	/// walk it with running lengths.
	/// </summary>
	List <MapExt.Stage>   mapStage;

	/// <summary>
	/// Live tile object per map cell inside the visible rectangle; ShowMapAt adds and removes
	/// entries, and the tile-changing methods swap objects in it.
	/// </summary>
	Dictionary <IntVec2, Transform>   activeTiles = new Dictionary<IntVec2, Transform>();
	/// <summary>
	/// Visible window relative to the leader's cell: x from -10 to 9 and y from -7 to 16, both ends
	/// included. UpdateFloors rewrites min.y as the trailing edge moves.
	/// </summary>
	IntVec2    visibleRectMin = new IntVec2(-10, -7);
	IntVec2    visibleRectMax = new IntVec2(9, 16);
	/// <summary>
	/// Rectangle shown by the last ShowMapAt call, in absolute cells; the next call diffs against
	/// it.
	/// </summary>
	IntRect    activeVisibleRect = new IntRect(new IntVec2(0,0), new IntVec2(0,0));

	/// <summary>
	/// Rows per generated block; the grid is built with twice this many rows, and each ExpandMap
	/// fills less than one block.
	/// </summary>
	static int  mapBlockLength = 120;
	static int  mapBlockWidth = 12;

	/// <summary>
	/// Shared hole cell returned for every row below zero.
	/// </summary>
	static readonly MapExt.Cell edgeCell = new MapExt.Cell(TileType.HOLE);

	/// <summary>
	/// Static, so it counts stages across every call and Clear does not reset it; it gates the
	/// early difficulty clamp in GenerateStages.
	/// </summary>
	static int generatedStageCount = 0;

	float beeTime;
	float scorpionTime;
	float frogTime;
	float cloudSpawnTimer = 0;
	float cloudSpawnInterval = 1f;

	/// <summary>
	/// World row of the trailing edge; UpdateFloors raises it over time, and tiles behind it fall
	/// away.
	/// </summary>
	float    edgeLine;

	/// <summary>
	/// Row at which the first entry of mapStage begins.
	/// </summary>
	int    basePosOffset = 0;

	CircularArray2D <MapExt.Cell>    grid;

	/// <summary>
	/// Reusable buffer that MapUtils.GetNoAlloc fills in IsValidSpawnPoint.
	/// </summary>
	GameObject[] cacheObjs = new GameObject[MapUtils.cacheSize];

	/// <summary>
	/// Stage the leader is in; Update sets its randomEvent to None after firing it.
	/// </summary>
	public MapExt.Stage      currentStage;

	/// <summary>
	/// Cells where a floating corpse lies; IsHollowAt treats those cells as solid.
	/// </summary>
	Dictionary <IntVec2, Transform>  corpseTable = new Dictionary <IntVec2, Transform>();

	/// <summary>
	/// Kept so Clear can unsubscribe the same delegate instance that Init subscribed.
	/// </summary>
	System.Action<Hashtable>  startingFallingHandler;

	/// <summary>
	/// Builds a grid 12 columns by 240 rows. The first GenerateStages call starts from the padding
	/// stage, so the rows run padding, then the starting stage, then easy stages.
	/// </summary>
	public void Init() {
		grid = new CircularArray2D<MapExt.Cell>(mapBlockWidth, mapBlockLength * 2);
		mapStage = GenerateStages(mapBlockLength);
		//Init Map
		MapExt.Cell[,] gridCells = GenerateMap (mapStage, mapBlockWidth);
		for (int i = 0; i < gridCells.GetLength(0); ++i) {
			for (int j = 0; j < gridCells.GetLength(1); ++j) {
				grid [i, j] = gridCells [i, j];
			}
		}
		// Lotus leaves sink through this event handler when something starts falling on them.
		// Clear takes it off again.
		startingFallingHandler = args => OnStartFallingInTile(args["obj"] as GameObject, args["p"] as IntVec2?);
		Singleton<GameEventManager>.Inst.Subscribe(GE.StartingFalling, startingFallingHandler);

		// Must follow the copy above, since the fixtures write straight into grid and would
		// otherwise be overwritten.
		GenerateInitialFixtures();
		ShowMapAt(Global.startPos);
	}

	/// <summary>
	/// Editor build: wipes children and generates the same way as Init, but it renders the first
	/// 120 rows whole through ShowFullMap instead of a leader window and subscribes to no events.
	/// </summary>
	public void InEditorInit() {
		InEditorClear();
		
		grid = new CircularArray2D<MapExt.Cell>(mapBlockWidth, mapBlockLength * 2);
		mapStage = GenerateStages(mapBlockLength, -1);
		//Init Map
		MapExt.Cell[,] gridCells = GenerateMap (mapStage, mapBlockWidth);
		for (int i = 0; i < gridCells.GetLength(0); ++i) {
			for (int j = 0; j < gridCells.GetLength(1); ++j) {
				grid [i, j] = gridCells [i, j];
			}
		}
		GenerateInitialFixtures();
		ShowFullMap();
	}

	/// <summary>
	/// DestroyImmediate removes the child at once, so childCount falls and index 0 is a new child
	/// each pass; the deferred Destroy would leave childCount unchanged and the loop would not end.
	/// </summary>
	public void InEditorClear() {
		while (transform.childCount > 0) {
			Transform t = transform.GetChild(0);
			DestroyImmediate(t.gameObject);
		}
	}

	/// <summary>
	/// Destroy is deferred to the end of the frame, so indexing by i over the fixed childCount
	/// reaches every child. DOKill first stops tweens from driving transforms that are being
	/// destroyed.
	/// </summary>
	public void Clear() {
		int childCount = transform.childCount;
		for (int i = 0; i < childCount; ++i) {
			GameObject o = transform.GetChild(i).gameObject;
			o.transform.DOKill();
			Destroy(o);
		}
		beeTime = 0;
		scorpionTime = 0;
		frogTime = 0;
		cloudSpawnTimer = 0;
		// Puts the trailing edge 7 rows behind the start row, matching the visibleRectMin.y of -7.
		edgeLine = Global.startPos.y - 7f;
		basePosOffset = 0;
		corpseTable.Clear();
		activeTiles.Clear();
		Singleton<GameEventManager>.Inst.Unsubscribe(GE.StartingFalling, startingFallingHandler);
		// With grid null, Init has to run again before Update or any cell access.
		grid = null;

		visibleRectMin = new IntVec2(-10, -7);
		visibleRectMax = new IntVec2(9, 16);
		activeVisibleRect = new IntRect(new IntVec2(0, 0), new IntVec2(0, 0));
	}

	/// <summary>
	/// Called when the leader enters the last stage in mapStage, or when a row that the view or a
	/// front bee spawn reads lies past it. That last stage is kept as the new
	/// first stage, and fresh stages fill the rest of one block length behind it.
	/// </summary>
	private void ExpandMap() {
		var lastStage = mapStage.Last();
		
		// Random.Range with ints excludes the top, so the new batch starts at difficulty 1 or 2.
		// Its total stays below 120 minus the kept stage's length, so the kept stage plus the
		// batch fit inside one block.
		var newStages = GenerateStages(mapBlockLength - lastStage.length, Random.Range(1, 3));
		var newCell = GenerateMap(newStages, mapBlockWidth);

		// Worked example: mapStage lengths total 119, the last is 20 and basePosOffset is 0. The
		// offset becomes 99, the kept stage covers rows 99 to 118, and moveStep 119 is where the
		// new cells are written.
		basePosOffset += CountStagesLength(mapStage) - lastStage.length;
		int moveStep = basePosOffset + lastStage.length;
		
		for (int i = 0; i < newCell.GetLength(0); ++i) {
			for (int j = 0; j < newCell.GetLength(1); ++j) {
				grid[i, moveStep + j] = newCell[i, j];
			}
		}
		
		newStages.Insert(0, lastStage);
		mapStage = newStages;
	}

	/// <summary>
	/// Forces a fixed start layout: four floor rows straight ahead of the start cell, then, on the
	/// fifth row, a flower one column right and trunks two columns right and one column left.
	/// </summary>
	private void GenerateInitialFixtures()  {
		// clear path
		for(int i = 0; i < 4; i++)
			grid[Global.startPos.x, Global.startPos.y + i].tileType = TileType.FLOOR;

		// draw bamboo flower and two treunk
		grid[Global.startPos.x + 1, Global.startPos.y + 4].tileType = TileType.FLOWER;
		grid[Global.startPos.x + 2, Global.startPos.y + 4].tileType = TileType.TRUNK;
		// PositiveMod keeps the left column inside 0 to 11 when the start x is 0.
		grid[Utils.PositiveMod(Global.startPos.x - 1, mapBlockWidth), Global.startPos.y + 4].tileType = TileType.TRUNK;
	}

	static int CountStagesLength(List<MapExt.Stage> stages) {
		var total = 0;
		foreach (var stage in stages) {
			total += stage.length;
		}
		return total;
	}

	/// <summary>
	/// Adds stages until the next one would make the total reach maxSize, so the result sums to
	/// less than maxSize. With maxSize 120 and stages of 40, 40 and 30, a following stage of 10 or
	/// more is refused and the list ends. difficultySeed picks the first pool: -1 is padding, 0 is
	/// starting, and 1 to 3 are easy, medium and hard.
	/// </summary>
	static List <MapExt.Stage>   GenerateStages(int maxSize, int difficultySeed = -1) {
		// default is -1, from paddingStage
		int  total = 0;
		int  stageDifficulty = difficultySeed;
		var  stages = new List <MapExt.Stage>();

		var firstTime = false;
		MapExt.Stage prevStage = null;
		MapExt.Stage stage = null;
		while (true) {
			// Both start null, so this runs at least once. It then repicks while the candidate
			// equals the previous stage, which keeps the same stage from following itself. Padding
			// and starting are fixed picks, but the difficulty moves on after each, so neither
			// repeats.
			while (stage == prevStage) {
				// generate candidate stage
				switch (stageDifficulty) {
				case -1:
					stage = MapExt.MapData.paddingStage; break;
				case 0:
					stage = MapExt.MapData.startingStage; break;
				case 1:
					stage = MapExt.MapData.easyStage[Random.Range(0, MapExt.MapData.easyStage.Count)]; break;
				case 2:
					stage = MapExt.MapData.mediumStage[Random.Range(0, MapExt.MapData.mediumStage.Count)]; break;
				case 3:
					stage = MapExt.MapData.hardStage[Random.Range(0, MapExt.MapData.hardStage.Count)]; break;
				}

				// Giant bunny and frog rain stages are held back until the player has more than 8
				// effective games. Setting stage back to prevStage makes the loop test true again
				// and forces a new pick.
				if (stage.randomEvent == MapExt.StageEvent.BunnyGiant || stage.randomEvent == MapExt.StageEvent.FrogRain) {
					if (PlayerData.Inst.effectiveGameCount.val <= 8) {
						Debug.Log ("Not enough games played, skipping special levels.");
						stage = prevStage;
						continue;
					}
				}
			}

			prevStage = stage;

			// replace it with 'frog_land' on first time if generated stage is not padding or start
			// based on frog conditions
			if (stageDifficulty != -1 && stageDifficulty != 0 && firstTime) {
				stage = MapExt.MapData.FindStage("frog_land");
				firstTime = false;
			}

			// Strict comparison: a stage that would bring the total exactly to maxSize is refused
			// and ends the list.
			if (total + stage.length < maxSize) {
				stages.Add(stage);
				total += stage.length;

				if (stageDifficulty == -1) {   // first stage, products starting stage
					stageDifficulty = 0;
				} else {
					stageDifficulty = NextStageDifficulty(stageDifficulty);
				}
				generatedStageCount++;

				// clamp down stage difficulty
				if (PlayerData.Inst.effectiveGameCount.val < 5 && stageDifficulty > 1 && generatedStageCount <= 6) {
					stageDifficulty = 1;
				}
			} else {
				break;
			}
		}
		return stages;
	}

	// provides non-linear map that increase probability of getting harder maps
	static int NextStageDifficulty(int seed) {
		// -1 goes to 0, 0 to 1 and 1 to 2. From 2 the chain stays at 2 with 30% and moves to 3
		// with 70%; from 3 it drops to 2 with 70% and stays with 30%. After the first medium stage
		// it therefore switches between medium and hard 70% of the time. Values outside -1 to 3
		// come back unchanged.
		if (seed == -1)
			return 0;
		if (seed == 0)
			return 1;
		if (seed == 1)
			return (2);
		if (seed == 2)
			return Random.value < 0.3f ? 2 : 3;
		if (seed == 3)
			return Random.value < 0.7f ? 2 : 3;
		return seed;
	}


	/// <summary>
	/// Stacks the stages along y in list order: lengths 10 and 25 yield a blockWidth by 35 array,
	/// the first stage in rows 0 to 9 and the second starting at yOffset 10.
	/// </summary>
	static MapExt.Cell[,]    GenerateMap(List <MapExt.Stage> stages, int blockWidth) {
		IntVec2 gridSize = new IntVec2(blockWidth, CountStagesLength(stages));
		MapExt.Cell[,] gridCells = new MapExt.Cell[gridSize.x, gridSize.y];

		var yOffset = 0;
		foreach (var stage in stages) {
			MapExt.Cell[,] stageCells = GenerateStageCell(stage, new IntVec2(gridSize.x, stage.length));
			Utils.CopyArray2D(stageCells, gridCells, 0, yOffset);
			yOffset += stage.length;
		}
		return gridCells;
	}

	/// <summary>
	/// Every cell starts as FLOOR, then the stage's genFunc writes that stage's layout over it.
	/// </summary>
	static MapExt.Cell[,] GenerateStageCell(MapExt.Stage stage, IntVec2 size) {
		MapExt.Cell[,] gridCells = new MapExt.Cell[size.x, size.y];
		MapExt.MapData.FillGen(gridCells, size, TileType.FLOOR);
		stage.genFunc(gridCells, size);
		return gridCells;
	}

	/// <summary>
	/// Walks running end rows from basePosOffset. Rows below basePosOffset fall into the first
	/// stage, and rows past the last stage's end give null.
	/// </summary>
	MapExt.Stage  GetStage(int y) {
		var m = basePosOffset;
		foreach (var stage in mapStage) {
			m += stage.length;
			if (y < m) {
				return stage;
			}
		}
		return null;
	}

	/// <summary>
	/// Same walk as GetStage, but it returns the index: with basePosOffset 99 and lengths 20 and
	/// 30, row 110 gives 0, row 125 gives 1 and row 150 gives -1.
	/// </summary>
	int  GetStageIndex(int y) {
		var m = basePosOffset;
		for (var i = 0; i < mapStage.Count; i++) {
			var stage = mapStage[i];
			m += stage.length;
			if (y < m) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Rows below zero read as edgeCell, a hole; any other key goes straight to grid. Callers
	/// change the map by setting tileType on the returned cell.
	/// </summary>
	public MapExt.Cell this[IntVec2 key] {
		get {
			if (key.y < 0)
				return edgeCell;
			return grid[key.x, key.y];
		}
	}

	/// <summary>
	/// Switches to rain and drops 65 frogs, each 16 units above the leader at an x offset of -5 to
	/// 4 and a z offset of 0 to 15, spaced 0.3 to 0.5 seconds apart. If the leader disappears the
	/// loop stops early, and the weather returns to sunny in either case.
	/// </summary>
	IEnumerator<float> RainFrogs() {
		WeatherSystem.Inst.ChangeWeather(WeatherSystem.Weather.Rainy);
		
		int count = 65;
		for (int i = 0; i < count; ++i) {
			Cube leader = CubeController.Inst.leaderCube;
			if (leader == null)
				break;
			Vector3 position = leader.transform.position + new Vector3(Random.Range(-5, 5), 16f, Random.Range(0, 16));
			Vector3 facing = Utils.RandomFacing();
			GameObject o = CreateFrog(position.RoundToInt(), facing);
			o.GetComponent<Frog>().StartWithRain(position);
			yield return Timing.WaitForSeconds(Random.Range(0.3f, 0.5f));
		}
		
		WeatherSystem.Inst.ChangeWeather(WeatherSystem.Weather.Sunny);
	}

	/// <summary>
	/// Updates the live tiles by diffing the previous window against the new one around o, so only
	/// cells that entered or left the window are touched. With the default bounds the window spans
	/// 20 columns and 24 rows.
	/// </summary>
	public void ShowMapAt(IntVec2 o, bool immediate = false) {
		var oldRect = activeVisibleRect;
		activeVisibleRect = new IntRect(o + visibleRectMin, o + visibleRectMax);

		//destry old rect 
		for (int y = oldRect.min.y; y <= oldRect.max.y; ++y) {
			for (int x = oldRect.min.x; x <= oldRect.max.x; ++x) {
				IntVec2 p = new IntVec2 (x, y);
				if (activeVisibleRect.ContainsPoint (p))
					continue;

				if (activeTiles.ContainsKey (p)) {
					Transform oldObj = activeTiles [p];
					// A transform destroyed elsewhere compares as false under Unity's object
					// equality, so the stale entry is logged and dropped.
					if (!oldObj) {
						Debug.LogError ("invalid active old transform: " + p);
						activeTiles.Remove (p);
						continue;
					}
					// Cells that fell behind the window's bottom edge sink after a random 0 to 2.5
					// second delay. Cells leaving sideways or ahead go back to the pool at once.
					if (p.y < activeVisibleRect.min.y) {
						float delay = Random.Range(0, 2.5f);
						Timing.RunCoroutine(RandomDelayThenDropTile(delay, p, oldObj));
					}
					else {
						MapPoolManager.Inst.PoolDestroy (oldObj.gameObject);						
					}

					// The entry is removed now even when the drop is delayed; from here on only
					// the coroutine handles that transform.
					activeTiles.Remove(p);
				}
			}
		}

		//create new rect
		for (int y = activeVisibleRect.min.y; y <= activeVisibleRect.max.y; ++y) {
			for (int x = activeVisibleRect.min.x; x <= activeVisibleRect.max.x; ++x) {
				IntVec2 p = new IntVec2 (x, y);
				if (oldRect.ContainsPoint (p))
					continue;

				MapExt.Cell cell = this [p];
				GameObject o2 = CreateTileFromCell(p, cell);
				// New tiles go through LiftTile, so float logs sit at their own height and start
				// bobbing, while other tiles rest at y 0.
				LiftTile(p, o2.transform, 0f);
				activeTiles [p] = o2.transform;
			}
		}
	  }

	/// <summary>
	/// The activeSelf check skips a tile already returned to the pool during the delay. Otherwise
	/// the cell becomes a hole before the tile moves, so game logic reads it as gone at once. The
	/// tile lerps to y -2.5 over 1.5 seconds, waits another 1.5 seconds, then goes back to the
	/// pool.
	/// </summary>
	IEnumerator<float>  RandomDelayThenDropTile(float delay, IntVec2 key, Transform trans) {
		yield return Timing.WaitForSeconds(delay);
		if (trans && trans.gameObject.activeSelf) {
			this[key].tileType = TileType.HOLE;
			trans.DOKill();

			var refY = trans.position.y;
			float timer = 0;
			var duration = 1.5f;
			while (timer <= duration) {
				timer += Time.deltaTime;
				trans.position = trans.position.withY(Mathf.Lerp(refY, -2.5f, timer / duration));
				yield return 0;
			}
			yield return Timing.WaitForSeconds(duration);
			MapPoolManager.Inst.PoolDestroy (trans.gameObject);
		}
	}


	/// <summary>
	/// Maps a cell type to its spawner, and the unstable floor variants look like plain floor. A
	/// type with no case logs an error, pauses the editor through Debug.Break, and returns null.
	/// </summary>
	public GameObject   CreateTileFromCell(IntVec2 key, MapExt.Cell cell) {
		GameObject cubeObj = null;

		switch (cell.tileType) {
		case TileType.FLOOR:
		case TileType.UNSTABLE_FLOOR:
		case TileType.UNSTABLE_FLOOR_SHAKING:
			cubeObj = CreateFloor (key);
			break;
		case TileType.HOLE:
			cubeObj = CreateHole (key);
			break;
		case TileType.FLOWER:
			cubeObj = CreateFlower (key);
			break;
		case TileType.SHOOTER_FLOWER:
			cubeObj = CreateShooterFlower(key);
			break;
		case TileType.NAIL_BOARD:
			cubeObj = CreateNailBoard (key, false);						
			break;
		case TileType.NAIL_BOARD_CRUSHED:
			cubeObj = CreateNailBoard (key, true);						
			break;
		case TileType.TREE:
			cubeObj = CreateTree (key);								
			break;
		case TileType.TRUNK:
			cubeObj = CreateTrunk (key);							
			break;
		case TileType.CHEST:
			cubeObj = CreateChest (key);							
			break;
		case TileType.KEY:
			cubeObj = CreateKey (key);							
			break;
		case TileType.FLOAT_LOG:
			cubeObj = CreateFloatLog (key);							
			break;
		case TileType.LOTUS_LEAF:
			cubeObj = CreateLotusLeaf(key);							
			break;
		case TileType.BOOSTER_AXE:
			cubeObj = CreateBoosterAxe(key);							
			break;
		case TileType.BOOSTER_LOG:
			cubeObj = CreateBoosterLog(key);							
			break;
		default:
			break;
		}

		if (cubeObj == null) {
			Debug.LogError("created tile is null, expected type is " + cell.tileType);
			Debug.Break();
			return cubeObj;
		}

		return cubeObj;
	}

	//with unit of stage...
	public void  ShowFullMap() {
		//create new rect
		for (int y = 0; y < mapBlockLength; ++y) {
			for (int x = 0; x < mapBlockWidth; ++x) {
				IntVec2 p = new IntVec2 (x, y);
				MapExt.Cell cell = this [p];
				if (cell == null) {
					Debug.Log("cell key is " + p);
					return;
				}
				CreateTileFromCell(p, cell);
			}
		}
	}

	/// <summary>
	/// y is used for every type except FLOAT_LOG, which is pinned at -0.4 and given its looping
	/// bob.
	/// </summary>
	void  LiftTile(IntVec2 key, Transform o, float y) {
		switch (this[key].tileType) {
		case TileType.FLOAT_LOG:
			Utils.SetY(o, -0.4f);
			AnimateFloatLog(o);
			break;

		default:
			Utils.SetY(o, y);
			break;
		}
	}

	/// <summary>
	/// While the leader is idle and control has started, the trailing edge creeps forward 2 rows
	/// per second but is never more than 7 rows behind the leader. Its distance becomes
	/// visibleRectMin.y before the window is redrawn. For example, with the leader on row 50 and
	/// edgeLine at 45.3, the int cast truncates -4.7 toward zero, so the bottom becomes -4.
	/// </summary>
	void   UpdateFloors(Cube leader) {
		if (leader.IsIdle && CubeController.Inst.isControlStarted) {
			float index = leader.transform.position.RoundToInt().y;
			
			// normal: if idle raise floor on edge
			edgeLine += Time.deltaTime * 2f;
			edgeLine = Mathf.Max(edgeLine, index - 7);
			float lowerBound = edgeLine - index;
			visibleRectMin.y = (int)lowerBound;

			ShowMapAt(leader.transform.position.RoundToInt());
			CubeController.Inst.ReactToTile();

		} else {
			// While moving, the edge stays put and the bottom bound is only kept from going below
			// -7; the window is not redrawn in this branch.
			float index = leader.transform.position.RoundToInt().y;
			
			float lowerBound = Mathf.Max(-7, edgeLine - index);
			visibleRectMin.y = (int)lowerBound;
		}

	}

	/// <summary>
	/// Runs only for stages with a positive beeInterval. The timer resets to zero on each spawn, so
	/// leftover time is discarded. Up to five random spots are tried, and the first valid one gets
	/// a bee.
	/// </summary>
	void   UpdateBeeSpawn(Cube leader, int leaderPosZ, MapExt.Stage stage) {
		if (stage.beeInterval > 0) {
			beeTime += Time.deltaTime;
			if (beeTime > stage.beeInterval) {
				beeTime = 0;
				IntVec2 cubePos = CubeController.Inst.leaderCube.transform.position.RoundToInt();
				IntVec2 offset = new IntVec2(0, 0);
				IntVec2 facingDir = new IntVec2(-1, 0);
				for (int i = 5; i > 0; --i) {
					bool isHorizontal = Random.value < 0.5f;
					if (isHorizontal) {
						// Int Random.Range excludes the top, so with visibleRectMax.y at 16 the
						// row offset is 2 to 15 ahead. Right-side bees start 6 columns right
						// facing left, and left-side bees start 8 columns left facing right.
						int deltaY = Random.Range(2, visibleRectMax.y);
						if (Random.value < 0.5f) {
							// spawn from right
							int deltaX = 6;
							offset = new IntVec2(deltaX, deltaY);
							facingDir = new IntVec2(-1, 0);
						}
						else {
							// Spawn from left
							int deltaX = -8;
							offset = new IntVec2(deltaX, deltaY);
							facingDir = new IntVec2(1, 0);
						}
					} else {
						// Front spawn: a column offset of -4 to 3 on the row just past the
						// window's top, flying toward the leader along -y.
						int deltaX = Random.Range(-4, 4);
						int deltaY = visibleRectMax.y + 1;
						offset = new IntVec2(deltaX, deltaY);
						facingDir = new IntVec2(0, -1);
					}
					Vector3 testPos = (cubePos + offset).ToVector3(0f);
					if (IsValidSpawnPoint(testPos)) {
						CreateBee(cubePos + offset, facingDir);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// A spot is refused if it is hollow, or if any object that MapUtils.GetNoAlloc returns there
	/// carries one of the listed blocking components.
	/// </summary>
	bool   IsValidSpawnPoint(Vector3 position) {
		if (IsHollowAt (position.RoundToInt ()))
			return false;

		int collideCount = MapUtils.GetNoAlloc (position, cacheObjs);
		for (int i = 0; i < collideCount; ++i) {
			var o = cacheObjs [i];
			if (o.GetComponent<Cube>() || o.GetComponent<Trunk>() || o.GetComponent<Tree>() || o.GetComponent<NailBoard>()
				|| o.GetComponent<ShooterFlower>() || o.GetComponent<Chest>() || o.GetComponent<Snake>() || o.GetComponent<Frog>()
				|| o.GetComponent<Bee>()) {
				return false;
			}
		}
		return true;
	}

	void   UpdateScorpionSpawn(Cube leader, int leaderPosZ, MapExt.Stage stage) {
		float scorpionInterval = stage.scorpionInterval;

		if (scorpionInterval > 0) {
			scorpionTime += Time.deltaTime;
			if (scorpionTime > scorpionInterval) {
				// Subtracting the interval keeps the overshoot, so spawns hold the interval's
				// average rate even with uneven frame times.
				scorpionTime -= scorpionInterval;
				// Five tries at 3 to 13 rows ahead and 2 to 3 columns to either side; the first
				// valid spot gets a snake.
				for (int i = 5; i > 0; --i) {
					float deltaZ = Random.Range(3, 14);
					float deltaX = Random.Range(2, 4) * Utils.RandomSign();
					Vector3 position = new Vector3(leader.transform.position.x + deltaX, 0, leader.transform.position.z + deltaZ);

					if (IsValidSpawnPoint(position)) {
						Vector3 facingDir = leader.transform.position - position;
						// Zeros one axis of the signed difference. Spawning 2 columns right and 10
						// rows ahead gives x -2 and z -10; since -2 > -10, z is kept and the snake
						// faces (0, -1), back toward the leader's row.
						facingDir = facingDir.x > facingDir.z ? facingDir.withX(0) : facingDir.withZ(0);
						CreateSnake(position.RoundToInt(), facingDir.normalized.RoundToInt());
						break;
					}
				}
			}
		}
	}

	void   UpdateCloudSpawn() {
		cloudSpawnTimer += Time.deltaTime;
		if (cloudSpawnTimer > cloudSpawnInterval) {
			// Subtracting keeps the remainder, so clouds come once per cloudSpawnInterval on
			// average.
			cloudSpawnTimer -= cloudSpawnInterval;
			CreateCloud();
		}
	}

	/// <summary>
	/// Scans rows 1 to 3 ahead of p, nearest row first, and columns -4 to 4 from left to right. The
	/// first FLOOR cell wins, and null means none was found.
	/// </summary>
	public IntVec2? FindFriendSpawnPosition(IntVec2 p) {
		for (int y = 1; y < 4; y++) {
			for (int x = -4; x < 5; x++) {
				var newP = p + new IntVec2(x, y);
				if (this[newP].tileType == TileType.FLOOR) {
					return newP;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Tests only cells with live tiles, measuring distance with IntVec2.RectDistance against the
	/// rounded position.
	/// </summary>
	public List<IntVec2> FindAllActiveTiles(TileType type, Vector3 position, float range = 5f) {
		var res = new List<IntVec2>();
		foreach (var key in activeTiles.Keys) {
			var tile = this[key];
			if (tile.tileType == type) {
				var pos = position.RoundToInt();
				// Only tiles within range that lie strictly ahead of the position count.
				if (key.RectDistance(pos) <= range && key.y - pos.y > 0) { // NO BACK TRACKING
					res.Add(key);
				}
			}
		}
		return res;
	}

	/// <summary>
	/// Per frame while a leader exists: resolves its stage, expands the map, handles entry into a
	/// new stage, moves the sea pieces, runs the floor, bee and snake updates, and fires one-off
	/// stage events.
	/// </summary>
	void   Update() {
		Cube leader = CubeController.Inst.leaderCube;

		if (leader != null && leader.gameObject != null) {
			IntVec2 relativeLeaderPos = leader.transform.position.RoundToInt();
			
			var stageIndex = GetStageIndex(relativeLeaderPos.y);
			MapExt.Stage  stage = mapStage[stageIndex];

			// Entering the last stage in the list triggers expansion before that stage is used, and
			// so does a row that the view or a front bee spawn reads lying past it.
			if (stageIndex == mapStage.Count - 1 || GetStageIndex(relativeLeaderPos.y + visibleRectMax.y + 1) == -1) {
				ExpandMap();
			}
			
			// Stages are compared by name, so consecutive stages with equal names count as one
			// entry. currentStage takes the Clone result, and the randomEvent resets below act on
			// that stored value.
			if (currentStage == null || stage.name != currentStage.name) {
				currentStage = stage.Clone();

				// when moves to new stage spawn friend
				if (Random.value * 1.1f < currentStage.friendProb) {
					// The search starts about 14 rows ahead with a column offset of -3 to 2.
					var t = FindFriendSpawnPosition(relativeLeaderPos + new IntVec2(Random.Range(-3, 3), 14));
					if (t != null) {
						var index = Random.Range(0, CubeSpec.table.Count);
						var spec = CubeSpec.table.ElementAt(index).Value;
			
						// The cube starts at y -2, and LiftTile then sets it to 0.5 on its floor
						// cell.
						var friendCube = SpawnFriendCube(spec, t.Value.ToVector3(-2f));
						LiftTile(t.Value, friendCube.transform, 0.5f);
					}
				}

			}

			// Every 1000 rows the two sea pieces leapfrog. On row 1500 thousands is 1, which is
			// odd, so sea1 moves to z 2000; on row 2300 it is 2, so sea2 moves to z 3000.
			int thousands = relativeLeaderPos.y / 1000;   // y here is Z after converting to Y rotation
			if (thousands % 2 == 0) {
				sea2.transform.position = new Vector3(0, -0.4f, (thousands + 1) * 1000);
			}
			else {
				sea1.transform.position = new Vector3(0, -0.4f, (thousands + 1) * 1000);
			}

			CubeController.Inst.stageRollFactor = currentStage.speedFactor;
			
			UpdateFloors(leader);

			UpdateBeeSpawn (leader, relativeLeaderPos.y, currentStage);
			UpdateScorpionSpawn (leader, relativeLeaderPos.y, currentStage);

			if (currentStage.randomEvent == MapExt.StageEvent.BunnyGiant) {
				// Spawned 16 rows ahead facing -z. Clearing randomEvent afterwards makes each
				// event fire once per stage entry.
				GameObject o = CreateBunnyKing(new IntVec2(leader.transform.position.RoundToInt().x, relativeLeaderPos.y + 16), -Vector3.forward);
				o.GetComponent<BunnyKing>().Init(this);
				o.GetComponent<BunnyKing>().StartWithAlert();

				currentStage.randomEvent = MapExt.StageEvent.None;
			} else if (currentStage.randomEvent == MapExt.StageEvent.FrogRain) {
				currentStage.randomEvent = MapExt.StageEvent.None;

				Timing.RunCoroutine(RainFrogs());
			}
		}
	}

	/// <summary>
	/// Builds the cube from "Cubes/" plus resId through Utils.MakeResObj, turns it 180 degrees
	/// about up, and hangs a HelpMe marker one unit above it.
	/// </summary>
	public GameObject SpawnFriendCube(CubeSpec spec, Vector3 position) {
		GameObject o = Utils.MakeResObj<GameObject>("Cubes/" + spec.resId);
		o.transform.SetParent(transform);
		o.transform.position = position;
		o.transform.rotation = Quaternion.AngleAxis(180, Vector3.up);
		o.GetComponent<Cube>().Init(this, spec);

		var alert = Utils.MakeResObj<GameObject>("HelpMe");
		alert.transform.SetParent(o.transform);
		alert.transform.localPosition = Vector3.up;

		return o;
	}

	/// <summary>
	/// Only UNSTABLE_FLOOR reacts. Switching it to SHAKING at once stops repeat calls from starting
	/// a second timer. The cell shakes for 1.5 seconds, then becomes a hole, and its live tile, if
	/// any, sinks to y -2 over 0.7 seconds.
	/// </summary>
	public void  FallUnstableFloor(IntVec2 p) {
		if(this[p].tileType == TileType.UNSTABLE_FLOOR) {
			this[p].tileType = TileType.UNSTABLE_FLOOR_SHAKING;

			// vibrate
			var time = 1.5f;
			
			if (activeTiles.ContainsKey(p)) {
				activeTiles[p].DOShakePosition(time, 0.17f, 10, 90f).SetEase(Ease.Linear);
			}

			FuncRunner.Inst.Run (time, () => {
				this[p].tileType = TileType.HOLE;
				if (activeTiles.ContainsKey(p)) {
					activeTiles[p].transform.DOMoveY (-2f, 0.7f);
				}
			});
		}
	}

	/// <summary>
	/// The cell becomes FLOOR right away. The tree child tips 90 degrees about its own right axis
	/// over 0.6 seconds before being pooled, and the floor tile stays in place.
	/// </summary>
	public void  CutTree(IntVec2 p) {
		if (activeTiles.ContainsKey (p)) {
			this[p].tileType = TileType.FLOOR;
			var tree = activeTiles[p].GetComponentInChildren<Tree>();
			Quaternion quat = tree.transform.rotation * Quaternion.AngleAxis(90f, tree.transform.right);
			tree.transform.DORotate(quat.eulerAngles, 0.6f)
				.OnComplete(() => {
					MapPoolManager.Inst.PoolDestroy(tree.gameObject);
				});
		}
	}

	public void  CrushNail(IntVec2 p) {
		// The cell is updated even off screen, so a later CreateTileFromCell builds the crushed
		// board.
		this[p].tileType = TileType.NAIL_BOARD_CRUSHED;
		if (activeTiles.ContainsKey(p)) {
			activeTiles[p].GetComponentInChildren<NailBoard>().SetCrushed(true);
		}
	}

	/// <summary>
	/// Acts only on a visible cell: the old tile is pooled and replaced by a floating log at y
	/// -0.4.
	/// </summary>
	public void  PutLogInWater(IntVec2 p) {
		if (activeTiles.ContainsKey(p)) {
			this[p].tileType = TileType.FLOAT_LOG;

			//reset position...
			MapPoolManager.Inst.PoolDestroy(activeTiles[p].gameObject);
			activeTiles[p] = CreateFloatLog(p).transform;
		}

	}

	public void  OpenChest(int count, IntVec2 p) {
		if (activeTiles.ContainsKey(p)) {
			var chest = activeTiles[p].GetComponentInChildren<Chest>();
			chest.Open();

			chest.transform.DOShakePosition(0.5f, 0.1f).SetEase(Ease.Linear);

			this[p].tileType = TileType.FLOOR;

			// Coins come out one every 0.03 seconds at y 1 above the chest, and each adds one
			// coin.
			Timing.RunCoroutine(SpawnChestCoin(count, chest.transform.position.withY(1f)));
		}
	}

	IEnumerator<float>  SpawnChestCoin(int count, Vector3 position) {
		for (int i = 0; i < count; ++i) {
			AudioManager.Inst.Play(ResKeeper.Inst.CubePickupClip, 1f);
			GetCoins(1, position);
			yield return Timing.WaitForSeconds(0.03f);
		}
	}

	public void  PickFlower(IntVec2 p, int count) {
		if (activeTiles.ContainsKey(p)) {
			var flower = activeTiles[p].GetComponentInChildren<Flower>();
			flower.SetPicked();

			this[p].tileType = TileType.FLOOR;

			// Coins appear 1.5 units above the cell.
			GetCoins(count, p.ToVector3(0) + new Vector3(0f, 1.5f, 0f));
		}
	}

	public void  PickKey(IntVec2 p) {
		if (activeTiles.ContainsKey(p)) {
			Singleton<GameManager>.Inst.session.keyCount++;

			this[p].tileType = TileType.FLOOR;

			// The key is reparented to the map and its collider disabled before the fly-over event
			// receives it under "o".
			var key = activeTiles[p].GetComponentInChildren<Key>();
			key.transform.SetParent(transform);
			key.GetComponent<Collider>().enabled = false;
			
			Singleton<GameEventManager>.Inst.Dispatch(GE.KeyFlyOverAnimation, new Hashtable{{"o", key}});
		}
	}

	public void  PickBooster(IntVec2 p)  {
		if (activeTiles.ContainsKey(p)) {
			this[p].tileType = TileType.FLOOR;
		}
	}
	
	/// <summary>
	/// Creates count coin visuals, then reports the whole count in a single ChangeCoin event under
	/// deltaCount.
	/// </summary>
	public void   GetCoins(int count, Vector3 position) {
		for (int i = 0; i < count; ++i) {
			AnimLib.CreateCoin(
					position, 
					new Vector2(0f, 360f),
					new Vector2(3f, 4f)
				);
		}
		Singleton<GameEventManager>.Inst.Dispatch(GE.ChangeCoin, new Hashtable{{"deltaCount", count}});
	}

	/// <summary>
	/// The cell turns into a tree even off screen. A visible cell gets a new tree tile whose tree
	/// grows from zero scale with OutBack over 0.5 seconds.
	/// </summary>
	public void  PlantTree(IntVec2 index) {
		this[index].tileType = TileType.TREE;
		if (activeTiles.ContainsKey (index)) {
			MapPoolManager.Inst.PoolDestroy(activeTiles[index].gameObject);
			activeTiles [index] = CreateTree (index).transform; 

			var obj = activeTiles[index].GetComponentInChildren<Tree>().gameObject;
			var originalScale = obj.transform.localScale;
			obj.transform.localScale = Vector3.zero;
			obj.transform.DOScale(originalScale, 0.5f).SetEase(Ease.OutBack);
		}
	}

	/// <summary>
	/// Reached through the StartingFalling event. Only a visible LOTUS_LEAF cell reacts: it becomes
	/// a hole at once, so a second fall there finds no leaf, and a hole tile takes its place in
	/// activeTiles.
	/// </summary>
	public void OnStartFallingInTile(GameObject o, IntVec2? pp) {
		IntVec2 p = pp.Value;
		if (this[p].tileType == TileType.LOTUS_LEAF && activeTiles.ContainsKey(p)) {
			this[p].tileType = TileType.HOLE;

			LotusLeaf lotusleaf = activeTiles[p].GetComponentInChildren<LotusLeaf>();
			// The cell no longer holds the leaf, which goes back to the pool once it has sunk.
			activeTiles[p] = CreateHole(p).transform;
			
			// The leaf sinks to y -2 over 0.6 seconds before returning to the pool.
			lotusleaf.transform.DOMoveY(-2f, 0.6f).OnComplete(()=> {
				MapPoolManager.Inst.PoolDestroy(lotusleaf.gameObject);
			});
		}
	}

	#region Corpse Table

	public void   AddFloatingCorpse(Transform corpse) {
		// assume it's on ground
		corpseTable.Add(corpse.position.RoundToInt(), corpse);
	}

	bool HasCorpseAt( IntVec2 p)  {
		return corpseTable.ContainsKey (p);
	}
	#endregion

	public bool IsHollowAt(IntVec2 p) {
		// Holes and lotus leaves count as hollow unless a corpse floats there.
		return (this[p].tileType == TileType.HOLE || this [p].tileType == TileType.LOTUS_LEAF) && !HasCorpseAt (p);
	}

	#region Spawner

	/// <summary>
	/// Weights 10, 0.3 and 0.8 for the floor variants, passed through KeyProb.ToAdditive once and
	/// shared by all maps.
	/// </summary>
	static List <KeyProb <string>>  floorTable = KeyProb<string>.ToAdditive(
			new List <KeyProb <string>>() {
				new KeyProb<string>("grass_01", 10f),
				new KeyProb<string>("grass_03", 0.3f),
				new KeyProb<string>("grass_04", 0.8f),
			});

	/// <summary>
	/// Four quarter turns about up. Floors take any of them, flowers and chests take fixed ones,
	/// and float logs take only the first two.
	/// </summary>
	Quaternion[] facings = {
			Quaternion.AngleAxis(0, Vector3.up),
			Quaternion.AngleAxis(90, Vector3.up),
			Quaternion.AngleAxis(180, Vector3.up),
			Quaternion.AngleAxis(270, Vector3.up),
	};

	string[] trees = { 
			"tree_01",
			"tree_02",
			"tree_03",
			"tree_04",
		};

	string[] trunks = {
			"trunk_01",
		};

	/// <summary>
	/// Pulls a weighted floor variant from the pool, places it at y 0, and gives it a random
	/// quarter turn.
	/// </summary>
	public GameObject CreateFloor(IntVec2 p) {
		var floorPrefab = KeyProb<string>.FetchKeyByProb(floorTable, UnityEngine.Random.value);
		var o = MapPoolManager.Inst.Get(floorPrefab);
		o.transform.SetParent(transform, false);
		o.transform.position = p.ToVector3(0);
		o.transform.rotation = facings[Random.Range(0, facings.Length)];
		return o;
	}

	public GameObject CreateHole(IntVec2 p) {
		GameObject o = MapPoolManager.Inst.Get ("hole");
		
		o.transform.SetParent (transform, false);
		o.transform.position = p.ToVector3(0);
		return o;
	}

	/// <summary>
	/// Decorated tiles are a floor with the decoration as a child at its origin; the floor is what
	/// gets returned and stored.
	/// </summary>
	public GameObject CreateFlower(IntVec2 p) {
		GameObject o = CreateFloor (p);
		GameObject o2 = MapPoolManager.Inst.Get("flower_01_full");
		o2.transform.SetParent(o.transform, false);
		o2.transform.localPosition = Vector3.zero;
		o2.transform.rotation = facings[1];
		return o;
	}
	
	public GameObject CreateShooterFlower(IntVec2 p) {
		GameObject o = CreateFloor (p);
		GameObject o2 = MapPoolManager.Inst.Get("shooter_flower_animated");
		o2.transform.SetParent(o.transform, false);
		o2.transform.localPosition = Vector3.zero;
		o2.transform.rotation = Quaternion.identity;
		o2.GetComponentInChildren<ShooterFlower>().Init(this);
		return o;
	}

	/// <summary>
	/// Hovers at y 0.5 and flies along its facing at 1.5 to 3 units per second.
	/// </summary>
	public GameObject  CreateBee(IntVec2 p, IntVec2 facing) {
		var o = MapPoolManager.Inst.Get("bee");
		o.transform.SetParent(transform, false);
		o.transform.position = p.ToVector3(0.5f);
		o.transform.rotation = Quaternion.LookRotation(facing.ToVector3(0));
		o.GetComponent<Bee>().Init(this);
		o.GetComponent<Bee>().velocity = facing.ToVector3(0) * 
		                                 (1.5f + 1.5f * Random.value);
		return o;
	}
	
	public GameObject  CreateSnake(IntVec2 p, IntVec2 facing) {
		var o = MapPoolManager.Inst.Get("snake");
		o.transform.SetParent(transform, false);
		o.transform.position = p.ToVector3(0);

		o.transform.rotation = Quaternion.LookRotation(facing.ToVector3(0));

		// The tail is moved to the map root, so it no longer follows the head's transform. Head
		// and tail both grow from zero scale over 0.15 seconds.
		var tailObj = o.transform.FindChild ("snake_tail");
		tailObj.SetParent (transform);

		// scale animation
		o.transform.localScale = Vector3.zero;
		o.transform.DOScale (Vector3.one, 0.15f);
		tailObj.transform.localScale = Vector3.zero;
		tailObj.transform.DOScale (Vector3.one, 0.15f);

		o.GetComponent<Snake>().Init(this);
		return o;
	}

	public GameObject  CreateFrog(IntVec2 p, Vector3 facing) {
		var frog = MapPoolManager.Inst.Get("frog");
		frog.transform.SetParent(transform, false);
		frog.transform.position = p.ToVector3(0);
		frog.transform.rotation = Quaternion.LookRotation(facing, Vector3.up);
		frog.GetComponent<Frog>().Init(this);
		// Speed ranges from 4 to 5.5.
		frog.GetComponent<Frog>().speed = 4f + 1.5f * Random.value;
		return frog;
	}
	public GameObject  CreateBunnyKing(IntVec2 p, Vector3 facing) {
		// Loaded with Utils.MakeResObj rather than taken from the pool.
		var o = Utils.MakeResObj <GameObject>("Floors/bunny_king");
		o.transform.SetParent(transform, false);
		o.transform.position = p.ToVector3(0);
		o.transform.rotation = Quaternion.LookRotation(facing);
		o.GetComponent<BunnyKing>().Init(this);
		return o;
	}

	public GameObject CreateNailBoard(IntVec2 p, bool crushed = false) {
		var o = CreateFloor(p);
		var o2 = MapPoolManager.Inst.Get("nail_board");
		o2.transform.SetParent(o.transform, false);
		o2.transform.localPosition = Vector3.zero;
		o2.transform.rotation = Quaternion.identity;
		// nail_board SetActive
		if (crushed) {
			o2.GetComponent<NailBoard>().SetCrushed(true);
		}
		else {
			o2.GetComponent<NailBoard>().SetCrushed(false);
		}
		return o;
	}

	public GameObject CreateTree(IntVec2 p) {
		var o = CreateFloor (p);
		// Trees get a random model, an x and z scale of 0.86, and a height scale of 0.7 to 1.3.
		var treePrefab = trees[Random.Range(0, trees.Length)];
		var o2 = MapPoolManager.Inst.Get(treePrefab);
		o2.transform.SetParent(o.transform, false);
		o2.transform.localPosition = Vector3.zero;
		o2.transform.localRotation = Quaternion.identity;
		o2.transform.localScale = new Vector3(0.86f,
		                                      1f + Random.Range(-0.3f, 0.3f),
		                                      0.86f);

		return o;
	}

	public GameObject CreateTrunk(IntVec2 p) {
		var o = CreateFloor (p);
		var trunkPrefab = "trunk_01";
		var o2 = MapPoolManager.Inst.Get(trunkPrefab);
		o2.transform.SetParent(o.transform, false);
		o2.transform.localPosition = Vector3.zero;
		return o;
	}

	public GameObject CreateChest(IntVec2 p) {
		GameObject o = CreateFloor (p);
		// The chest comes from Utils.MakeResObj rather than the pool, with a PrefabRoot ensured on
		// it, and faces 180 degrees.
		GameObject o2 = Utils.MakeResObj<GameObject>("Floors/chest");
		Utils.EnsureComp<PrefabRoot>(o2);
		o2.transform.SetParent (o.transform, false);
		o2.transform.localPosition = Vector3.zero;
		o2.transform.rotation = facings[2];
		return o;
	}
	
	public GameObject CreateKey(IntVec2 p) {
		GameObject o = CreateFloor(p);
		GameObject o2 = MapPoolManager.Inst.Get("key");
		o2.transform.SetParent(o.transform, false);
		// The key floats 0.5 above its floor.
		o2.transform.localPosition = new Vector3(0, 0.5f, 0);
		o2.transform.rotation = Quaternion.identity;
		o2.GetComponent<Key>().Init();
		return o;
	}

	public GameObject CreateBoosterAxe(IntVec2 p) {
		GameObject o = CreateFloor(p);
		// Boosters, like chests, are loaded through Utils.MakeResObj with a PrefabRoot, 0.5 above
		// the floor.
		GameObject o2 = Utils.MakeResObj<GameObject>("Floors/BoosterAxe");
		Utils.EnsureComp<PrefabRoot>(o2);
		o2.transform.SetParent(o.transform, false);
		o2.transform.localPosition = new Vector3(0, 0.5f, 0);
		o2.transform.rotation = Quaternion.identity;
		o2.GetComponent<Booster>().Init();
		return o;
	}
	
	public GameObject CreateBoosterLog(IntVec2 p) {
		GameObject o = CreateFloor(p);
		GameObject o2 = Utils.MakeResObj<GameObject>("Floors/BoosterLog");
		Utils.EnsureComp<PrefabRoot>(o2);
		o2.transform.SetParent(o.transform, false);
		o2.transform.localPosition = new Vector3(0, 0.5f, 0);
		o2.transform.rotation = Quaternion.identity;
		o2.GetComponent<Booster>().Init();		
		return o;
	}


	public GameObject CreateFloatLog(IntVec2 p) {
		// Floating logs stand alone rather than on a floor, and they turn only 0 or 90 degrees.
		GameObject o = MapPoolManager.Inst.Get("log");
		o.transform.SetParent(transform);
		o.transform.rotation = facings[Random.Range(0, 2)];
		o.transform.position = new Vector3(p.x, -0.4f, p.y);
		return o;
	}

	public GameObject  CreateLotusLeaf(IntVec2 p)  {
		GameObject o = MapPoolManager.Inst.Get ("lotus_leaf");
		o.transform.SetParent (transform, false);
		o.transform.rotation = Quaternion.identity;
		// The leaf sits at y 0.05, just above y 0.
		o.transform.position = new Vector3 (p.x, 0.05f, p.y);
		o.GetComponent<LotusLeaf> ().Init (this);
		return o;
	}

	public static void  AnimateFloatLog(Transform o) {
		var oldY = o.localPosition.y;
		// Bobs up 0.2 over 0.4 seconds and back down, and SetLoops(-1) repeats this forever.
		Utils.Make(DOTween.Sequence(), o.transform.DOLocalMoveY(oldY + 0.2f, 0.4f), o.DOLocalMoveY(oldY, 0.4f))
			.SetLoops(-1);
	}
	#endregion // Spawner

	#region Cloud
	public GameObject CreateCloud() {
		var o = Utils.MakeResObj<GameObject>("Floors/cloud_02");
		// Each axis scales from 2 to 2.4, and int Random.Range(0, 3) gives 0, 90 or 180 degrees.
		o.transform.localScale = new Vector3(
				UnityEngine.Random.Range(2f, 2.4f), 
				UnityEngine.Random.Range(2f, 2.4f), 
				UnityEngine.Random.Range(2f, 2.4f)
			);
		o.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 3) * 90, Vector3.up);

		var leader = CubeController.Inst.leaderCube;
		var leaderPosition = leader.transform.position;
		// Placed 4 to 5 units up, 5 to 18 units ahead and 5 to 10 units right of the leader.
		o.transform.position = new Vector3(leaderPosition.x, 4f + UnityEngine.Random.value, leaderPosition.z) 
			+ Vector3.forward * UnityEngine.Random.Range(5f, 18f) 
			+ Vector3.right * UnityEngine.Random.Range(5f, 10f);
		
		return o;
    }

	#endregion // Cloud




}
