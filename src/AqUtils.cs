// Small interpolation helpers for particle and sprite movement.
using UnityEngine;

public static class AqUtils
{
	// Goes from start to end as t goes from 0 to 1, fast at first and slowing down; a higher power slows down sooner.
	public static float EaseOut(float start, float end, float t, float power)
	{
		t = Mathf.Clamp01(t);
		return start + (end - start) * (1f - Mathf.Pow(1f - t, power));
	}
}
