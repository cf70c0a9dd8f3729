// CancelableBunch.Add for a backend call's two answers: the command's JSON data, or the failed result.
using System;

namespace ALNOMEX
{
	public static class BackEndCallbackExtension
	{
		public static AsyncResultCallback<JsonObject, BackEndResult> Add(this CancelableBunch bunch, Action<JsonObject> onSucceed, Action<BackEndResult> onFail)
		{
			return bunch.Add<JsonObject, BackEndResult>(onSucceed, onFail);
		}
	}
}
