/// <summary>
/// Shows a message with a don't-show-again checkbox through the window queue. Show skips queueing
/// when the key, prefixed with DSAKs_, is already true in DataVault. SetData, given a WndParams,
/// blocks closing and subscribes the OK button. OK then allows closing, stores true under the key
/// only when the box is checked and the key is non-empty, and closes. IsCanCoveredBy returns false
/// for every prefab.
/// </summary>
public class GUIDontShowPopup : GUIWindow
{
	private class WndParams
	{
		public string locKey;
		public string dontShowAgainKey;
	}

	public tk2dTextMesh			textMessage;
	public CheckBoxSpriteButton	checkDontShowAgain;
	public SpriteButton			buttonOk;

	private string dontShowAgainKey;

	#region overrides

	public override string layer { get { return "messages"; } }
	
	public override bool IsCanCoveredBy(Prefabs prefab)
	{
		return false;
	}

	#endregion

	private void SetData(WndParams prms)
	{
		closingProhibited = true;
		dontShowAgainKey = prms.dontShowAgainKey;

		Utilities.setText(textMessage, Localize.Text(prms.locKey));

		checkDontShowAgain.state = false;

		buttonOk.onRelease += buttonOk_onRelease;
	}

	void buttonOk_onRelease()
	{
		closingProhibited = false;

		if (!string.IsNullOrEmpty(dontShowAgainKey) && checkDontShowAgain.state)
			DataVault.SetValue(dontShowAgainKey, true);

		CloseSelf();
	}

	public static void ShowCanLostProgress()
	{
		Show("can_lost_progress_webgl", "CLP");
	}

	private static void Show(string locKey, string dontShowAgainKey)
	{
		if (!string.IsNullOrEmpty(dontShowAgainKey))
		{
			dontShowAgainKey = string.Format("DSAKs_{0}", dontShowAgainKey);
			if (DataVault.GetBoolean(dontShowAgainKey))
				return;
		}

		WindowsController.EnqueueWindow(Prefabs.GUIDontShowPopup, new WndParams { locKey = locKey, dontShowAgainKey = dontShowAgainKey });
	}
}
