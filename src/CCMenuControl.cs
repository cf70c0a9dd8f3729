using UnityEngine;

// filter touches and dispatch to menu
[RequireComponent(typeof(Camera))]
public class CCMenuControl : MonoBehaviour
{
	/// <summary>
	/// The menu. It is your.
	/// </summary>
	public CCMenu menu { get; private set; }

	/// <summary>
	/// Singleton of the most recently initialized component. Cleared in OnDestroy
	/// </summary>
	public static CCMenuControl instance { get; private set; }

	private Camera mCamera;

	private void Awake () 
	{
		instance = this;
		mCamera = gameObject.GetComponent<Camera>();
		menu    = new CCMenu ();
	}
	
	void OnDestroy ()
	{
		instance = null;
	}

	private Vector2 PixelsToUV(Vector2 xy) 
	{ 
		var p = mCamera.ScreenToWorldPoint(new Vector3(xy.x, xy.y, 0));
		return new Vector2(p.x, p.y);
	}
	
	public void Update()
	{
		// Only the first touch is handled, and the same world point is passed as both the scene
		// and GUI position.
		if( iPhoneToMouse.touchCount > 0 ) {
			var touch = iPhoneToMouse.GetTouch(0);
			Vector2 pos = PixelsToUV( touch.position );
			// Other phases, such as stationary or cancelled, are ignored, so a cancelled touch
			// never reaches TouchEnd.
			switch( touch.phase ) {
			case iPhoneTouchPhase.Began:
				menu.TouchBegin(pos, pos);
				break;
			case iPhoneTouchPhase.Moved:
				menu.TouchMove(pos, pos);
				break;
			case iPhoneTouchPhase.Ended:
				menu.TouchEnd(pos, pos);
				break;
			}
		}
	}
}
