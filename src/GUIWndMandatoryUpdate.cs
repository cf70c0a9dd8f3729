// The forced update window (WndMandatoryUpdate): this version may no longer play; the only way on is the store page.
public class GUIWndMandatoryUpdate : GUIWindow
{
	public override string layer { get { return "messages"; } }

	public static void Show()
	{
		WindowsController.EnqueueWindow(Prefabs.WndMandatoryUpdate, null, true);
	}

	protected override void Awake()
	{
		base.Awake();
		closingProhibited = true;
	}

	void UpdateGame()
	{
		Core.OpenURL(GameInfo.MARKET_GAME_URL);
	}

	public override void Back()
	{
		UpdateGame();
	}
}
