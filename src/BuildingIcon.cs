/*
 * Shows a 3D building model inside a sliced-sprite icon, chosen by name. Assigning buildingName
 * destroys any previous model, then spawns the new one through AqBuildingsManager. The new model
 * is parented to the icon, fitted into the sprite's box collider bounds, and given the sprite's
 * layer and sorting order. In play mode, Awake assigns defaultBuildingName when one is set.
 */
using System;
using ALNOMEX;
using UnityEngine;

[RequireComponent(typeof(tk2dSlicedSprite))]
public class BuildingIcon : MonoBehaviour
{
	public string defaultBuildingName;

	private string mBuildingName;

	private GameObject buildingRoot;

	private void Awake()
	{
		if (Application.isPlaying && !string.IsNullOrEmpty(defaultBuildingName))
		{
			buildingName = defaultBuildingName;
		}
	}

	public string buildingName
	{
		get
		{
			return mBuildingName;
		}
		set
		{
			// mBuildingName is stored before the spawn. A name that failed to spawn is therefore
			// still recorded, and assigning it again returns here without retrying.
			if (value == mBuildingName)
			{
				return;
			}
			mBuildingName = value;
			if ((bool)buildingRoot)
			{
				// The old model goes before the new one is spawned, so at most one model hangs
				// under the icon.
				UnityEngine.Object.DestroyImmediate(buildingRoot);
			}
			AqBuilding aqBuilding = AqBuildingsManager.Instance.SpawnBuilding(value);
			if (aqBuilding != null)
			{
				aqBuilding.RootGameObject.SetLayerRecursively(base.gameObject.layer);
				aqBuilding.RootGameObject.transform.parent = base.gameObject.gameObject.transform;
				tk2dSlicedSprite iconSprite = base.gameObject.GetComponent<tk2dSlicedSprite>();
				aqBuilding.EncapsulateInsideBounds(iconSprite.boxCollider.bounds);
				// After fitting, the model moves 0.1 toward negative z in local space.
				aqBuilding.RootGameObject.transform.localPosition += new Vector3(0f, 0f, -0.1f);
				buildingRoot = aqBuilding.RootGameObject;
				SetSortingOrderRecursive(buildingRoot, iconSprite.SortingOrder);
			}
			else
			{
				Log.Warning("Building " + value + " not found");
			}
		}
	}

	/// <summary>
	/// Covers root's own components and its active descendants. For particle systems, only a mesh
	/// renderer set on the shape module is changed.
	/// </summary>
	public static void SetSortingOrderRecursive(GameObject root, int sortingOrder)
	{
		Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers)
		{
			renderer.sortingOrder = sortingOrder;
		}
		ParticleSystem[] particleSystems = root.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem particleSystem in particleSystems)
		{
			if (particleSystem.shape.meshRenderer != null)
			{
				particleSystem.shape.meshRenderer.sortingOrder = sortingOrder;
			}
		}
	}
}
