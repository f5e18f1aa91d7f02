using UnityEngine;

/// <summary>
/// A tile coordinate: x is the column, y the row (world z).
/// </summary>
public struct IntVec2
{
	public int x;
	public int y;

	public IntVec2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public static IntVec2 operator +(IntVec2 a, IntVec2 b) { return new IntVec2(a.x + b.x, a.y + b.y); }
	public static IntVec2 operator -(IntVec2 a, IntVec2 b) { return new IntVec2(a.x - b.x, a.y - b.y); }
	public static bool operator ==(IntVec2 a, IntVec2 b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(IntVec2 a, IntVec2 b) { return !(a == b); }

	public override bool Equals(object obj) { return obj is IntVec2 && this == (IntVec2)obj; }
	public override int GetHashCode() { return x * 7919 + y; }
	public override string ToString() { return "(" + x + ", " + y + ")"; }

	public Vector3 ToVector3(float height)
	{
		return new Vector3(x, height, y);
	}

	/// <summary>
	/// Steps along the grid: |dx| + |dy|.
	/// </summary>
	public int RectDistance(IntVec2 o)
	{
		return System.Math.Abs(x - o.x) + System.Math.Abs(y - o.y);
	}

	public IntVec2 PositiveMod(IntVec2 size)
	{
		return new IntVec2(Utils.PositiveMod(x, size.x), Utils.PositiveMod(y, size.y));
	}
}
