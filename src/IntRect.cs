/// <summary>
/// A rectangle of tiles; min and max are both inside it.
/// </summary>
public struct IntRect
{
	public IntVec2 min;
	public IntVec2 max;

	public IntRect(IntVec2 min, IntVec2 max)
	{
		this.min = min;
		this.max = max;
	}

	public bool ContainsPoint(IntVec2 p)
	{
		return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
	}
}
