// The per-frame event of the bundle manager, taken from UpdateHelper.
namespace dlc
{
	using System;

	public class OnUpdateEventDispatcher : IOnUpdateEventDispatcher
	{
		public event Action onUpdate
		{
			add { UpdateHelper.OnUpdate += value; }
			remove { UpdateHelper.OnUpdate -= value; }
		}
	}
}
