// The game's HUD icon of the decor offer: the one on screen is instance; it counts down the offer's quarter hour from its start, and a tap shows the offer.
using System;
using UnityEngine;

public class GUIDecorActionIcon : ActionIconBase
{
	const float offerSeconds = 15 * 60f;

	public static GUIDecorActionIcon instance { get; private set; }

	DateTime start;
	Action show;

	void Awake()
	{
		instance = this;
		OnIconPressed += () => show.Fire();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public void SetData(DateTime start, Action show)
	{
		this.start = start;
		this.show = show;
		Update();
	}

	void Update()
	{
		if (show == null)
			return;
		float left = offerSeconds - (float)(DateTime.Now - start).TotalSeconds;
		UpdateIcon(left, offerSeconds);
		if (left <= 0 && SceneControl.Instance != null && SceneControl.Instance.mainUIController != null)
		{
			show = null;
			SceneControl.Instance.mainUIController.actionsIcons.RemoveIcon(gameObject);
		}
	}
}
