// The game's effects pool: StartEffect hands out an idle effect of the asked type (or a new copy of its prefab); a finished effect goes back idle.
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectsManager : MonoBehaviour
{
	public enum EffectTypes
	{
		ResourceFlyTrail,
		SocialPresent,
		TextFlowUp,
		BuildingPlaced,
		CollectFlower,
		CollectGarbage,
		GemInsert,
		GemRemove,
		GemDestroy,
		GemPassive,
		GemInfinite
	}

	// An effect that the pool hands out: Play shows it, Finish gives it back.
	public abstract class BaseEffect : MonoBehaviour
	{
		public abstract EffectTypes type { get; }

		internal bool pooled;

		protected virtual void Awake()
		{
		}

		protected virtual void Play()
		{
			gameObject.SetActive(true);
		}

		protected void Finish()
		{
			if (this == null)
				return;
			if (pooled && instance != null)
				instance.Release(this);
			else
				gameObject.SetActive(false);
		}
	}

	public static EffectsManager instance { get; private set; }

	public BaseEffect[] effectPrefabs = new BaseEffect[0];
	public GameObject buildingGemsEffect;

	readonly Dictionary<EffectTypes, Stack<BaseEffect>> idle = new Dictionary<EffectTypes, Stack<BaseEffect>>();

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	// An idle effect of this type, active and unparented from the pool, or null when there is no prefab for it.
	public BaseEffect StartEffect(EffectTypes type)
	{
		Stack<BaseEffect> stack;
		if (idle.TryGetValue(type, out stack))
		{
			while (stack.Count > 0)
			{
				BaseEffect effect = stack.Pop();
				if (effect == null)
					continue;
				effect.transform.parent = null;
				effect.gameObject.SetActive(true);
				return effect;
			}
		}
		BaseEffect prefab = Array.Find(effectPrefabs, p => p != null && p.type == type);
		if (prefab == null)
		{
			ALNOMEX.Log.Warning("EffectsManager: no prefab for effect " + type);
			return null;
		}
		BaseEffect copy = Instantiate(prefab);
		copy.pooled = true;
		copy.gameObject.SetActive(true);
		return copy;
	}

	void Release(BaseEffect effect)
	{
		effect.gameObject.SetActive(false);
		effect.transform.parent = transform;
		Stack<BaseEffect> stack;
		if (!idle.TryGetValue(effect.type, out stack))
			idle[effect.type] = stack = new Stack<BaseEffect>();
		if (!stack.Contains(effect))
			stack.Push(effect);
	}
}
