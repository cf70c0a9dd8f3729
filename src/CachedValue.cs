// A computed value that is worked out again only when its key (e.g. the player's level) changes.
using System;
using System.Collections.Generic;

public class CachedValue<TValue, TKey>
{
	readonly Func<TValue> mCompute;
	readonly Func<TKey> mKey;
	TValue mValue;
	TKey mCachedKey;
	bool mHasValue;

	public CachedValue(Func<TValue> compute, Func<TKey> key)
	{
		mCompute = compute;
		mKey = key;
	}

	public TValue value
	{
		get
		{
			TKey key = mKey();
			if (!mHasValue || !EqualityComparer<TKey>.Default.Equals(key, mCachedKey))
			{
				mValue = mCompute();
				mCachedKey = key;
				mHasValue = true;
			}
			return mValue;
		}
	}
}
