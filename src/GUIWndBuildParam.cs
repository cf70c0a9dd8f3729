/// <summary>
/// Carries the tile and the finish-button highlight flag into GUIWndBuildInfo.SetData.
/// </summary>
public class GUIWndBuildParam
{
	public ITileBuilding tile;
	public bool highlightFinishButton;
}
