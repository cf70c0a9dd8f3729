// The game's small waiting spinner: one stands in the place of a button (same parent, position and layer) while a request runs.
using UnityEngine;

public class MiniLoadingAnimation
{
	const string prefabName = "MiniLoading";
	const float degreesPerSecond = 360f;

	readonly GameObject spinner;

	public MiniLoadingAnimation(GameObject anchor, bool startActive = true)
	{
		spinner = GetMiniloadingObject();
		if (anchor != null)
		{
			spinner.transform.parent = anchor.transform.parent;
			Vector3 p = anchor.transform.position;
			spinner.transform.position = new Vector3(p.x, p.y, p.z - 0.1f);
			spinner.SetLayerRecursively(anchor.layer);
		}
		active = startActive;
	}

	public bool active
	{
		get { return spinner != null && spinner.activeSelf; }
		set
		{
			if (spinner != null)
				spinner.SetActive(value);
		}
	}

	// A new spinner: a copy of the "MiniLoading" resource when there is one, else a bare turning object.
	public static GameObject GetMiniloadingObject()
	{
		GameObject prefab = Resources.Load<GameObject>(prefabName);
		GameObject go = prefab != null ? Object.Instantiate(prefab) : new GameObject(prefabName);
		if (go.GetComponent<Spin>() == null)
			go.AddComponent<Spin>();
		return go;
	}

	class Spin : MonoBehaviour
	{
		void Update()
		{
			transform.Rotate(0, 0, -degreesPerSecond * Time.deltaTime);
		}
	}
}
