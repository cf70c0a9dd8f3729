// A callback whose failure carries an error value (a backend call's result); Fail() without one also works.
using System;

namespace ALNOMEX
{
	public class AsyncResultCallback<T, E> : IAsyncCallback<T>
	{
		Action<T> mOnSucceed;
		Action<E> mOnFail;
		bool mCanceled;

		public AsyncResultCallback(Action<T> onSucceed, Action<E> onFail)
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

		public void Fail(E error)
		{
			if (!mCanceled)
				mOnFail.Fire(error);
		}

		public void Fail()
		{
			Fail(default(E));
		}

		public void Cancel()
		{
			mCanceled = true;
			mOnSucceed = null;
			mOnFail = null;
		}
	}
}
