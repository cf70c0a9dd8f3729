// A computed object (a list, a table) that is built again only when its key changes.
using System;

public class CachedObject<T, TKey> : CachedValue<T, TKey> where T : class
{
	public CachedObject(Func<T> compute, Func<TKey> key) : base(compute, key)
	{
	}
}
