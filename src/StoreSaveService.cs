/*
 * Pushes the local save to cloud storage. While saving is not yet possible, it logs and calls
 * itself again after a 0.2 delay, with no limit on attempts, so onFailed can only come from the
 * push itself.
 */
using System;

class StoreSaveService : IStoreSaveService
{
	public StoreSaveService() {}

	#region IStoreSaveService implementation
	public void StoreSave(Action onComplete, Action onFailed)
	{
		if(SaveFileCloudStorage.CanSave)
			SaveFileCloudStorage.PushLocalSaveToServer(onComplete, onFailed);
		else
		{
			ALNOMEX.Log.Write("StoreSaveService", "SaveFileCloudStorage.CanSave=false. Will be retried after short delay");
			Timer.Delay(0.2f, ()=> this.StoreSave(onComplete, onFailed));
		}
	}
	#endregion
}
