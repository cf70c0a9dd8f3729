// The half of the friends-help panel that picks the next broken building to ask friends about.
using System;
using ALNOMEX;

public partial class FriendsHelpPanel
{
	// Opens a help request for the cheapest broken building (or none when nothing is broken) and redraws.
	// The loading screen shows meanwhile; if the player gives up waiting, LoadingCanceled is raised.
	void AutoRequestNextBuilding()
	{
		var wo = new WaitingOperation(WaitingOperation.WAIT_SECONDS, () => LoadingCanceled.Fire(), true);
		cbunch.Add(wo);
		var cb = cbunch.Add<AskFriendData>(afd =>
		{
			wo.Finish();
			Refresh();
		}, () =>
		{
			wo.Finish();
			onFailed();
		});
		GameFriendsManager.helpFix_RequestAuto(cb.Succeed, cb.Fail);
	}
}
