/*
 * Stores the save, then calls either the completion callback or the failure callback.
 */
using System;

public interface IStoreSaveService
{
	void StoreSave(Action onComplete, Action onFailed);
}
