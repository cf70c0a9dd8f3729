// General helpers on strings and collections: emptiness checks, random picks, ForEach, CSV joins, grid neighbours.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static extension helpers: null-or-empty checks for strings and collections, a ForEach over any
/// sequence, random element picks, a separator join and the four side neighbours of a grid point.
/// The random picks chain: GetRandomElement without a default passes default(T) to the overload
/// that takes one, which calls TryGetRandomElement, so a null or empty list yields the default
/// instead of throwing.
/// </summary>
public static class Extension
{
	public static bool IsNullOrEmpty(this string text)
	{
		return string.IsNullOrEmpty(text);
	}

	public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
	{
		return collection == null || collection.Count == 0;
	}

	public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
	{
		foreach (var item in items)
			action(item);
	}

	public static bool TryGetRandomElement<T>(this IList<T> list, out T element)
	{
		if (list == null || list.Count == 0)
		{
			element = default(T);
			return false;
		}
		// With int arguments Random.Range excludes the maximum, so the index runs from 0 to
		// Count-1; for Count 3 it is 0, 1 or 2.
		element = list[UnityEngine.Random.Range(0, list.Count)];
		return true;
	}

	public static T GetRandomElement<T>(this IList<T> list, T defaultValue)
	{
		T element;
		return list.TryGetRandomElement(out element) ? element : defaultValue;
	}

	public static T GetRandomElement<T>(this IList<T> list)
	{
		return list.GetRandomElement(default(T));
	}

	public static string ToCSV<T>(this IEnumerable<T> items, string separator)
	{
		// A null sequence gives an empty string, and so does an empty one.
		return items == null ? string.Empty : string.Join(separator, items);
	}

	// The four cells that share a side with pos, dx and dy apart.
	public static IEnumerable<Vector2> GetNeighbors4(Vector2 pos, float dx, float dy)
	{
		// The order is right, left, up, down: for pos (2,3), dx 1 and dy 0.5 this yields (3,3),
		// (1,3), (2,3.5), (2,2.5).
		yield return new Vector2(pos.x + dx, pos.y);
		yield return new Vector2(pos.x - dx, pos.y);
		yield return new Vector2(pos.x, pos.y + dy);
		yield return new Vector2(pos.x, pos.y - dy);
	}
}
