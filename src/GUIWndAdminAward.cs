/*
 * Window that shows one admin award and credits it when it is taken. ShowSystemBonus queues the
 * window with a transaction that shows loading, asks the server to accept the bonus ids (pack
 * bonuses use their own call) and then reports success or failure. TakeAward runs that transaction
 * once and applies the item's award only on success. The window cannot be closed until the
 * transaction ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIWndAdminAward : GUIWindow
{
	public tk2dTextMesh txtMessage;
	public GUIWndAdminAwardItem[] awardItems;


	private GUIWndAdminAwardItem activeItem;
	private bool taken = false;

	private Action<Action<bool>> completeTransation;

	public static void ShowSystemBonus(string message, IList<int> ids, AdminAwardData data, Action<GUIWindow> onClose = null)
	{
		WindowsController.EnqueueWindow(
			Prefabs.wndAdminAward,
			new AwardData()
				{
					message = message,
					data = data,
					completeTransation = (onComplete) => 
						{
							ShowLoading(data, onComplete);

							Action onSuccess = () =>
											   {
												   WindowsController.ShowLoading(false);
												   onComplete(true);
											   };

							Action onFail = () =>
											{
												WindowsController.ShowLoading(false);
												GUIErrorPopup.ShowLoadingError();
												onComplete(false);
											};

							if (data.type == AdminAwardTypes.Pack)
							{
								GameFriendsManager.acceptPackBonuses(ids, data.packID, onSuccess, onFail);
							}
							else
							{
							   GameFriendsManager.acceptSystemBonuses(ids, onSuccess, onFail);
							}
						}
				},
			onClose: onClose);
	}

	private static void ShowLoading(AdminAwardData data, Action<bool> onComplete)
	{
		WindowsController.ShowLoading(true, () =>
											{
												// If the loading callback runs while the award
												// window is still open, the transaction reports
												// failure; otherwise the award is credited directly.
												if (WindowsController.Instance.IsOpened(Prefabs.wndAdminAward))
												{
													onComplete(false);
												}
												else
												{
													GUIWndAdminAwardItem.Apply(data);
												}
											});
	}

	protected override void Start()
	{
		base.Start();
		closingProhibited = true;
	}

	private void SetData(AwardData award)
	{
		completeTransation = award.completeTransation;

		Utilities.setText(txtMessage, award.message);
		foreach (GUIWndAdminAwardItem item in awardItems)
		{
			// Only the item whose awardType matches is shown; if several match, the last one
			// becomes activeItem.
			item.gameObject.SetActive(item.awardType == award.data.type);
			if (item.awardType == award.data.type)
			{
				activeItem = item;
				item.SetData(award.data);
			}
		}
	}

	private void TakeAward()
	{
		// This flag stops repeated presses from starting a second transaction. It is never reset
		// here, so a failed attempt closes the window rather than retrying.
		if (taken)
			return;

		taken = true;
		if (completeTransation != null)
		{
			completeTransation(
				(succeeded) =>
				{
					if (succeeded)
					{
						applyItem();
					}
					else
					{
						doClose();
					}
				}
				);
		}
		else
		{
			applyItem();
		}
	}

	private void applyItem()
	{
		activeItem.Apply();
		doClose();
	}

	private void doClose()
	{
		closingProhibited = false;
		CloseSelf();
	}

	public class AwardData
	{
		public string message;
		public AdminAwardData data;
		public Action<Action<bool>> completeTransation;
	}
}
