// Easing curves over t in [0, 1] (0 at the start, 1 at the end), chosen by name in inspector fields.
using System;
using UnityEngine;

public static class EaseFuncs
{
	public enum EaseTypes
	{
		Linear,
		InCubic,
		OutCubic,
		InOutCubic,
		InOutQuad,
		Spring,
	}

	public static Func<float, float> Get(EaseTypes type)
	{
		switch (type)
		{
			case EaseTypes.InCubic: return t => Clamp(t) * Clamp(t) * Clamp(t);
			case EaseTypes.OutCubic: return t => { float u = Clamp(t) - 1f; return u * u * u + 1f; };
			case EaseTypes.InOutCubic: return InOutCubic;
			case EaseTypes.InOutQuad: return InOutQuad;
			case EaseTypes.Spring: return Spring;
			default: return Clamp;
		}
	}

	static float Clamp(float t)
	{
		return Mathf.Clamp01(t);
	}

	static float InOutCubic(float t)
	{
		t = Clamp(t) * 2f;
		if (t < 1f)
			return 0.5f * t * t * t;
		t -= 2f;
		return 0.5f * (t * t * t + 2f);
	}

	static float InOutQuad(float t)
	{
		t = Clamp(t) * 2f;
		if (t < 1f)
			return 0.5f * t * t;
		t -= 1f;
		return -0.5f * (t * (t - 2f) - 1f);
	}

	// Overshoots 1 and settles on it with fading swings.
	static float Spring(float t)
	{
		t = Clamp(t);
		return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
	}
}
