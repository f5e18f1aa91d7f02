public static class Global
{
	/// <summary>
	/// The leader's first tile; the cleared path ahead reaches the starting stage at row 26.
	/// </summary>
	public static IntVec2 startPos = new IntVec2(6, 22);
}
