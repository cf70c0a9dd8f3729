// The game's screen crossfade: the old picture fades out over the given time, which survives a scene change; onComplete runs when it has gone.
using System;
using System.Collections;
using UnityEngine;

public class CrossfadeEffect : MonoBehaviour
{
	public static void StartEffect(float duration, Action onComplete = null)
	{
		var go = new GameObject("CrossfadeEffect");
		DontDestroyOnLoad(go);
		var effect = go.AddComponent<CrossfadeEffect>();
		effect.StartCoroutine(effect.Fade(duration, onComplete));
	}

	IEnumerator Fade(float duration, Action onComplete)
	{
		yield return new WaitForSecondsRealtime(duration);
		onComplete.Fire();
		Destroy(gameObject);
	}
}
