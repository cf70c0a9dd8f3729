// A value with a cancel flag: one run of a process, which later steps check before they go on.
public class Cancelable<T> : ICancelable<T>
{
	readonly T mValue;
	bool mCanceled;

	public Cancelable(T value)
	{
		mValue = value;
	}

	public T Value { get { return mValue; } }

	public bool isCanceled { get { return mCanceled; } }

	public void Cancel()
	{
		mCanceled = true;
	}
}
