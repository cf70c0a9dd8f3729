/*
 * Stores combinable edge-anchor flags and a shift factor for an object; setting anchor raises
 * AnchorChanged. Center is zero, which means no edge flags.
 */
using System;
using UnityEngine;

public class GUIAnchor : MonoBehaviour
{
	[Flags]
	public enum Anchors
	{
		Center	= 0,
		Left	= 1 << 0,
		Right	= 1 << 1,
		Top		= 1 << 2,
		Bottom	= 1 << 3,
	}

	[SerializeField]
	private Anchors _anchor = Anchors.Center;

	public Vector2 shiftFactor = new Vector2(0.5f, 0.5f);

	public Anchors anchor
	{
		get { return _anchor; }
		set
		{
			_anchor = value;
			AnchorChanged.Fire(this);
		}
	}

	public event Action<GUIAnchor> AnchorChanged;
}
