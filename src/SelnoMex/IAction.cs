/*
 * Timed in-game action with an ActionType id, settable time left and total time, an icon prefab
 * name and icon, a flag for stopping by timer, and init, update, stop and icon-press handlers.
 */
namespace SelnoMex
{
	public interface IAction
	{
		ActionType id { get; }

		float timeLeft { get; set; }
		float timeTotal { get; set; }

		string iconPrefabName { get; }
		IActionIcon actionIcon { get; set; }

		bool stopByTimer { get; }

		void Init();
		void Update();
		void OnStopAction();
		void OnIconPress();
	}
}
