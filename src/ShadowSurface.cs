/*
 * Moves a shadow plane to a requested depth and back to its starting depth, fading it in or out
 * and switching its button on or off, and re-parents it under the main or GUI camera when its
 * layer changes.
 */
using UnityEngine;

public class ShadowSurface
{
	private float homePositionZ;
	private SpriteFadeInOut fader;
	private GameObject shadowPlane;
	private SpriteButton shadowBtn;
	/// <summary>
	/// Last layer applied; a request for the same layer returns early, so a first request for
	/// "Default" changes nothing.
	/// </summary>
	string currentLayer = "Default";

	public ShadowSurface ( GameObject plane )
	{
		this.shadowPlane = plane;
		this.fader = shadowPlane.GetComponent<SpriteFadeInOut> ();
		this.shadowBtn = shadowPlane.GetComponent<SpriteButton> ();
		homePositionZ = shadowPlane.transform.position.z;
	}

	public void SetSurfaceToZ ( float newZ, string toLayer = null )
	{
		if ( toLayer != null )
			ShowShadowToLayer ( toLayer );
		// x and y are reset to zero in world space on every call; only the depth comes from the
		// caller.
		shadowPlane.transform.position = new Vector3 ( 0, 0, newZ );
		this.fader.fadeIn ();
		this.shadowBtn.switchButtonOn ( true );
		SceneControl.Instance.menu.SortByZTkButtons ();
	}
	
	void ShowShadowToLayer ( string layerName )
	{
		if ( currentLayer == layerName )
			return;
		if ( shadowPlane == null || shadowPlane.transform == null )
			return;
		shadowPlane.layer = LayerMask.NameToLayer ( layerName );
		if ( layerName == "Default" ) {
			if ( Camera.main != null )
				shadowPlane.transform.parent = Camera.main.transform;
		} else {
			if ( SceneControl.Instance != null && SceneControl.Instance.guiCamera != null )
				shadowPlane.transform.parent = SceneControl.Instance.guiCamera.transform;
		}
		currentLayer = layerName;
	}

	public void HideShadow ()
	{
		this.fader.fadeOut ();
		this.shadowBtn.switchButtonOn ( false );
		this.shadowPlane.transform.position = new Vector3 ( 0, 0, homePositionZ );
		ShowShadowToLayer ( "GUI" );
	}

	public float GetShadowZ () {
		return this.shadowPlane.transform.position.z;
	}

}
