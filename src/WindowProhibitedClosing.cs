/*
 * Keeps the sibling GUIWindow so ForceClose can lift its closing ban and then close it.
 */
using UnityEngine;

[RequireComponent (typeof(GUIWindow))]
public class WindowProhibitedClosing : MonoBehaviour
{
	public bool closingProhibited;

	GUIWindow window;

	void Awake ()
	{
		window = transform.GetComponent<GUIWindow>();
	}

	void ForceClose ()
	{
		window.closingProhibited = false;
		window.CloseSelf ();
	}
}
