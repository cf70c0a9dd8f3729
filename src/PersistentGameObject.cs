// The one object that survives scene loads (DontDestroyOnLoad): holds the game's global components and coroutines, and reports pause and quit.
using System;
using UnityEngine;

public class PersistentGameObject : MonoBehaviour
{
	static PersistentGameObject mInstance;

	public static event Action<bool> OnPause;
	public static event Action OnQuit;

	public static PersistentGameObject Instance
	{
		get
		{
			if (mInstance == null)
			{
				var go = new GameObject("PersistentGameObject");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<PersistentGameObject>();
			}
			return mInstance;
		}
	}

	public static T GetOrAddComponent<T>() where T : Component
	{
		return (T)GetOrAddComponent(typeof(T));
	}

	// The component lives on its own child object with the given name.
	public static T GetOrAddComponent<T>(string name) where T : Component
	{
		Transform child = Instance.transform.Find(name);
		if (child == null)
		{
			var go = new GameObject(name);
			go.transform.parent = Instance.transform;
			child = go.transform;
		}
		T component = child.GetComponent<T>();
		return component != null ? component : child.gameObject.AddComponent<T>();
	}

	public static Component GetOrAddComponent(Type type)
	{
		var go = Instance.gameObject;
		Component component = go.GetComponent(type);
		return component != null ? component : go.AddComponent(type);
	}

	void Awake()
	{
		if (mInstance == null)
			mInstance = this;
	}

	void OnApplicationPause(bool paused)
	{
		OnPause.Fire(paused);
	}

	void OnApplicationQuit()
	{
		OnQuit.Fire();
	}
}
