// The game's HUD icon of the tools offer: the one on screen is instance; SetData gives it the offer's window parameters, and a tap opens the offer again.
using UnityEngine;

public class GUIToolsActionIcon : ActionIconBase
{
	const float offerSeconds = 3600f;

	public static GUIToolsActionIcon instance { get; private set; }
	static TestWndActionTools pending;

	public TestWndActionTools wndParams { get; private set; }

	void Awake()
	{
		instance = this;
		if (pending != null)
			wndParams = pending;
		OnIconPressed += Open;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	// Kept for an icon that is not there yet (the icon is made from its prefab just before).
	public static void SetData(TestWndActionTools parameters)
	{
		pending = parameters;
		if (instance != null)
			instance.wndParams = parameters;
	}

	void Update()
	{
		if (wndParams == null)
			return;
		float left = offerSeconds - (float)(System.DateTime.Now - wndParams.startTime).TotalSeconds;
		UpdateIcon(left, offerSeconds);
		if (left <= 0 && SceneControl.Instance != null && SceneControl.Instance.mainUIController != null)
			SceneControl.Instance.mainUIController.actionsIcons.RemoveIcon(gameObject);
	}

	void Open()
	{
		if (wndParams != null)
			WindowsController.EnqueueWindow(Prefabs.GUIWndActionsRoundabout, new GUIWndActionsRoundabout.ActionNameWithParams("WndActionTools", wndParams));
	}
}
