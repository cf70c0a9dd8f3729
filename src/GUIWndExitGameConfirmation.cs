/*
 * Exit confirmation whose OK handler starts the game exit only once.
 */
using UnityEngine;

public class GUIWndExitGameConfirmation : GUIWindow
{
	private bool busy;

	private void OkCall()
	{
		if (this.busy)
		{
			return;
		}
		this.busy = true;
		SceneControl.Instance.ExitFromGame();
	}
}
