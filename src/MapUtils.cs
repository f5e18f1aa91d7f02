using UnityEngine;

/// <summary>
/// Finds what stands on the tile under a point, through the colliders there.
/// </summary>
public static class MapUtils
{
	public const int cacheSize = 16;

	// Just under half a tile wide, so the next tile's objects are never included; tall enough for
	// a nail board at 0, a cube at 0.5 and a corpse in the water.
	private static readonly Vector3 tileHalfExtents = new Vector3(0.45f, 1f, 0.45f);

	static Collider[] Overlap(Vector3 position)
	{
		var center = position.RoundToInt().ToVector3(position.y);
		return Physics.OverlapBox(center, tileHalfExtents);
	}

	public static T GetObj<T>(Vector3 position) where T : Component
	{
		foreach (var col in Overlap(position))
		{
			var comp = col.GetComponent<T>();
			if (comp)
				return comp;
		}
		return null;
	}

	/// <summary>
	/// Fills result with the objects on the tile and returns how many there are.
	/// </summary>
	public static int GetNoAlloc(Vector3 position, GameObject[] result)
	{
		var cols = Overlap(position);
		int count = Mathf.Min(cols.Length, result.Length);
		for (int i = 0; i < count; i++)
			result[i] = cols[i].gameObject;
		return count;
	}
}
