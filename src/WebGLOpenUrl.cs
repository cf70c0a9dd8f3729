// Opens its url in the browser when the button it sits on is released.
using UnityEngine;

public class WebGLOpenUrl : MonoBehaviour
{
	public string url;

	void Start()
	{
		var button = GetComponent<SpriteButton>();
		if (button != null)
			button.onRelease += Open;
	}

	public void Open()
	{
		if (!string.IsNullOrEmpty(url))
			Application.OpenURL(url);
	}
}
