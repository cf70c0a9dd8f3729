/*
 * Phone variant of the build-group window that also shows the player's coin and ruby counts from
 * DataCore. It fills them on Start and again each time the window becomes active, and opens on
 * page 1.
 */
using UnityEngine;

public class GUIWndBuildGroupSelPhone : GUIWndBuildGroupSel
{
	public tk2dTextMesh currentRubies;
	public tk2dTextMesh currentCoins;

	protected override void Start()
	{
		if (render != null)
		{
			return;
		}

		base.Start();

		Init();
		RefreshBankValues();
		switchToPage(1);
	}

	public override void WindowIsActive()
	{
		base.WindowIsActive();
		RefreshBankValues();
	}

	private void RefreshBankValues()
	{
		Utilities.setText(currentCoins, DataCore.Instance.coins + string.Empty);
		Utilities.setText(currentRubies, DataCore.Instance.rubies + string.Empty);
	}
}
