// The game's HUD icon of a bank sale: AddIcon puts it among the action icons while the store has discounted cards, RemoveIcon takes it away; a tap opens the bank.
using UnityEngine;

public class GUIBankSaleIcon : MonoBehaviour
{
	const string iconName = "GUIBankSaleIcon";

	static GUIBankSaleIcon shown;

	public static void AddIcon()
	{
		if (shown != null || SceneControl.Instance == null || SceneControl.Instance.mainUIController == null || SceneControl.Instance.mainUIController.actionsIcons == null)
			return;
		var go = new GameObject(iconName);
		go.layer = SceneControl.Instance.mainUIController.actionsIcons.gameObject.layer;
		shown = go.AddComponent<GUIBankSaleIcon>();
		go.AddComponent<tk2dSprite>().SetSprite(iconName);
		SpriteButton button = go.AddComponent<SpriteButton>();
		button.target = go;
		button.selector = "OnPress";
		SceneControl.Instance.mainUIController.actionsIcons.AddItem(go);
	}

	public static void RemoveIcon()
	{
		if (shown == null)
			return;
		if (SceneControl.Instance != null && SceneControl.Instance.mainUIController != null && SceneControl.Instance.mainUIController.actionsIcons != null)
			SceneControl.Instance.mainUIController.actionsIcons.RemoveIcon(shown.gameObject);
		else
			Destroy(shown.gameObject);
		shown = null;
	}

	void OnDestroy()
	{
		if (shown == this)
			shown = null;
	}

	void OnPress()
	{
		SceneControl.Instance.ShowBank("rubies");
	}
}
