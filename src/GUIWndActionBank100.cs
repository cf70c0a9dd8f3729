/// <summary>
/// Closing this window, by Buy or any other way, opens the rubies bank.
/// </summary>
public class GUIWndActionBank100 : GUIWindow
{
	private void Buy()
	{
		CloseSelf();
	}

	public override void Close()
	{
		GUIWndBank.ShowBank(CurrencyType.CURRENCY_RUBIES);
		base.Close();
	}
}
