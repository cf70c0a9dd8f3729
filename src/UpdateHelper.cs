// A per-frame event for code that is not a MonoBehaviour; driven by a component on the persistent object.
using System;
using UnityEngine;

public static class UpdateHelper
{
	static Action mOnUpdate;

	public static event Action OnUpdate
	{
		add
		{
			PersistentGameObject.GetOrAddComponent<Driver>("UpdateHelper");
			mOnUpdate += value;
		}
		remove
		{
			mOnUpdate -= value;
		}
	}

	class Driver : MonoBehaviour
	{
		void Update()
		{
			mOnUpdate.Fire();
		}
	}
}
