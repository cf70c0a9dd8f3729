/*
 * Turns up to three optional sprite buttons into one flag mask and one event. The buttons getter
 * reports which of Ok, Cancle and Support are assigned. Awake hooks each assigned button's release
 * so it raises buttonClicked with that button's own flag. GUIAdminMessage picks a set by comparing
 * this mask.
 */
using System;
using UnityEngine;

public class GUIAdminButtonSet : MonoBehaviour
{
	public SpriteButton btnOk;

	public SpriteButton btnCancle;

	public SpriteButton btnSupport;

	public GUIAdminButtons buttons
	{
		get
		{
			GUIAdminButtons assignedButtons = GUIAdminButtons.None;
			if (btnOk != null)
			{
				assignedButtons |= GUIAdminButtons.Ok;
			}
			if (btnCancle != null)
			{
				assignedButtons |= GUIAdminButtons.Cancle;
			}
			if (btnSupport != null)
			{
				assignedButtons |= GUIAdminButtons.Support;
			}
			return assignedButtons;
		}
	}

	public event Action<GUIAdminButtons> buttonClicked;

	private void Awake()
	{
		if ((bool)btnOk)
		{
			btnOk.onRelease += delegate
			{
				this.buttonClicked.Fire(GUIAdminButtons.Ok);
			};
		}
		if ((bool)btnCancle)
		{
			btnCancle.onRelease += delegate
			{
				this.buttonClicked.Fire(GUIAdminButtons.Cancle);
			};
		}
		if ((bool)btnSupport)
		{
			btnSupport.onRelease += delegate
			{
				this.buttonClicked.Fire(GUIAdminButtons.Support);
			};
		}
	}
}
