// The game's particle effect: plays the particle systems under it and, once they stop, gives itself back to the EffectsManager pool (or just stops when it stands in a scene).
using UnityEngine;

public class ParticlesEffect : EffectsManager.BaseEffect
{
	public EffectsManager.EffectTypes effectType;

	Coroutine finishing;

	public override EffectsManager.EffectTypes type
	{
		get { return effectType; }
	}

	// Plays a pooled effect of this type at a world position.
	public static ParticlesEffect StartEffect(Vector3 position, EffectsManager.EffectTypes type)
	{
		if (EffectsManager.instance == null)
			return null;
		var effect = EffectsManager.instance.StartEffect(type) as ParticlesEffect;
		if (effect != null)
		{
			effect.transform.position = position;
			effect.PlayEffect();
		}
		return effect;
	}

	public void PlayEffect()
	{
		Play();
	}

	protected override void Play()
	{
		base.Play();
		if (finishing != null)
		{
			StopCoroutine(finishing);
			finishing = null;
		}
		float longest = 0;
		bool looping = false;
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
		{
			ParticleSystem.EmissionModule emission = ps.emission;
			emission.enabled = true;
			ps.Stop();
			ps.Play();
			looping |= ps.loop;
			longest = Mathf.Max(longest, ps.duration + ps.main.startLifetime.constant);
		}
		if (!looping)
			finishing = StartCoroutine(FinishAfter(longest));
	}

	// Stops emitting; at once, or after the last particles have lived out their time.
	public void FinishEffect(bool immediately)
	{
		if (this == null || !gameObject.activeInHierarchy)
			return;
		if (finishing != null)
			StopCoroutine(finishing);
		float lifetime = 0;
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
		{
			ParticleSystem.EmissionModule emission = ps.emission;
			emission.enabled = false;
			lifetime = Mathf.Max(lifetime, ps.main.startLifetime.constant);
			if (immediately)
				ps.Stop();
		}
		finishing = null;
		if (immediately)
			Finish();
		else
			finishing = StartCoroutine(FinishAfter(lifetime));
	}

	System.Collections.IEnumerator FinishAfter(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		finishing = null;
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
			ps.Stop();
		Finish();
	}
}
