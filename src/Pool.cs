// Reuses copies of a prototype object: Allocate takes a free copy (or makes one), Free hides it for the next Allocate.
using System.Collections.Generic;
using UnityEngine;

public class Pool
{
	readonly GameObject mPrototype;
	readonly string mContainerName;
	readonly Stack<GameObject> mFree = new Stack<GameObject>();
	GameObject mContainer;

	// The copies are kept under a root object of the given name.
	public Pool(GameObject prototype, string containerName)
	{
		mPrototype = prototype;
		mContainerName = containerName;
	}

	public GameObject Prototype { get { return mPrototype; } }

	public GameObject Allocate()
	{
		while (mFree.Count > 0)
		{
			GameObject free = mFree.Pop();
			if (free != null)
			{
				free.SetActive(true);
				return free;
			}
		}
		if (mContainer == null)
			mContainer = new GameObject(mContainerName);
		GameObject copy = Object.Instantiate(mPrototype);
		copy.transform.parent = mContainer.transform;
		copy.SetActive(true);
		return copy;
	}

	public void Free(GameObject item)
	{
		if (item == null)
			return;
		item.SetActive(false);
		if (!mFree.Contains(item))
			mFree.Push(item);
	}
}
