/*
 * Shows a purchase-success message on the "messages" layer. SetData blocks closing, shows only the
 * decor matching the reward's money type, sets a localized description and displays the amount.
 * OkPressed unblocks closing and closes the window. The static flags BoughtWhenActionActive and
 * paysCount, shared by all instances, decide the one-plus-one amulet visuals for coin and ruby
 * rewards.
 */
using UnityEngine;
using System;

public class GUIWndBankBuySuccess : GUIWindow
{
	[Serializable]
	public class Decor
	{
		public MoneyType type;
		public GameObject decorObject;
	}

	public Decor[] typeDependedObjects;

	public tk2dTextMesh description;
	public tk2dTextMesh lblValue;

	public GameObject onePlusOneAmulet;
	public GameObject onePlusOneDescription;
	public static bool BoughtWhenActionActive = false;

	/// <summary>
	/// The default -1 fails the zero test in SetData, which hides the one-plus-one description.
	/// </summary>
	public static int paysCount = -1;

	public override string layer
	{
		get
		{
			return "messages";
		}
	}

	private void SetData(Price reward)
	{
		// OkPressed clears this flag before calling CloseSelf.
		closingProhibited = true;

		foreach (var dec in typeDependedObjects)
		{
			// If several decors share a type, all of them show; if none match, all stay hidden.
			dec.decorObject.SetActive(reward.moneyType == dec.type);
		}

		switch (reward.moneyType)//TYDE OF MONEY
		{
			case MoneyType.COINS:
				onePlusOneAmulet.SetActive(BoughtWhenActionActive);
				Utilities.setText(description, Localize.Text("purchase_success_silver"));
				// The description shows only when paysCount is 0 during the action.
				onePlusOneDescription.SetActive(BoughtWhenActionActive && paysCount == 0);
				break;
			case MoneyType.RUBIES:
				onePlusOneAmulet.SetActive(BoughtWhenActionActive);
				onePlusOneDescription.SetActive(BoughtWhenActionActive && paysCount == 0);
				Utilities.setText(description, Localize.Text("purchase_success_rubies"));
				break;
			// HOLIDAY leaves the amulet objects as they were.
			case MoneyType.HOLIDAY:
				Utilities.setText(description, Localize.Text("purchase_success_holiday"));
				break;
		}

		Utilities.setText(lblValue, reward.amount);
	}

	private void OkPressed()
	{
		closingProhibited = false;
		CloseSelf();
	}

	public override void Close()
	{
		base.Close();
	}
}
