// The game's hover sprite: registered with the MouseOverController, it tells its target OnMouseOver / OnMouseOut (with param) as the pointer enters and leaves its bounds.
using UnityEngine;

public class SpriteMouseOver : MonoBehaviour
{
	public GameObject target;
	public string param;

	bool registered;

	public float z
	{
		get { return transform.position.z; }
	}

	void Start()
	{
		if (MouseOverController.instance != null)
		{
			MouseOverController.instance.AddMouseOverSprite(this);
			registered = true;
		}
	}

	void OnDestroy()
	{
		if (registered && MouseOverController.instance != null)
			MouseOverController.instance.RemoveOverSprite(this);
	}

	// The pointer is in screen pixels; sprites off the Default layer are seen through the GUI camera.
	public bool IsOver(Vector3 screenPos)
	{
		if (!gameObject.activeInHierarchy)
			return false;
		Renderer r = GetComponent<Renderer>();
		Camera cam = gameObject.layer != 0 && SceneControl.Instance != null && SceneControl.Instance.guiCamera != null ? SceneControl.Instance.guiCamera : Camera.main;
		if (r == null || cam == null)
			return false;
		Vector3 p = cam.ScreenToWorldPoint(screenPos);
		Bounds b = r.bounds;
		return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
	}

	public void MouseOver()
	{
		Tell("OnMouseOver");
	}

	public void MouseOut()
	{
		Tell("OnMouseOut");
	}

	void Tell(string message)
	{
		GameObject to = target != null ? target : gameObject;
		to.SendMessage(message, param, SendMessageOptions.DontRequireReceiver);
	}
}
