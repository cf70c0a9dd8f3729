// The game's HUD icon of the auto promo: Show puts it among the action icons (once); a tap opens the promo window again.
using UnityEngine;

public class GUIAutoEventIcon : MonoBehaviour
{
	const string iconName = "GUIAutoEventIcon";

	static GUIAutoEventIcon shown;

	public static void Show()
	{
		if (shown != null || SceneControl.Instance == null || SceneControl.Instance.mainUIController == null || SceneControl.Instance.mainUIController.actionsIcons == null)
			return;
		var go = new GameObject(iconName);
		go.layer = SceneControl.Instance.mainUIController.actionsIcons.gameObject.layer;
		shown = go.AddComponent<GUIAutoEventIcon>();
		go.AddComponent<tk2dSprite>().SetSprite(iconName);
		SpriteButton button = go.AddComponent<SpriteButton>();
		button.target = go;
		button.selector = "OnPress";
		SceneControl.Instance.mainUIController.actionsIcons.AddItem(go);
	}

	void OnDestroy()
	{
		if (shown == this)
			shown = null;
	}

	void OnPress()
	{
		GUIWndAutoPromoAction.Show();
	}
}
