// Callbacks for one asynchronous call: Succeed and Fail pass on to the given actions unless the callback was canceled.
using System;

namespace ALNOMEX
{
	/// <summary>
	/// Keeps the same cancel rules as the two generic classes below. onFail may be left out, and
	/// only Fail reads it.
	/// </summary>
	public class AsyncCallback : IAsyncCallback
	{
		Action mOnSucceed;
		Action mOnFail;
		/// <summary>
		/// Only Cancel sets this, and nothing clears it, so a canceled callback stays silent from
		/// then on; Succeed and Fail test it before touching the actions.
		/// </summary>
		bool mCanceled;

		public AsyncCallback(Action onSucceed, Action onFail = null)
		{
			mOnSucceed = onSucceed;
			mOnFail = onFail;
		}

		public bool isCanceled { get { return mCanceled; } }

		public void Succeed()
		{
			if (!mCanceled)
				mOnSucceed.Fire();
		}

		public void Fail()
		{
			if (!mCanceled)
				mOnFail.Fire();
		}

		/// <summary>
		/// Raises the flag and drops both actions, so this callback no longer holds whatever they
		/// capture; later calls to Succeed or Fail return before reading them.
		/// </summary>
		public void Cancel()
		{
			mCanceled = true;
			mOnSucceed = null;
			mOnFail = null;
		}
	}

	/// <summary>
	/// Keeps the same cancel rules as the class above; Succeed hands its one result to the action.
	/// </summary>
	public class AsyncCallback<T> : IAsyncCallback<T>
	{
		Action<T> mOnSucceed;
		Action mOnFail;
		bool mCanceled;

		public AsyncCallback(Action<T> onSucceed, Action onFail = null)
		{
			mOnSucceed = onSucceed;
			mOnFail = onFail;
		}

		public bool isCanceled { get { return mCanceled; } }

		public void Succeed(T result)
		{
			if (!mCanceled)
				mOnSucceed.Fire(result);
		}

		public void Fail()
		{
			if (!mCanceled)
				mOnFail.Fire();
		}

		public void Cancel()
		{
			mCanceled = true;
			mOnSucceed = null;
			mOnFail = null;
		}
	}

	/// <summary>
	/// Same again, with both results passed to the action in the order given.
	/// </summary>
	public class AsyncCallback<T1, T2> : IAsyncCallback<T1, T2>
	{
		Action<T1, T2> mOnSucceed;
		Action mOnFail;
		bool mCanceled;

		public AsyncCallback(Action<T1, T2> onSucceed, Action onFail = null)
		{
			mOnSucceed = onSucceed;
			mOnFail = onFail;
		}

		public bool isCanceled { get { return mCanceled; } }

		public void Succeed(T1 result1, T2 result2)
		{
			if (!mCanceled)
				mOnSucceed.Fire(result1, result2);
		}

		public void Fail()
		{
			if (!mCanceled)
				mOnFail.Fire();
		}

		public void Cancel()
		{
			mCanceled = true;
			mOnSucceed = null;
			mOnFail = null;
		}
	}
}
