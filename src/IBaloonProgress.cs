/// <summary>
/// Receives a progress value for a balloon to display.
/// </summary>
public interface IBaloonProgress
{
	void SetProgress(float progress);
}
