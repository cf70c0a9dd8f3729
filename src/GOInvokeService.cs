// Calls a delegate after a delay for as long as its game object lives.
using System;
using System.Collections;
using UnityEngine;

public class GOInvokeService : MonoBehaviour
{
	public void callDelegateAfter(Action action, float seconds)
	{
		StartCoroutine(CallAfter(action, seconds));
	}

	IEnumerator CallAfter(Action action, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		action.Fire();
	}
}
