using UnityEngine;

public class FriendsHelpPanelHelped : FriendsHelpPanelCommon
{
	public void UpdateProgress(int progress)
	{
		askFriendData.progress = progress;
		
		StartCoroutine(RunHelpAnimation());
		RefreshProgress();

		// The profile is refreshed without callbacks, so any failure is ignored here.
		GameFriendsManager.GetUserProfile(true, null, null);
	}

	public bool isRepaired
	{
		get
		{
			// Progress that reaches or goes past need counts as repaired.
			return askFriendData.progress >= askFriendData.need;
		}
	}
}
