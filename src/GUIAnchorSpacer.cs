/*
 * Gives GUIAnchorLayout a fixed spacing to sum instead of measuring sprite bounds.
 */
using UnityEngine;

public class GUIAnchorSpacer : MonoBehaviour
{
	public Vector2 spacing;

	public Bounds GetBounds()
	{
		return new Bounds(Vector3.zero, (Vector3)spacing);
	}
}
