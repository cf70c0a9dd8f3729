// The two ends of an asynchronous call (success with its results, or failure) that can be canceled before it answers.
namespace ALNOMEX
{
	public interface IAsyncCallback : ICancelable
	{
		void Succeed();
		void Fail();
	}

	public interface IAsyncCallback<T> : ICancelable
	{
		void Succeed(T result);
		void Fail();
	}

	public interface IAsyncCallback<T1, T2> : ICancelable
	{
		void Succeed(T1 result1, T2 result2);
		void Fail();
	}
}
