/*
 * Scales a tk2d sprite once at Start so it fills the orthographic camera view, choosing the GUI
 * camera for objects on the GUI layer. The renderer bounds are captured once and the component
 * then disables itself.
 */
using UnityEngine;

public class SpriteFitToFill : MonoBehaviour
{
	public bool fit = true;
	public bool constrainProportions = false;

	Bounds b;
	tk2dBaseSprite sprite;
	Camera mainCamera;
	// Use this for initialization
	void Start()
	{
		sprite = gameObject.GetComponent<tk2dBaseSprite>();
		b = gameObject.GetComponent<Renderer>().bounds;
		if (gameObject.layer == LayerMask.NameToLayer("GUI"))
		{
			mainCamera = SceneControl.Instance.guiCamera;
		}
		else
		{
			mainCamera = Camera.main;
		}

		FixScale();
		enabled = false;
	}

	public void FixScale()
	{
		float fov = mainCamera.orthographicSize;
		float camAspect = SceneControl.camAspect;

		if (sprite)
		{
			if (constrainProportions)
			{
				float scale;
				//нужно получить такой scale, чтобы он заполнил экран не растягивая
				if (fit)
				{
					// Example: orthographic size 5, aspect 1.6, bounds 4x2 give 16/4 = 4 and 10/2
					// = 5; fit takes 5 to cover the screen, otherwise 4 keeps it inside.
					scale = Mathf.Max(fov * 2f * camAspect / b.size.x, fov * 2 / b.size.y);
				}
				else
				{
					scale = Mathf.Min(fov * 2f * camAspect / b.size.x, fov * 2 / b.size.y);
				}
				sprite.scale = new Vector3(scale, scale, 1);
			}
			else
			{
				sprite.scale = new Vector3(fov * 2f * camAspect / b.size.x, fov * 2 / b.size.y, 1);
			}
		}
		else
		{
			// Without a sprite, the object is moved to the view's bottom-left corner and scaled to
			// the view's width on x and its height on z.
			gameObject.transform.localPosition = new Vector3(-fov * camAspect, -fov, gameObject.transform.localPosition.z);
			gameObject.transform.localScale = new Vector3(fov * 2f * camAspect, 1, fov * 2f);
		}
	}
}
