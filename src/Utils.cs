using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public static class Utils
{
	/// <summary>
	/// A live copy of the resource at path.
	/// </summary>
	public static T MakeResObj<T>(string path) where T : Object
	{
		return Object.Instantiate(Resources.Load<T>(path));
	}

	/// <summary>
	/// A flat unit vector at a random angle between minDeg and maxDeg.
	/// </summary>
	public static Vector3 RandomPlanarDir(float minDeg, float maxDeg)
	{
		return Quaternion.AngleAxis(Random.Range(minDeg, maxDeg), Vector3.up) * Vector3.forward;
	}

	public static float RandomSign()
	{
		return Random.value < 0.5f ? -1f : 1f;
	}

	public static int RandomSignInt()
	{
		return Random.value < 0.5f ? -1 : 1;
	}

	private static readonly Vector3[] facings = { Vector3.forward, Vector3.back, Vector3.left, Vector3.right };

	public static Vector3 RandomFacing()
	{
		return facings[Random.Range(0, facings.Length)];
	}

	public static Sequence Make(Sequence sequence, params Tween[] tweens)
	{
		foreach (var t in tweens)
			sequence.Append(t);
		return sequence;
	}

	/// <summary>
	/// The tile under a point: x to the column, z to the row.
	/// </summary>
	public static IntVec2 RoundToInt(this Vector3 v)
	{
		return new IntVec2(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.z));
	}

	public static Vector3 withX(this Vector3 v, float x) { return new Vector3(x, v.y, v.z); }
	public static Vector3 withY(this Vector3 v, float y) { return new Vector3(v.x, y, v.z); }
	public static Vector3 withZ(this Vector3 v, float z) { return new Vector3(v.x, v.y, z); }

	public static T EnsureComp<T>(this GameObject o) where T : Component
	{
		var c = o.GetComponent<T>();
		return c ? c : o.AddComponent<T>();
	}

	public static int PositiveMod(int a, int m)
	{
		int r = a % m;
		return r < 0 ? r + m : r;
	}

	public static void SetY(this Transform t, float y)
	{
		t.position = t.position.withY(y);
	}

	/// <summary>
	/// Copies all of src into dst with its corner at (x, y).
	/// </summary>
	public static void CopyArray2D<T>(T[,] src, T[,] dst, int x, int y)
	{
		for (int i = 0; i < src.GetLength(0); i++)
			for (int j = 0; j < src.GetLength(1); j++)
				dst[x + i, y + j] = src[i, j];
	}
}
