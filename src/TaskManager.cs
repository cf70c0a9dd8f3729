/*
 * Runs queued tasks one at a time on a single coroutine, taking the front of the priority queue
 * and stepping its enumerator by hand. A task is dequeued only after it finishes. Stepping pauses
 * while scene loading is incomplete. Stop is checked only after the queue is empty, so queued
 * tasks still run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Department for task queue management
/// </summary>
public class TaskManager : ScriptableObject
{
	public static class Priority { public const int HIGH = 2; }

	private bool isRunning = false;

	private PriorityQueue tasks = new PriorityQueue();

	public TaskManager ()
	{
	}

	public void AddToQueue( Task newTask, int priority = 1 )
	{
		tasks.Enqueue( priority, newTask );
	}

	public void Run()
	{
		isRunning = true;
		CoroutineHelper.StartCoroutineWrapper( Process() );
	}

	public void Stop()
	{
		isRunning = false;
	}

	private IEnumerator Process()
	{
		// Starting again with Run while this loop is alive would start a second Process over the
		// same queue.
		while( isRunning == true ) {
			while( tasks.Count() > 0 ) {
				var ctx = new Stack<IEnumerator>();
				Task task = tasks.Peek();
				ctx.Push( task.Run() );
				while( ctx.Count > 0 ) {
					if( SceneControl.Instance != null && SceneControl.Instance.loadingComplete == true ) {
						IEnumerator currentEnumerator = ctx.Peek();
						if( !currentEnumerator.MoveNext() ) {
							ctx.Pop();
						} else {
							// Nested enumerables and enumerators are pushed and run inline. WWW
							// and YieldInstruction values are yielded to Unity. Values of other
							// types, and an enumerator yielding itself, are skipped.
							if ( currentEnumerator.Current != currentEnumerator && currentEnumerator.Current != null ) {
								if ( currentEnumerator.Current is WWW || currentEnumerator.Current is YieldInstruction ) {
									yield return currentEnumerator.Current;
								} else if ( currentEnumerator.Current is System.Collections.IEnumerable ) {
									ctx.Push( ( ( System.Collections.IEnumerable )currentEnumerator.Current ).GetEnumerator() );
								} else if ( currentEnumerator.Current is System.Collections.IEnumerator ) {
									ctx.Push( currentEnumerator.Current as System.Collections.IEnumerator );
								}
							}
						}
					}
					yield return null;
				}
				tasks.Dequeue();
			}
			yield return null;
		}
	}
}
