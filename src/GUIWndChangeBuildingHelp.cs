/*
 * Shows the building from the pending help request (its name, icon, and progress out of the help
 * needed) and waits for the player's answer. Confirm fires the action stored by SetData and then
 * closes; Deny only closes.
 */
using System;
using UnityEngine;

public class GUIWndChangeBuildingHelp : GUIWindow
{
	public BuildingIcon buildingIcon;
	public tk2dTextMesh lblBuildingName;
	public GUIProgressBar progressBar;
	public tk2dTextMesh txtProgress;
	public SpriteButton btnConfirm;
	public SpriteButton btnDeny;

	private Action onConfirm;

	protected override void Start()
	{
		base.Start();

		var afd = GameFriendsManager.CurrentAskFriendData;
		lblBuildingName.setText(afd.building.BuildData.localizedName);
		progressBar.setProgressInt(txtProgress, afd.progress, afd.need);
		buildingIcon.buildingName = afd.building.Name;
	}

	private void SetData(Action onConfirm)
	{
		this.onConfirm = onConfirm;
	}

	private void Confirm()
	{
		onConfirm.Fire();
		CloseSelf();
	}

	private void Deny()
	{
		CloseSelf();
	}
}
