// Delayed and conditional calls on coroutines: on the given owner (stopped with it) or on the persistent object.
using System;
using System.Collections;
using UnityEngine;

public static class Timer
{
	public delegate bool NoParamPredicate();

	public interface IControl
	{
		void Stop();
	}

	// Calls the action on the next frame.
	public static void Delay(Action action)
	{
		Run(null, NextFrame(action));
	}

	public static void Delay(float sec, Action action)
	{
		Run(null, After(sec, action));
	}

	public static void Delay(MonoBehaviour owner, float sec, Action action)
	{
		Run(owner, After(sec, action));
	}

	public static IControl DelayControlled(float sec, Action action)
	{
		return DelayControlled(null, sec, action);
	}

	public static IControl DelayControlled(MonoBehaviour owner, float sec, Action action)
	{
		var control = new Control();
		control.Start(owner, After(sec, () => { control.stopped = true; action.Fire(); }));
		return control;
	}

	// Calls the predicate now and then every interval seconds (every frame for 0) until it returns false.
	public static void WaitWhile(NoParamPredicate predicate, float interval = 0f)
	{
		Run(null, While(predicate, interval));
	}

	public static void WaitWhile(MonoBehaviour owner, NoParamPredicate predicate, float interval = 0f)
	{
		Run(owner, While(predicate, interval));
	}

	public static void WaitForEndOfFrame(Action action)
	{
		Run(null, EndOfFrame(action));
	}

	static IEnumerator NextFrame(Action action)
	{
		yield return null;
		action.Fire();
	}

	static IEnumerator After(float sec, Action action)
	{
		yield return new WaitForSeconds(sec);
		action.Fire();
	}

	static IEnumerator While(NoParamPredicate predicate, float interval)
	{
		while (predicate())
			yield return interval > 0f ? new WaitForSeconds(interval) : null;
	}

	static IEnumerator EndOfFrame(Action action)
	{
		yield return new WaitForEndOfFrame();
		action.Fire();
	}

	// A destroyed owner runs nothing; no owner at all means the persistent object.
	static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
	{
		if (ReferenceEquals(owner, null))
			owner = PersistentGameObject.Instance;
		else if (owner == null || !owner.gameObject.activeInHierarchy)
			return null;
		return owner.StartCoroutine(routine);
	}

	class Control : IControl
	{
		MonoBehaviour mOwner;
		Coroutine mCoroutine;
		internal bool stopped;

		internal void Start(MonoBehaviour owner, IEnumerator routine)
		{
			mOwner = ReferenceEquals(owner, null) ? PersistentGameObject.Instance : owner;
			mCoroutine = Run(mOwner, routine);
		}

		public void Stop()
		{
			if (stopped)
				return;
			stopped = true;
			if (mCoroutine != null && mOwner != null)
				mOwner.StopCoroutine(mCoroutine);
		}
	}
}
