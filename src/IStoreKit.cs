/*
 * Store contract: a busy check, an inventory refresh with success and failure callbacks and an
 * optional silent mode that defaults to false, and a product purchase with success and failure
 * callbacks.
 */
using System;

public interface IStoreKit
{
	bool isBusy();
	
	void UpdateInventoryWithCompletion(Action updCompleted, Action updFailed, bool silent=false);
	
	void Purchase(string product, Action DelegateSuccess, Action DelegateFaild);
}
