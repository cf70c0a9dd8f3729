/*
 * Fills one buff card from a BuffData, and WndBuffList creates one card per listed buff. A buff
 * counts as owned when Buffs.Instance.storageBuffs holds its name. Owned cards show the blue
 * plate, the Use button and the stored count. Other cards show the Buy button and the cost. Buy
 * and Use both go through Buffs and then rerun setBuffData on the same data, so the card reflects
 * the new storage state.
 */
using System;
using UnityEngine;

public class GUIBuffInfoItem : GUIWindow
{
	public LocalizeTextField lbl_name;

	public tk2dTextMesh lbl_quantity;

	public tk2dTextMesh lbl_description;

	public tk2dTextMesh lbl_working_time;

	public GameObject btn_use;

	public GameObject btn_buy;

	public GameObject plate_blue;

	public tk2dSprite icon;

	public tk2dBaseSprite iconBack;

	private BuffData buffData;

	public WndBuffList window;

	public tk2dTextMesh lbl_cost;

	public AlignObjects btnAlignObjects;

	public void setBuffData(BuffData bData)
	{
		buffData = bData;
		lbl_name.updateText(buffData.localizedName);
		// Set before the switch below, because each description reads lbl_working_time.text back
		// to fill "[%it]".
		Utilities.setText(lbl_working_time, Utilities.timeFromIntLetters(buffData.duration));
		if (Buffs.Instance.storageBuffs.ContainsKey(bData.name))
		{
			plate_blue.SetActive(true);
			// The buttons are toggled only when both are assigned, so layouts without them still
			// fill every label.
			if ((bool)btn_buy && (bool)btn_use)
			{
				btn_buy.SetActive(false);
				btn_use.SetActive(true);
			}
			// The label shows the stored count, for example 3 gives "3".
			Utilities.setText(lbl_quantity, string.Empty + Buffs.Instance.storageBuffs[bData.name]);
		}
		else
		{
			plate_blue.SetActive(false);
			if ((bool)btn_buy && (bool)btn_use)
			{
				btn_buy.SetActive(true);
				btn_use.SetActive(false);
			}
			Utilities.setText(lbl_quantity, string.Empty);
			// The cost is written only for unowned buffs. On an owned card the label keeps
			// whatever text it had.
			if (lbl_cost != null)
			{
				Utilities.setText(lbl_cost, string.Empty + bData.cost);
			}
		}
		// Types not listed leave text empty; text is assigned to lbl_description after the switch.
		string description = string.Empty;
		switch (bData.type)
		{
		case BuffData.eType.AUTO_FEE_COLLECT:
			description = Localize.Text("AutoFeeCollect").Replace("[%it]", lbl_working_time.text);
			break;
		case BuffData.eType.PRODUCTION_BREAK_TIMEOUT:
			description = Localize.Text("ProductionBreakTimeout").Replace("[%it]", lbl_working_time.text);
			break;
		case BuffData.eType.XP_INCREASE:
			description = Localize.Text("XPincrease").Replace("[%it]", lbl_working_time.text);
			// "[%ip]" gets percentIncrease as plain text, for example 25 becomes "25" with no
			// percent sign added.
			description = description.Replace("[%ip]", buffData.percentIncrease + string.Empty);
			break;
		case BuffData.eType.COINS_INCREASE:
			description = Localize.Text("CoinsIncrease").Replace("[%it]", lbl_working_time.text);
			description = description.Replace("[%ip]", buffData.percentIncrease + string.Empty);
			break;
		case BuffData.eType.COLLECTION_DROP_INCREASE:
			description = Localize.Text("CollectionDropIncrease").Replace("[%it]", lbl_working_time.text);
			description = description.Replace("[%ip]", buffData.percentIncrease + string.Empty);
			break;
		}
		Utilities.setText(lbl_description, description);
		Render.SwitchSprite(icon, buffData.image);
		Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 1f, 1f);
		if ((bool)btnAlignObjects)
		{
			// Realigns the buttons after the Buy/Use swap above.
			btnAlignObjects.ForceAlign();
		}
	}

	public void Buy()
	{
		if (Buffs.BuyBuff(buffData.name))
		{
			// The card refreshes only when the purchase succeeds. Use refreshes unconditionally.
			setBuffData(buffData);
		}
	}

	public void Use()
	{
		Buffs.UseBuff(buffData.name);
		setBuffData(buffData);
	}
}
