// Combinators for Predicate<T>.
using System;

public static class Predicates<T>
{
	// True for an item when every one of the predicates is (true for any item when none is given).
	public static Predicate<T> TrueForAll(params Predicate<T>[] predicates)
	{
		return item =>
		{
			foreach (Predicate<T> p in predicates)
				if (!p(item)) return false;
			return true;
		};
	}
}
