/*
 * Builds a second orthographic camera under the main camera that renders only the given layer, and
 * keeps its zoom equal to the main camera's by copying the orthographic size every frame.
 */
using UnityEngine;

public class ArrowCameraController : MonoBehaviour
{
	public static GameObject CreateArrowCamera(int arrowLayer)
	{
		Camera arrowCamera = new GameObject().AddComponent<Camera>();
		arrowCamera.gameObject.AddComponent<ArrowCameraController>();

		arrowCamera.gameObject.transform.parent = Camera.main.gameObject.transform;
		arrowCamera.gameObject.transform.localPosition = Vector3.zero;
		arrowCamera.orthographic = true;
		// Clearing only depth keeps the color already in the buffer, so this camera draws on top
		// of it instead of wiping it.
		arrowCamera.clearFlags = CameraClearFlags.Depth;
		// The mask has only the arrowLayer bit set; for example, layer 8 gives 256.
		arrowCamera.cullingMask = 1 << arrowLayer;
		arrowCamera.orthographicSize = Camera.main.orthographicSize;
		return arrowCamera.gameObject;	
	}


	void Update()
	{
		GetComponent<Camera>().orthographicSize = Camera.main.orthographicSize;
	}
}
