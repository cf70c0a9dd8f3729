/*
 * Identifies each kind of action, as returned by IAction.id.
 */
namespace SelnoMex
{
	public enum ActionType
	{
		ActionDolphinPropose,
		ActionDolphin,
		ActionValdeTra
	}
}
