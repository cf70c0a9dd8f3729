/*
 * Holds a spawned building's AqBuilding and, on init, sets its animator to cull completely and
 * runs its flip-layer check; it positions itself from the shared transform entry for a usage
 * target.
 */
using UnityEngine;
using ALNOMEX;

public class AqBuildingRoot : MonoBehaviour {
	AqBuilding mAqBuildingRef;
	public void InitAfterSpawn( AqBuilding containedAqBuilding ) {
		mAqBuildingRef = containedAqBuilding;
		mAqBuildingRef.animatorBuilding.cullingMode = AnimatorCullingMode.CullCompletely;
		mAqBuildingRef.FixFlipAnimation();
	}

	public AqBuilding AqBuildingRef { get { return mAqBuildingRef; } }

	public void SetTransformsFor(BuildingUsingTargetEnum usingTarget) {
		var attr = AqBuildingRef.SharedData.TransformAttrs[usingTarget];
		transform.localPosition = attr.localPosition;
		transform.localScale = attr.localScale;
	}
}
