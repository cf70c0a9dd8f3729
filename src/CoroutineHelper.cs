// Runs coroutines that belong to no scene object on the persistent object, and runs a routine through at once when it must finish now.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class CoroutineHelper
{
	// The routine runs on PersistentGameObject; an exception inside it is reported and ends that routine, and a routine
	// that waits on it does not go on (Core counts on that: a failed set-up or load stops the start there).
	public static Coroutine StartCoroutineWrapper(IEnumerator routine)
	{
		return PersistentGameObject.Instance.StartCoroutine(Guard(routine));
	}

	static IEnumerator Guard(IEnumerator routine)
	{
		while (true)
		{
			try
			{
				if (!routine.MoveNext())
					yield break;
			}
			catch (Exception e)
			{
				ALNOMEX.Log.ReportException(e);
				break;
			}
			yield return routine.Current;
		}
		while (true)
			yield return null;
	}

	// Steps the routine (and any routine it yields) to its end within this call; engine waits are skipped.
	public static void IterateSimple(IEnumerable routine)
	{
		var stack = new Stack<IEnumerator>();
		stack.Push(routine.GetEnumerator());
		while (stack.Count > 0)
		{
			IEnumerator top = stack.Peek();
			if (!top.MoveNext())
			{
				stack.Pop();
				var disposable = top as IDisposable;
				if (disposable != null)
					disposable.Dispose();
				continue;
			}
			object current = top.Current;
			if (current == null || current == top || current is string)
				continue;
			var nested = current as IEnumerator;
			if (nested != null)
			{
				stack.Push(nested);
				continue;
			}
			var nestedSequence = current as IEnumerable;
			if (nestedSequence != null)
				stack.Push(nestedSequence.GetEnumerator());
		}
	}
}
