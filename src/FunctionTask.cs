using System.Collections;
using UnityEngine;

/// <summary>
/// Осуществляет выполнение функции вызовом делегата.
/// Реализован для унификации процессов в TaskManager
/// </summary>
public class FunctionTask : Task
{
	public delegate IEnumerator CoroutineDelegate();

	/// <summary>
	/// Задача завершена
	/// </summary>
	/// <value><c>true</c> if this instance is done; otherwise, <c>false</c>.</value>
	public bool IsDone{ get; private set; }

	CoroutineDelegate coroutineDelegate = null;

	public FunctionTask () : base ()
	{
	}

	public void SetFunction( CoroutineDelegate coroutineDelegate )
	{
		this.coroutineDelegate = coroutineDelegate;
	}

	public override IEnumerator Run()
	{
		if( coroutineDelegate != null ) {
			// Waits for the supplied routine to finish before marking done; with no routine the
			// task completes at once.
			yield return CoroutineHelper.StartCoroutineWrapper( coroutineDelegate() );
		}
		IsDone = true;
	}

}
