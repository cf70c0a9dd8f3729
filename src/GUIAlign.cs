/*
 * Places this object against the left, right, top or bottom edge, or the centre, of the GUI
 * camera's view, using the size of a sprite's renderer bounds and pixel paddings. Update calls the
 * alignment every frame, but the work is redone only when the computed half-width changes. The
 * aligned position is kept, so HideElement and ShowElement can tween between it and an offset
 * position. AlignmentUpdated fires after each realignment.
 */
using UnityEngine;

/// <summary>
/// Simple class to align object relative to screen border in HVGUI
/// Usage: just add "panel" to empty GameObject with "alignH" and "alignV" to get it works on resize
/// if you have another GameObject that would bee qualified as "container" - just set it in "sprite"
/// </summary>
public class GUIAlign : MonoBehaviour
{
	#region enums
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
    #endregion
    #region memberVariables
    public AlignH alignHorizontal;
    public AlignV alignVertical;
	public int hPadding = 0;
	public int vPadding = 0;
	
	public GameObject sprite; // "panel"
    /// <summary>
    /// When true, realignment puts the object at the hidden offset instead of the aligned spot.
    /// </summary>
    public bool startHided = false;
	
	/// <summary>
	/// Offset in screen pixels from the aligned position to the hidden position.
	/// </summary>
	public Vector2 hideVectorInPixels = new Vector2(0f, 0f);
	
	private bool savedSpriteActive;
	Vector3 alignedPositionSave;
	
	public const float TWEEN_DURATION = 0.25f;

	public event System.Action AlignmentUpdated;

	/// <summary>
	/// Starts at 0, so the first call does the full alignment unless the computed width is also 0.
	/// </summary>
	private float lastScreenWidth;
	#endregion	

	#region HVMonod
	private void Start()
	{
		if (sprite == null) 
		{
			sprite = gameObject;
		}
	
		UpdateAlign();	
	}

	private void Update()
	{
		UpdateAlign();
	}

	private void UpdateAlign()
	{		
		Camera guiCamera = SceneControl.Instance.guiCamera;
		
		float camOrthographicSize = guiCamera.orthographicSize;
		float camAspect = Camera.main.aspect;
		// Half-width in world units, from the GUI camera's orthographic size and the main camera's
		// aspect ratio.
		float screenWidth = camOrthographicSize * camAspect;
		float screenHeight = camOrthographicSize;

		if (screenWidth == lastScreenWidth)
			return;

		lastScreenWidth = screenWidth;
		
			#region workOnBounds
		savedSpriteActive = sprite.activeSelf;
		// The sprite is activated only while its renderer bounds are read, and its previous active
		// state is restored right after.
		sprite.SetActive(true);
		Bounds spriteBounds =  sprite.GetComponent<Renderer>().bounds;
		sprite.SetActive(savedSpriteActive);
		#endregion
		
		// Only x and y are aligned; z keeps its current layer.
		float saveZ = transform.position.z;//saves z-layer position
		float resultX = transform.position.x;
		float resultY = transform.position.y;

        switch (alignHorizontal)
        {
            case AlignH.left:
				// For example, half-width 5, sprite width 2, hPadding 10 and 0.01 units per pixel
				// give -5 + 1 + 0.1 = -3.9.
				resultX = (-screenWidth +  spriteBounds.size.x/2f )+ hPadding * PanelMath.screenPixelsToWorldUnits;
                break;
            
            case AlignH.right:
				resultX = screenWidth - spriteBounds.size.x/2f - hPadding * PanelMath.screenPixelsToWorldUnits;
                break;
            
            case AlignH.center:
                resultX = 0f;
                break;
        }

        switch (alignVertical)
        {
            case AlignV.top:
				resultY = screenHeight - spriteBounds.size.y/2f - vPadding * PanelMath.screenPixelsToWorldUnits;
                break;

            case AlignV.bottom:
				resultY = (-screenHeight + spriteBounds.size.y/2f) + vPadding * PanelMath.screenPixelsToWorldUnits;
                break;
			
			case AlignV.center:
                resultY = 0f;
                break;
		}
		
		alignedPositionSave = new Vector3(resultX,  resultY, saveZ);
		
		if (startHided)
		{
			// The pixel offset is converted to world units and added to the aligned position.
			transform.position = new Vector3(resultX + hideVectorInPixels.x * PanelMath.screenPixelsToWorldUnits , resultY + hideVectorInPixels.y * PanelMath.screenPixelsToWorldUnits, saveZ);
		}
		else
		{
			transform.position = new Vector3(resultX, resultY, saveZ);
		}

		AlignmentUpdated.Fire();
	}
		
	public int HPadding
	{
		set
		{
			// Updates only the stored aligned x, not the transform, so the new padding shows on
			// the next ShowElement or HideElement. Here AlignH.other yields 0.
			hPadding = value;
			float resultX = 0f;

			Camera guiCamera = SceneControl.Instance.guiCamera;
			float camOrthographicSize = guiCamera.orthographicSize;
			float camAspect = Camera.main.aspect;
			float screenWidth = camOrthographicSize * camAspect;
			
			Bounds spriteBounds =  sprite.GetComponent<Renderer>().bounds;

			switch (alignHorizontal)
			{
				case AlignH.left:
					resultX = (-screenWidth +  spriteBounds.size.x/2f )+ hPadding * PanelMath.screenPixelsToWorldUnits;
					break;
				
				case AlignH.right:
					resultX = screenWidth - spriteBounds.size.x/2f - hPadding * PanelMath.screenPixelsToWorldUnits;
					break;
				
				case AlignH.center:
					resultX = 0f;
					break;
			}

			alignedPositionSave.x = resultX;
		}
	}
	#endregion
	
	public void HideElement()
	{
		// Tweens the world position to the stored aligned spot plus the pixel offset over 0.25 s;
		// setting startHided keeps a later realignment hidden.
		iTween.MoveTo(transform.gameObject, iTween.Hash("position", new Vector3(alignedPositionSave.x + hideVectorInPixels.x * PanelMath.screenPixelsToWorldUnits, alignedPositionSave.y + hideVectorInPixels.y * PanelMath.screenPixelsToWorldUnits, alignedPositionSave.z),"time", TWEEN_DURATION, "easetype", "linear")); 
		startHided = true;
	}
	
	public void ShowElement()
	{
		iTween.MoveTo(transform.gameObject, iTween.Hash("position", new Vector3(alignedPositionSave.x, alignedPositionSave.y, alignedPositionSave.z),"time", TWEEN_DURATION, "easetype", "linear"));
		startHided = false;
	}
}
