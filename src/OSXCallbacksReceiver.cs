using UnityEngine;

public class OSXCallbacksReceiver : MonoBehaviour {
	public void QuitGame(string param) {
		SceneControl.Instance.ExitFromGame();
	}
	
	/// <summary>
	/// Parsed with the current culture; text that isn't a number throws here.
	/// </summary>
	public void MagicZoom(string param) {
		float val = float.Parse(param);
		SceneControl.Instance.ZoomPinch(val);
	}
}
