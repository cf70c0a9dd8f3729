/*
 * Base for the friend-help panels: it holds the current ask-for-help data, shows its repair
 * progress, building name and icon, and plays the helped animation. Refresh reloads the data from
 * GameFriendsManager and the help counter from ServerCounters. Subclasses call it, or
 * RefreshProgress after changing progress themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ALNOMEX;

public class FriendsHelpPanelCommon : MonoBehaviour
{
	public GUIProgressBar pgrsBuildingRepair;
	public tk2dTextMesh lblRepairProgress;
	public tk2dTextMesh lblBuildingName;
	public BuildingIcon buildingIcon;
	public Animation helpedAnimation;

	protected int startHelpsCount;
	protected int curentHelpsCount;

	protected AskFriendData askFriendData;

	protected ALNOMEX.CancelableBunch cbunch {
		get;
		private set;
	}

	public ITileBuilding building {
		get { return askFriendData.building; }
	}

	public virtual void Awake()
	{
		// Asynchronous callbacks are registered through this bunch, which belongs to a component
		// on the same object. Overrides of Awake must call this one before cbunch is used.
		cbunch = gameObject.AddComponent<ALNOMEX.CancelableBehaviour>().bunch;
	}

	public virtual void Start()
	{
		helpedAnimation.gameObject.SetActive(false);
		Refresh();
	}

	protected IEnumerator RunHelpAnimation()
	{
		helpedAnimation.gameObject.SetActive(true);
		helpedAnimation.Play(PlayMode.StopAll);

		while (helpedAnimation.isPlaying)
		{
			yield return new WaitForEndOfFrame();
		}

		helpedAnimation.gameObject.SetActive(false);
	}

	public virtual void Refresh()
	{
		startHelpsCount = ServerCounters.GetCounter("HelpFix_Helps");
		// Both counts are equal after each refresh, and subclasses decrement the current one per
		// confirmed help.
		curentHelpsCount = startHelpsCount;

		askFriendData = GameFriendsManager.CurrentAskFriendData;
		
		if (askFriendData.building != null)
		{
			RefreshProgress();
			buildingIcon.buildingName = askFriendData.building.Name;
		}
	}

	/// <summary>
	/// Reads the building's BuildData, so callers must make sure a building exists.
	/// </summary>
	protected void RefreshProgress()
	{
		int progress = askFriendData.progress;
		int need = askFriendData.need;
		// A zero need leaves the bar untouched instead of dividing by zero. Otherwise, progress 3
		// and need 5 give a bar of 0.6 and a label of 3/5.
		if (need > 0)
		{
			pgrsBuildingRepair.setValue((float)progress / need);
		}
		Utilities.setText(lblRepairProgress, progress + "/" + need);

		Utilities.setText(lblBuildingName, askFriendData.building.BuildData.localizedName);
	}
}
