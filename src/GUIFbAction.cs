/*
 * Opens the social connect window, marks the promo as shown in player prefs and removes its own
 * icon.
 */
using UnityEngine;

public class GUIFbAction : MonoBehaviour {

	public void ShowPromo () {
        WindowsController.EnqueueWindow(Prefabs.wndSocialConnect);
        PlayerPrefs.SetInt("GUIFbActionShown", 1);
	    SceneControl.Instance.mainUIController.actionsIcons.RemoveIcon (gameObject);
	}
}
