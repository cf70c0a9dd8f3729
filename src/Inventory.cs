// Counts of items by key (the products in storage): a missing key counts 0, and a count taken down to 0 or below drops its key.
using System.Collections;
using System.Collections.Generic;

public class Inventory<T> : IEnumerable<KeyValuePair<T, int>>
{
	readonly Dictionary<T, int> mCounts = new Dictionary<T, int>();

	public int Count { get { return mCounts.Count; } }

	public int this[T key]
	{
		get
		{
			int count;
			return mCounts.TryGetValue(key, out count) ? count : 0;
		}
	}

	public bool ContainsKey(T key)
	{
		return mCounts.ContainsKey(key);
	}

	public void Add(T key, int count)
	{
		mCounts[key] = this[key] + count;
	}

	public void Remove(T key, int count)
	{
		int left = this[key] - count;
		if (left > 0)
			mCounts[key] = left;
		else
			mCounts.Remove(key);
	}

	public bool Remove(T key)
	{
		return mCounts.Remove(key);
	}

	public IEnumerator<KeyValuePair<T, int>> GetEnumerator()
	{
		return mCounts.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
