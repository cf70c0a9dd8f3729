// A per-frame event that drives the bundle manager.
namespace dlc
{
	using System;

	public interface IOnUpdateEventDispatcher
	{
		event Action onUpdate;
	}
}
