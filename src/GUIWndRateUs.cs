// The rating prompt (WndRateUs, opened by RateUsTask): rating opens the game's store page, and either answer
// stops the prompt for good (RateUs keeps the flag).
public class GUIWndRateUs : GUIWindow
{
	void Rate()
	{
		RateUs.ProcessRate();
		CloseSelf();
	}

	void Cancel()
	{
		RateUs.ProcessCancel();
		CloseSelf();
	}
}
