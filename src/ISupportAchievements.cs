/// <summary>
/// Implemented by services that can show an achievements view.
/// </summary>
public interface ISupportAchievements
{
	void ShowAchievements();
}
