using System;
using UnityEngine;

public class CameraAlign : MonoBehaviour {
	public AlignH alignHorizontal;
	public AlignV alignVertical;
	public float hPadding;
	public float vPadding;
	public GameObject sprite;
	public Boolean startHided = false;
	private Boolean savedSpriteActive;

	public enum AlignH
	{
		left,
		right,
		center,
		other
	}
	public enum AlignV
	{
		top,
		bottom,
		center,
		other
	}
	/// <summary>
	/// Places the object once against the main orthographic camera's view; later changes to screen
	/// size or camera move are not followed.
	/// </summary>
	void Start () {
		//set up target as sprite
		if (sprite == null) {
			sprite = gameObject;
		}
		
		//set up sprite bounds
		this.savedSpriteActive = sprite.activeSelf;
		// Enabled briefly so the renderer reports real bounds, then restored to its previous
		// active state.
		sprite.SetActive(true);
		Camera cam = Camera.main;
		Bounds bounds = sprite.GetComponent<Renderer>().bounds;
		sprite.SetActive(this.savedSpriteActive);

		//set up target position as current position of object
		float targetZ = this.transform.position.z;
		float targetX = this.transform.position.x;
		float targetY = this.transform.position.y;

		//set up camera bounds
		float vertExtent = cam.orthographicSize;
		float aspect = cam.aspect;
		// Half-width of the view, e.g. orthographicSize 5 at aspect 1.6 gives 8, spanning -8..8
		// around the camera.
		float horzExtent = vertExtent * aspect;

		//get camera bounds
		float camLeft = -horzExtent;
		float camRight = horzExtent;
		float camTop = vertExtent;
		float camBottom = -vertExtent;
		
		//Set up horizontal position
		switch (alignHorizontal) {
		case AlignH.left:
			// Offsets by half the sprite width so its edge, not its centre, sits hPadding inside
			// the screen edge.
			targetX = camLeft + bounds.size.x / 2 + hPadding;
			break;
		case AlignH.right:
			targetX = camRight - bounds.size.x / 2 - hPadding;
			break;
		// "other" leaves the current coordinate relative to the camera, so a world position is
		// shifted by the camera offset below.
		case AlignH.center:
			targetX = 0;
			break;
		}
		
		//set up vertical position
		switch (alignVertical) {
		case AlignV.top:
			targetY = camTop - (bounds.size.y / 2) - vPadding;
			break;
		case AlignV.bottom:
			targetY =  camBottom + (bounds.size.y / 2) + vPadding;
			break;
		case AlignV.center:
			targetY = 0;
			break;
		}
		
		//apply translation
		transform.position = new Vector3(targetX + cam.transform.position.x, targetY + cam.transform.position.y, targetZ);
	}
}
