/*
 * Dialog that shows how much echo is needed. Its Buy action closes it and sends the window that
 * then becomes active to page 2 with DECOR selected.
 */
using UnityEngine;

public class GUIWndStoreNeedEcho : GUIWindow
{
	public tk2dTextMesh lblEchoNeed;

	public void setData(int echoNeed)
	{
		Utilities.setText(lblEchoNeed, "" + echoNeed);
		SceneControl.Instance.menu.SortByZTkButtons();
	}
	
	public void Buy()
	{
		CloseSelf();
		
		WindowsController.Instance.activeWindow.GetComponent<GUIWndBuildGroupSel>().switchToPage2(BuildingTypeEnum.DECOR);
	}
}
