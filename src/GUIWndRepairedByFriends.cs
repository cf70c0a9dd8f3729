/*
 * Celebrates a completed repair. SetData fills the name and icon when they are present, plays the
 * animation and the repair sound, and sets up the share button. Share posts at once when any
 * network can post; otherwise it tries to log in to the network offered to connect and posts on
 * success. Every path ends by closing the window, and Close stops the animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIWndRepairedByFriends : GUIWindow
{
	public tk2dTextMesh lblBuildingName;
	public BuildingIcon buildingIcon;
	public Animation repairCompleteAnimation;
	public tk2dBaseSprite socialButtonIcon;
	public LocalizeTextField txtButtonShare;

	public void SetData(ITileBuilding building)
	{
		if (building != null)
		{
			if (buildingIcon != null)
			{
				buildingIcon.buildingName = building.Name;
			}

			if (lblBuildingName != null && building.BuildData != null)
			{
				lblBuildingName.setText(building.BuildData.localizedName);
			}
		}

		if (repairCompleteAnimation != null)
		{
			repairCompleteAnimation.Play(PlayMode.StopAll);
		}

		AudioManager.PlaySound(AudioManager.SoundID.BUILDING_REPAIR, 1);

		GUIWndShareable.SetupSocialButtonIcon(socialButtonIcon);
		GUIWndShareable.SetupCloseOrShareText(txtButtonShare);
	}

	public override void Close()
	{
		if (repairCompleteAnimation != null)
		{
			repairCompleteAnimation.Stop();
		}

		base.Close();
	}

	private void Share()
	{
		if (Core.SocialManager.IsAnyProviderLogined(SocialCaps.Posting))
		{
			ShareAndClose();
		}
		else
		{
			SocialProvider prov = Core.SocialManager.GetProviderToConnect();
			if (prov != null)
			{
				prov.Login(delegate(bool logined) {
						if (logined)
						{
							ShareAndClose();
						}
						else
						{
							CloseSelf();
						}
					}
				);
			}
			else
			{
				CloseSelf();
			}
		}
	}

	private void ShareAndClose()
	{
		// The building name comes from the icon that SetData set.
		Core.SocialManager.StartActivity(8u, new Dictionary<string, string> {
				{"building", buildingIcon.buildingName}
			},
			true
		);
		CloseSelf();
	}
}
