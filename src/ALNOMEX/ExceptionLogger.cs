// Hands exceptions caught by the game to the crash reporter registered at start (LogMonitor), or to the Debug log before that.
using System;
using UnityEngine;

namespace ALNOMEX
{
	public static class ExceptionLogger
	{
		static Action<Exception, bool> mHandler;

		public static void Initialize(Action<Exception, bool> handler)
		{
			mHandler = handler;
		}

		public static void Log(Exception e, bool sendSaveFile = true)
		{
			if (e == null)
				return;
			var handler = mHandler;
			if (handler == null)
			{
				Debug.LogException(e);
				return;
			}
			Debug.Log(e.ToString());
			handler(e, sendSaveFile);
		}
	}
}
