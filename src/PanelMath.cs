// The game's GUI panel maths: how many world units one screen pixel spans in the GUI camera.
using UnityEngine;

public static class PanelMath
{
	public static float screenPixelsToWorldUnits
	{
		get
		{
			Camera cam = SceneControl.Instance != null && SceneControl.Instance.guiCamera != null ? SceneControl.Instance.guiCamera : Camera.main;
			return cam != null && Screen.height > 0 ? cam.orthographicSize * 2f / Screen.height : 0f;
		}
	}
}
