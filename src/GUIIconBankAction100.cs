/*
 * Bank promotion icon that reads the current action from BankCardsInfo.Info every frame. It draws
 * the remaining share of the action's progress on a bar and shows a countdown label. SetAmulet and
 * SetBonus switch between two reward groups, and Buy opens the rubies bank.
 */
using System;
using UnityEngine;

public class GUIIconBankAction100 : MonoBehaviour
{
	public tk2dTextMesh lblTimeRemain;

	public GUIProgressBar pBar;

	public GameObject amuletGroup;

	public GameObject bonusGroup;

	public tk2dTextMesh lblBonusValue;

	/// <summary>
	/// Starting at int.MinValue makes the first Update write the label, even when the remaining
	/// time is 0.
	/// </summary>
	private int _lastRemainSeconds = int.MinValue;

	private void Update()
	{
		double? progress = ((BankCardsInfo.Info != null) ? BankCardsInfo.Info.actionProgress : null);
		TimeSpan? timeSpan = ((BankCardsInfo.Info != null) ? BankCardsInfo.Info.actionRemain : null);
		if (!progress.HasValue)
		{
			// With no info or no progress, the bar shows as full.
			pBar.setValue(1f);
		}
		else
		{
			// The bar shows what is left, e.g. progress 0.25 gives 0.75.
			pBar.setValue(1f - (float)progress.Value);
		}
		int remainSeconds = (timeSpan.HasValue ? ((int)timeSpan.Value.TotalSeconds) : 0);
		// The label is rewritten only when the whole-second count changes, not every frame.
		if (remainSeconds != _lastRemainSeconds)
		{
			_lastRemainSeconds = remainSeconds;
			string remainText = "--:--:--";
			if (timeSpan.HasValue)
			{
				remainText = Utilities.timeFromInt(remainSeconds, Utilities.TimeFormat.HH_MM_SS);
			}
			Utilities.setText(lblTimeRemain, remainText);
		}
	}

	public void SetAmulet()
	{
		amuletGroup.SetActive(true);
		bonusGroup.SetActive(false);
	}

	public void SetBonus(float bonus)
	{
		amuletGroup.SetActive(false);
		bonusGroup.SetActive(true);
		// "P0" formats a fraction as a whole percent, e.g. 0.15 becomes 15 %.
		Utilities.setText(lblBonusValue, bonus.ToString("P0"));
	}

	public void Buy()
	{
		GUIWndBank.ShowBank(CurrencyType.CURRENCY_RUBIES);
	}
}
