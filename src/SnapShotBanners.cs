/*
 * Stretches the back sprite to the main camera's full width and pins the object to the top edge of
 * the view.
 */
using UnityEngine;

public class SnapShotBanners : MonoBehaviour {
	
	public tk2dSlicedSprite back;
	
#region public methods
	
#endregion
	
#region private and protected methods
	
	private void Awake()
	{
		float h = Camera.main.orthographicSize;
		// bw is the sprite's width in world units, and h becomes the view width, 2 ×
		// orthographicSize × aspect. So size 5 at aspect 1.5 gives 15, and with bw 3, a scale of
		// 5.
		float bw = back.dimensions.x * back.CurrentSprite.texelSize.x;
		// The camera's centre raised by orthographicSize is the top edge of the view; z is pushed
		// 1 unit further.
		this.transform.position = Camera.main.transform.position + new Vector3(0, h, 1);
		h *= 2.0f * Camera.main.aspect;
		back.transform.localScale = Vector3.one * h / bw;
	}
	
#endregion
	
	
}
