// The pending callbacks and operations of one owner (a window, a panel): Cancel calls them all off at once.
using System;
using System.Collections.Generic;

namespace ALNOMEX
{
	public class CancelableBunch
	{
		readonly List<ICancelable> mItems = new List<ICancelable>();
		bool mCanceled;

		// An item added after Cancel is canceled at once.
		public void Add(ICancelable item)
		{
			Keep(item);
		}

		public IAsyncCallback Add(Action onSucceed, Action onFail = null)
		{
			return Keep(new AsyncCallback(onSucceed, onFail));
		}

		public IAsyncCallback<T> Add<T>(Action<T> onSucceed, Action onFail = null)
		{
			return Keep(new AsyncCallback<T>(onSucceed, onFail));
		}

		public IAsyncCallback<T1, T2> Add<T1, T2>(Action<T1, T2> onSucceed, Action onFail = null)
		{
			return Keep(new AsyncCallback<T1, T2>(onSucceed, onFail));
		}

		public AsyncResultCallback<T, E> Add<T, E>(Action<T> onSucceed, Action<E> onFail)
		{
			return Keep(new AsyncResultCallback<T, E>(onSucceed, onFail));
		}

		T Keep<T>(T item) where T : class, ICancelable
		{
			if (item == null)
				return null;
			if (mCanceled)
				item.Cancel();
			else
			{
				mItems.RemoveAll(i => i.isCanceled);
				mItems.Add(item);
			}
			return item;
		}

		public void Cancel()
		{
			mCanceled = true;
			var items = mItems.ToArray();
			mItems.Clear();
			foreach (var item in items)
				item.Cancel();
		}
	}
}
