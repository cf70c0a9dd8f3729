/*
 * Keeps one busy flag in a static field, so every BufferedCall list shares it. A coroutine waits
 * for the flag to clear before appending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.calroRix.VkUnityPlugin;

public static class ExtensionMethodsForIListOfBufferedCalls
{
	public static bool _isBusy = false;
	
	public static bool isBusy(this IList<BufferedCall> l)
	{
		return _isBusy;
	}
	public static void SetBusy(this IList<BufferedCall> l, bool busyOrNot)
	{
		_isBusy = busyOrNot;
	}
	
	/// <summary>
	/// Only appends when driven by StartCoroutine, which resumes it each frame until the flag
	/// drops.
	/// </summary>
	public static IEnumerator AddSafly(this IList<BufferedCall> l, BufferedCall bc)
	{
		
		while (_isBusy)
		{
			yield return null;
		}
		
		l.Add(bc);;		
		
	}
}
