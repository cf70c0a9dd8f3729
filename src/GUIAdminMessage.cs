/*
 * Shows a queued text message in the "messages" layer with one of several prearranged button sets.
 * ShowMessage enqueues the window with a WndParams, and SetData fills the texts. SetData then
 * activates the set whose button mask equals the requested one and subscribes to its clicks. A
 * click stores the pressed button in result and closes the window, and the enqueue callback hands
 * result to onClose.
 */
using System;

public class GUIAdminMessage : GUIWindow
{
	public class WndParams
	{
		public string header;

		public string message;

		public GUIAdminButtons buttons;

		public bool modal;
	}

	public tk2dTextMesh txtHeader;

	public tk2dTextMesh txtMessage;

	public GUIAdminButtonSet[] buttonSets;

	public SpriteButton btnClose;

	public GUIAdminButtons result { get; private set; }

	public override string layer
	{
		get
		{
			return "messages";
		}
	}

	private void SetData(WndParams param)
	{
		Utilities.setText(txtHeader, param.header ?? string.Empty);
		Utilities.setText(txtMessage, param.message ?? string.Empty);
		bool setFound = false;
		foreach (GUIAdminButtonSet buttonSet in buttonSets)
		{
			if (buttonSet == null)
			{
				continue;
			}
			// Matching is by exact mask equality, so a set holding Ok and Cancle is not chosen for
			// a request of Ok alone; sets after the match are left untouched because of the break.
			buttonSet.gameObject.SetActive(buttonSet.buttons == param.buttons);
			if (buttonSet.buttons == param.buttons)
			{
				buttonSet.buttonClicked += delegate(GUIAdminButtons btn)
				{
					// The lock must be lifted before CloseSelf, because closingProhibited is set
					// true below for modal windows.
					closingProhibited = false;
					result = btn;
					CloseSelf();
				};
				setFound = true;
				break;
			}
		}
		if (!setFound)
		{
			ALNOMEX.Log.Error("GUIAdminMessage button set {0} not found", param.buttons);
		}
		if (btnClose != null)
		{
			btnClose.gameObject.SetActive(!param.modal);
		}
		// Only a modal window that found its button set is locked; a modal request with no
		// matching set stays closable.
		closingProhibited = setFound && param.modal;
	}

	public static void ShowMessage(string message, string header = null, bool modal = false, GUIAdminButtons buttons = GUIAdminButtons.Ok, Action<GUIAdminButtons> onClose = null)
	{
		WindowsController.EnqueueWindow(Prefabs.GUIAdminMessage, new WndParams
		{
			message = message,
			header = header,
			modal = modal,
			buttons = buttons
		}, modal, delegate(GUIWindow w)
		{
			GUIAdminMessage adminMessage = (GUIAdminMessage)w;
			onClose.Fire(adminMessage.result);
		});
	}
}
