/*
 * Keeps one lazily created alert panel, which GUIAlert fills with text and slides down from its
 * hidden height to 60 pixels below it. In auto-hide mode, the panel also starts blinking side
 * lights and slides back up after 2 seconds. When the slide-up tween completes, the panel is
 * deactivated only if auto-hide is on.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// GUIAlertPanel class for quick alert panel with desired text - somewhere on screen
/// using  class is very simple - just call GUIAlert(string text, bool autohide)
/// </summary>
public class GUIAlertPanel : MonoBehaviour
{
	#region staticMember
	public 	tk2dTextMesh			lblMessage;
	public	GameObject 				panelBody;

	/// <summary>
	/// Converted to world units with PanelMath.screenPixelsToWorldUnits to get the distance between
	/// the hidden and shown heights.
	/// </summary>
	private const int		topPaddingInPixels = 60;
	
	[HideInInspector]
	public	float hiddedY, unhiddedY;
	
	[HideInInspector]
	public bool autoHide;
	
	private static GUIAlertPanel panelInstance;
	#endregion
	
	#region light
	private	bool	lightIsOn;

	public tk2dSprite lightL, lightR;
	#endregion

	#region functions
	public static void GUIAlert(string text, bool autohide = true)
	{
		if (null == panelInstance)
			panelInstance = (Instantiate(CGResourceLoader.Load("GUIWndAlertPanel" + (Utilities.isDevicePhone()?"_phone":""))) as GameObject).GetComponent<GUIAlertPanel>();
		
		panelInstance.gameObject.SetActive(true);
		
		panelInstance.autoHide = autohide;
		
			#region work with bounds
		// The panel's centre is placed half its height past the camera's orthographic half-height,
		// so the whole panel sits above that edge.
		panelInstance.hiddedY = SceneControl.Instance.guiCamera.orthographicSize + panelInstance.panelBody.GetComponent<Renderer>().bounds.size.y/2f;
		panelInstance.unhiddedY = panelInstance.hiddedY - (PanelMath.screenPixelsToWorldUnits * topPaddingInPixels);
		#endregion

		// The panel is reset to the hidden height only when the text changes, so repeating the
		// same alert continues from the current position instead of sliding in again.
		if (!panelInstance.lblMessage.text.Equals(text))
		{
			panelInstance.transform.localPosition = new Vector3(0f, panelInstance.hiddedY, panelInstance.transform.localPosition.z);
		}

		Utilities.setText(panelInstance.lblMessage, text);
		
		panelInstance.showAlert();
	}

	public static void CloseAlert()
	{
		if (panelInstance != null)
		{
			panelInstance.hideAlert();
		}
	}
	#endregion

	#region classSpecificLogic
	#region showAndHid
	private void showAlert()
	{
		// Cancels a pending waitAndHide and the blinking, so a repeated alert restarts the
		// 2-second hide timer.
		StopAllCoroutines();
		
		iTween.Stop(gameObject);
		iTween.MoveTo(gameObject, iTween.Hash( "islocal",true, "time", 0.5f,
			"position", new Vector3(0f, unhiddedY,transform.localPosition.z)));
		
		if(autoHide)
        {
            panelInstance.lightsOn();
            // Started by name, so StopAllCoroutines and the name-based calls can both stop it.
            StartCoroutine("waitAndHide");
        }
	}
	
	private void hideAlert()
	{
        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, iTween.Hash("islocal", true, "time", 0.5f,
									"position", new Vector3(0f, hiddedY, transform.localPosition.z),
									"oncomplete", "turnOffAlert"));
		lightsOff();

	}

	private void turnOffAlert()
	{
		// Panels without auto-hide stay active after hiding.
		if(autoHide)
			gameObject.SetActive(false);
	}
	#endregion
	
	#region lightsBlink
	public void lightsOn()
	{
		lightIsOn = true;
		StartCoroutine("lightsBlink");
	}

	public void lightsOff() 
	{
		StopCoroutine("lightsBlink");
	}
	#endregion
	#endregion

	#region COROUTINES
	IEnumerator waitAndHide()
	{
		yield return new WaitForSeconds(2);
		
		
		hideAlert();
		
	}

	IEnumerator lightsBlink()
	{
		while(lightIsOn)
		{
			yield return new WaitForEndOfFrame();
			// Alpha follows |sin(15t)|, which repeats every π/15 ≈ 0.21 s.
			Color lightsAlpha = new Color(1,1,1,Mathf.Abs(Mathf.Sin(Time.time*15f)));
			lightL.color = lightsAlpha;
			lightR.color = lightsAlpha;
		}
	}
	#endregion
}
