/// <summary>
/// A fixed grid whose indices wrap on both axes, negative ones included.
/// </summary>
public class CircularArray2D<T>
{
	private T[,] items;

	public CircularArray2D(int width, int height)
	{
		items = new T[width, height];
	}

	public T this[int x, int y]
	{
		get { return items[Utils.PositiveMod(x, items.GetLength(0)), Utils.PositiveMod(y, items.GetLength(1))]; }
		set { items[Utils.PositiveMod(x, items.GetLength(0)), Utils.PositiveMod(y, items.GetLength(1))] = value; }
	}
}
