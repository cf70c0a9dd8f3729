// Hierarchy helpers.
using System.Collections.Generic;
using UnityEngine;

public static class GameObjectUtils
{
	// A copy of the direct children, so the caller may destroy or move them while looping.
	public static List<Transform> GetChildren(Transform parent)
	{
		var children = new List<Transform>();
		if (parent != null)
		{
			foreach (Transform child in parent)
				children.Add(child);
		}
		return children;
	}
}
