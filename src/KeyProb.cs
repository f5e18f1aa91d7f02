using System.Collections.Generic;

/// <summary>
/// A key with a weight. Tables are made cumulative with ToAdditive before FetchKeyByProb.
/// </summary>
public class KeyProb<T>
{
	public T key;
	public float prob;

	public KeyProb(T key, float prob)
	{
		this.key = key;
		this.prob = prob;
	}

	public static List<KeyProb<T>> ToAdditive(List<KeyProb<T>> list)
	{
		var res = new List<KeyProb<T>>(list.Count);
		float sum = 0;
		foreach (var kp in list)
		{
			sum += kp.prob;
			res.Add(new KeyProb<T>(kp.key, sum));
		}
		return res;
	}

	/// <summary>
	/// Picks the first entry whose cumulative weight exceeds value (0 to 1) times the total. An entry
	/// of zero weight never exceeds the one before it, so it is never picked.
	/// </summary>
	public static T FetchKeyByProb(List<KeyProb<T>> additiveList, float value)
	{
		float target = value * additiveList[additiveList.Count - 1].prob;
		float prev = 0;
		T last = default(T);
		foreach (var kp in additiveList)
		{
			if (kp.prob > prev)
			{
				if (kp.prob > target)
					return kp.key;
				last = kp.key;
			}
			prev = kp.prob;
		}
		// value 1 reaches the total itself: the last weighted entry.
		return last;
	}
}
