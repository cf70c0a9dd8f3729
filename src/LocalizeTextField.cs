// The game's localised label: updateText shows the text of a localisation key (or a ready text as it is), then fits it to its width and its background to it.
using UnityEngine;

public class LocalizeTextField : MonoBehaviour
{
	public tk2dTextMesh textField;
	public string textName;
	public float maxWidth;
	public tk2dSlicedSprite background;
	public float backgroundPadding;

	Vector3 baseScale;
	bool scaleKnown;

	void Awake()
	{
		if (textField == null)
			textField = GetComponent<tk2dTextMesh>();
		if (!string.IsNullOrEmpty(textName))
			updateText(null);
	}

	// null shows textName again (after a change of language); a key found in the localisation shows its text, any other text is shown as it is.
	public void updateText(string text)
	{
		if (textField == null)
			textField = GetComponent<tk2dTextMesh>();
		if (textField == null)
			return;
		string key = text ?? textName;
		if (key == null)
			return;
		textField.text = Localize.Text(key);
		textField.Commit();
		FitText();
		ReasizeBackground();
	}

	// Shrinks the text's scale (never beyond the scale it was made with) until it fits maxWidth world units.
	public void FitText()
	{
		if (textField == null || maxWidth <= 0)
			return;
		if (!scaleKnown)
		{
			baseScale = textField.scale;
			scaleKnown = true;
		}
		textField.scale = baseScale;
		float width = textField.GetEstimatedMeshBoundsForString(textField.text).size.x * textField.transform.lossyScale.x;
		if (width > maxWidth)
			textField.scale = baseScale * (maxWidth / width);
	}

	// Stretches the background to the text's width plus the padding on both sides.
	public void ReasizeBackground()
	{
		if (textField == null || background == null)
			return;
		float texel = background.CurrentSprite.texelSize.x * background.scale.x;
		if (texel <= 0)
			return;
		float width = textField.GetEstimatedMeshBoundsForString(textField.text).size.x;
		background.dimensions = new Vector2((width + 2 * backgroundPadding) / texel, background.dimensions.y);
	}
}
