using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Gizmo is renderer that describes the size of the group of repetitive elements,
///     located inside it by only one instance object.
/// </summary>
public class CloneObjectsInGizmo : MonoBehaviour
{
	public Renderer objInstance;
	public float objSpacingFactor = 1.05f;

	public Renderer gizmo;
	public float gizmoPaddingFactorX = 0.95f;
	public float gizmoPaddingFactorY = 0.75f;
	private List<GameObject> items;

	public void CloneObjects(int count)
	{
		if (items == null)
			items = new List<GameObject>();

		// Destroy previous clones
		if (items.Count > 0)
		{
			foreach (var go in items) Destroy(go);
			items.Clear();
		}

		// Calc gizmo occupation proportions and scale
		var frameX = (gizmo.bounds.size.x*gizmoPaddingFactorX)/count;
		var frameY = gizmo.bounds.size.y*gizmoPaddingFactorY;
		var itemX = objInstance.bounds.size.x*objSpacingFactor;
		var itemY = objInstance.bounds.size.y;
		// Uniform scale that fits both axes, e.g. frame 2x1 and item 1x1 gives min(2, 1) = 1.
		var scale = Mathf.Min(frameX/itemX, frameY/itemY);

		// Clone and place all of items
		for (var i = 0; i < count; i++)
		{
			var itemObj = Instantiate(objInstance.gameObject);
			itemObj.transform.parent = objInstance.transform.parent;

			// Make it center-aligned
			itemObj.transform.localPosition = new Vector3((i - count/2f + .5f)*frameX + gizmo.transform.localPosition.x,
				objInstance.transform.localPosition.y, objInstance.transform.localPosition.z);
			itemObj.transform.localScale = new Vector3(scale, scale, 1);
			itemObj.SetActive(true);

			items.Add(itemObj);
		}

		// Hide instance
		objInstance.gameObject.SetActive(false);
	}
}
