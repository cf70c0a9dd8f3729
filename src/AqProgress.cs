// The game's progress bar: Percent (0..100) stretches the bar sprite along x from its left edge.
using UnityEngine;

public class AqProgress : MonoBehaviour
{
	public tk2dSlicedSprite bar;
	public float fullWidth;

	float percent;

	void Awake()
	{
		if (bar == null)
			bar = GetComponentInChildren<tk2dSlicedSprite>();
		if (bar != null && fullWidth <= 0)
			fullWidth = bar.dimensions.x;
	}

	public float Percent
	{
		get { return percent; }
		set
		{
			percent = Mathf.Clamp(value, 0f, 100f);
			if (bar != null)
				bar.dimensions = new Vector2(fullWidth * percent / 100f, bar.dimensions.y);
		}
	}
}
