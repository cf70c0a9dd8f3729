/// <summary>
/// Implemented by services that can show a leaderboards view.
/// </summary>
public interface ISupportLeaderBoards
{
	void ShowLeaderBoards();
}
