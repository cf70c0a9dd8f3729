using UnityEngine;

/// <summary>
/// Offered when a buff runs out, to buy it again and start it straight away.
/// </summary>
public class GUIWndBuffFinished : GUIWindow
{
	public tk2dSprite icon;

	public tk2dBaseSprite iconBack;

	public tk2dTextMesh lbl_buffname;

	public tk2dTextMesh lbl_cost;

	private BuffData buffData;

	public void setData(BuffData bData)
	{
		buffData = bData;
		Render.SwitchSprite(icon, buffData.image);
		Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 0.9f, 0.9f);
		Utilities.setText(lbl_buffname, buffData.localizedName);
		Utilities.setText(lbl_cost, string.Empty + buffData.cost);
		alignObjectGroups();
	}

	public void Buy()
	{
		// Activation and closing happen only if the purchase succeeded; a failed buy leaves the
		// window open.
		if (Buffs.BuyBuff(buffData.name))
		{
			Buffs.UseBuff(buffData.name);
			CloseSelf();
		}
	}
}
