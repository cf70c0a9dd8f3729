/*
 * Info window for the dolphin action. It shows Buy only when neither the dolphin action nor its
 * proposal is found. Buy closes all windows and, if the network is reachable, sends
 * "promos.subscription.wish" with the session, opening GUIWndWOF on success; otherwise it shows a
 * loading error.
 */
using ALNOMEX;
using UnityEngine;

public class GUIWndDolphinInfo : GUIWindow
{
	public GameObject btnBuy;

	public override string layer
	{
		get
		{
			return "messages";
		}
	}

	protected override void Awake()
	{
		base.Awake();
		if (SelnoMex.Actions.GetActionById(SelnoMex.ActionType.ActionDolphin) == null && SelnoMex.Actions.GetActionById(SelnoMex.ActionType.ActionDolphinPropose) == null)
		{
			btnBuy.SetActive(true);
		}
		else
		{
			btnBuy.SetActive(false);
		}
	}

	private void Buy()
	{
		WindowsController.Instance.CloseAllWindows(false);
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			BackEndRequest.CallWithSession("promos.subscription.wish", null, delegate(ALNOMEX.JsonObject x)
			{
				GUIWndWOF.ShowWindow();
			}, delegate
			{
				GUIErrorPopup.ShowLoadingError();
			});
		}
		else
		{
			GUIErrorPopup.ShowLoadingError();
		}
	}
}
