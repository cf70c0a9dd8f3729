/*
 * A switch counts as pending while stubSpriteId is zero or more. When the loader delivers the
 * atlas object, the switch takes tk2dSpriteCollectionData from it, directly or through
 * tk2dABSpriteCollectionData, sets spriteId on the sprite and resets stubSpriteId to -1, which
 * drops it from FindSwitchedOff results.
 */
using UnityEngine;
using System.Linq;
using dlc;

// Apply to scene sprite object to switch it from stub sprite (modifier) to actual sprite that looks nice
[RequireComponent(typeof(tk2dBaseSprite))]
public class tk2dSpriteABSwitch : MonoBehaviour, ILoadingBundleClient  {
	public string collection;
	public int spriteId;
	public string bundle;
	public int stubSpriteId = -1;

	public bool switchOn { get { return stubSpriteId >= 0; } }

	private void SwitchOn(tk2dSpriteCollectionData data) {
		var sprite = gameObject.GetComponent<tk2dBaseSprite>();
		sprite.SetSprite(data, spriteId);
		if (stubSpriteId >= 0) {
			stubSpriteId = -1;
		}
	}

	/// <summary>
	/// With no root this searches all loaded objects; with a root it also includes inactive
	/// children.
	/// </summary>
	public static tk2dSpriteABSwitch[] FindSwitchedOff(GameObject root = null) {
		var switchers = root != null
				? root.GetComponentsInChildren<tk2dSpriteABSwitch>(true)
				: FindObjectsOfType<tk2dSpriteABSwitch>();

		switchers = switchers.Where(s => s.switchOn).ToArray();

		return switchers;
	}

	bool ILoadingBundleClient.isAlive {
		get {
			// Unity's overloaded equality makes this false once the component is destroyed, so the
			// loader can skip dead clients.
			return this != null;
		}
	}

	void ILoadingBundleClient.OnLoadingComplete(string bundleName, string assetName, object assetObj) {
		var row_obj = (GameObject)assetObj;
		var data = row_obj.GetComponent<tk2dSpriteCollectionData>();
		if (data == null) {
			var abData = row_obj.GetComponent<tk2dABSpriteCollectionData>();
			if (abData != null)
				data = abData.GetSpriteCollectionData();
		}
		// An asset with neither component is reported and the stub sprite stays in place.
		if (data == null) {
			LogMonitor.ReportError(string.Format("Asset {0} in bundle {1} is not tk2dSpriteCollectionData atlas nor tk2dABSpriteCollectionData object", assetName, bundleName));
			return;
		}
		SwitchOn(data);
	}
}
