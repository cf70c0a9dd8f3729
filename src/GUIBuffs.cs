// The game's HUD column of active boosts: Reload lays out one copy of the item template per active boost, each with its time left.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the active boosts of Buffs.Instance as a vertical column of copies of a hidden template.
/// Reload rebuilds the copies and records each boost name with its text mesh in shown, and Update
/// rewrites the remaining time of each boost every frame.
/// </summary>
public class GUIBuffs : MonoBehaviour
{
	public GameObject itemTemplate;
	public float itemSpacing = 0.3f;

	/// <summary>
	/// Pairs each boost name with the label that shows its time. Reload fills it and Update reads
	/// it.
	/// </summary>
	readonly List<KeyValuePair<string, tk2dTextMesh>> shown = new List<KeyValuePair<string, tk2dTextMesh>>();
	readonly List<GameObject> items = new List<GameObject>();

	void Start()
	{
		// The template stays hidden and serves only as the source of copies.
		if (itemTemplate != null)
			itemTemplate.SetActive(false);
		Reload();
	}

	public void Reload()
	{
		// The copies from the last Reload are destroyed before the column is rebuilt.
		foreach (GameObject item in items)
			if (item != null)
				Destroy(item);
		items.Clear();
		shown.Clear();
		if (itemTemplate == null)
			return;
		int row = 0;
		foreach (string buff in Buffs.Instance.activeBuffs.Keys)
		{
			GameObject item = Instantiate(itemTemplate);
			item.name = buff;
			item.transform.parent = transform;
			// Rows go downward: row 2 with the default spacing of 0.3 sits at y = -0.6.
			item.transform.localPosition = new Vector3(0, -row * itemSpacing, 0);
			item.SetActive(true);
			items.Add(item);
			shown.Add(new KeyValuePair<string, tk2dTextMesh>(buff, item.GetComponentInChildren<tk2dTextMesh>()));
			row++;
		}
		// Fills the new labels at once instead of waiting a frame.
		Update();
	}

	void Update()
	{
		foreach (KeyValuePair<string, tk2dTextMesh> entry in shown)
		{
			float left;
			// The remaining time is rounded to whole seconds (59.6 shows as 60). When a boost is
			// no longer active, its label keeps its last text until the next Reload.
			if (entry.Value != null && Buffs.Instance.activeBuffs.TryGetValue(entry.Key, out left))
				Utilities.setText(entry.Value, Utilities.timeFromInt(Mathf.RoundToInt(left), Utilities.TimeFormat.HH_MM_SS));
		}
	}
}
