// Stops a pending wait (a started coroutine) when called; returned by the WaitFor... helpers.
namespace ALNOMEX
{
	public delegate void CancelAction();
}
