// Something running that can be called off; ICancelable<T> also carries the value it works on.
public interface ICancelable
{
	bool isCanceled { get; }
	void Cancel();
}

public interface ICancelable<T> : ICancelable
{
	T Value { get; }
}
