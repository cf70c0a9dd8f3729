using UnityEngine;

public class OSXCallbacksReceiver : MonoBehaviour {
	public void QuitGame(string param) {
		SceneControl.Instance.ExitFromGame();
	}
	
	/// <summary>
	/// Parsed with the invariant culture; text that isn't a number throws here.
	/// </summary>
	public void MagicZoom(string param) {
		float val = float.Parse(param, System.Globalization.CultureInfo.InvariantCulture);
		SceneControl.Instance.ZoomPinch(val);
	}
}
