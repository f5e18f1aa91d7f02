/// <summary>
/// Enumerations shared across the game: tile kinds, the four map directions plus None, game event
/// ids, actor kinds, cube skills and stage events. Program's tileChars gives every TileType value a
/// printed character.
/// </summary>
public enum TileType
{
	FLOOR,
	HOLE,
	FLOWER,
	SHOOTER_FLOWER,
	NAIL_BOARD,
	NAIL_BOARD_CRUSHED,
	TREE,
	TRUNK,
	CHEST,
	KEY,
	FLOAT_LOG,
	LOTUS_LEAF,
	BOOSTER_AXE,
	BOOSTER_LOG,
	UNSTABLE_FLOOR,
	UNSTABLE_FLOOR_SHAKING,
}

public enum MapDir
{
	None,
	North,
	South,
	West,
	East,
}

/// <summary>
/// Game events, dispatched through GameEventManager.
/// </summary>
public enum GE
{
	AddScore,
	UseMoveForward,
	FriendCountChanged,
	ChangeCoin,
	KeyFlyOverAnimation,
	StartingFalling,
}

public enum ActorType
{
	Bee,
}

public enum CubeSkill
{
	None,
	Twins,
	PlantTrees,
	NailStomper,
	FistShooter,
	TreeStomper,
	BridgeBuilder,
	Ghost,
	TimeWarp,
	DyingScream,
}

namespace MapExt
{
	public enum StageEvent
	{
		None,
		BunnyGiant,
		FrogRain,
	}
}
