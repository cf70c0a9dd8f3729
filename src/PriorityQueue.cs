using System.Collections.Generic;

//=====================================================================
// PriorityQueue - a List-based priority queue (max-based).
//=====================================================================
public class PriorityQueue
{
	// store a list of type <int, T> where T is a class instance.
	private List<KeyValuePair<int, Task>> data = new List<KeyValuePair<int, Task>>();

	/// <summary>
	/// Sift up: the new item swaps with its parent at (i - 1) / 2 while its key is strictly
	/// greater, so an equal key stays below the existing one.
	/// </summary>
	public void Enqueue(int priority, Task item)
	{
		data.Add(new KeyValuePair<int, Task>(priority, item));

		int child = data.Count - 1; 
		while (child > 0)
		{
			int parent = (child - 1) / 2;
			if (data[child].Key <= data[parent].Key) break;
			KeyValuePair<int, Task> tmp = data[child];
			data[child] = data[parent];
			data[parent] = tmp;
			child = parent;
		}
	}

	/// <summary>
	/// Precondition: Count() &gt; 0, otherwise data[0] throws.
	/// </summary>
	public Task Dequeue()
	{
		int last = data.Count - 1; 
		KeyValuePair<int, Task> frontItem = data[0]; 
		// The last item moves to the root and sinks. With a single item it is copied and then
		// removed, and the loop stops at once.
		data[0] = data[last];
		data.RemoveAt(last);

		--last;
		int parent = 0;
		while (true)
		{
			int child = parent * 2 + 1; 
			if (child > last) break;  
			int rc = child + 1;
			// Taking the larger child keeps the parent at least as large as both children after
			// the swap.
			if (rc <= last && data[rc].Key > data[child].Key) // If there is an rc (i.e., lc + 1), and it has higher priority than lc...
				child = rc; // Then make rc the new lc.

			if (data[parent].Key >= data[child].Key)
				break;

			KeyValuePair<int, Task> tmp = data[parent];
			data[parent] = data[child];
			data[child] = tmp;
			parent = child;
		}
		return frontItem.Value;
	}

	/// <summary>
	/// Returns the highest priority without removing it; throws when empty.
	/// </summary>
	public Task Peek()
	{
		return data[0].Value;
	}

	public int Count()
	{
		return data.Count;
	}

	public override string ToString()
	{
		string s = string.Empty;
		for (int i = 0; i < data.Count; ++i)
			s += data[i].ToString() + " ";
		s += "count = " + data.Count;
		return s;
	}

	/// <summary>
	/// Checks the max-heap rule: every parent key is at least the keys at 2p + 1 and 2p + 2.
	/// </summary>
	public bool IsConsistent()
	{
		if (data.Count == 0) return true;

		int last = data.Count - 1;
		for (int parent = 0; parent < data.Count; ++parent)
		{
			int lc = 2 * parent + 1;
			int rc = 2 * parent + 2;
			if (lc <= last)
			{
				if (data[parent].Key < data[lc].Key)
					return false;
			}
			if (rc <= last)
			{
				if (data[parent].Key < data[rc].Key)
					return false;
			}
		}
		return true;
	}
}
