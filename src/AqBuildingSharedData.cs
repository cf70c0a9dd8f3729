/*
 * Keeps building data shared as a ScriptableObject: one transform entry per usage target, visual
 * bounds per level, and polygon bound sets. The constructor is private and ScriptableObjects need
 * CreateInstance, so Create is how one is built in code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ALNOMEX;

[Serializable]
public class AqBuildingSharedData : ScriptableObject {
	private AqBuildingSharedData() {}

	public static AqBuildingSharedData Create() {
		var shared = ScriptableObject.CreateInstance<AqBuildingSharedData>();
		// The field has no initializer, so without this step a new instance would have no
		// transform entries.
		shared.mTransformAttrs = new TransformAttributes();
		shared.name = "SharedData";
		return shared;
	}

	[Serializable]
	public class TransformAttributeEntry {
		public Vector3 localPosition;
		public Vector3 localScale;

		public TransformAttributeEntry() {
			localPosition = Vector3.zero;
			localScale = Vector3.one;
		}

		/// <summary>
		/// True only when position is zero and scale is one on every axis within Mathf.Epsilon,
		/// i.e. the entry still holds the constructor's values.
		/// </summary>
		public bool isDefault {
			get {
				bool result = true;
				result &= Mathf.Abs(localPosition.x) <= Mathf.Epsilon;
				result &= Mathf.Abs(localPosition.y) <= Mathf.Epsilon;
				result &= Mathf.Abs(localPosition.z) <= Mathf.Epsilon;
				result &= Mathf.Abs(localScale.x - 1) <= Mathf.Epsilon;
				result &= Mathf.Abs(localScale.y - 1) <= Mathf.Epsilon;
				result &= Mathf.Abs(localScale.z - 1) <= Mathf.Epsilon;
				return result;
			}
		}
	}

	[Serializable]
	public class TransformAttributes {
		[SerializeField] List<TransformAttributeEntry> mAllTransformAttributes;

		public TransformAttributes() {
			// Fixed at three entries; any BuildingUsingTargetEnum value whose int is 3 or more
			// makes the indexer throw ArgumentOutOfRangeException.
			int countOfEnumValues = 3;
			mAllTransformAttributes = new List<TransformAttributeEntry>(countOfEnumValues);
			for (int i = 0; i < countOfEnumValues; ++i) {
				mAllTransformAttributes.Add(new TransformAttributeEntry());
			}
		}

		[ExposedProperty]
		public List<TransformAttributeEntry> AllTransformAttributes { get { return mAllTransformAttributes; } }

		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		void EnsureEntryExist(int index) {
		}

		[HideInInspector]
		public TransformAttributeEntry this[BuildingUsingTargetEnum target] {
			set {
				mAllTransformAttributes[(int)target] = value;
			}

			get {
				return mAllTransformAttributes[(int)target];
			}
		}

		[HideInInspector]
		public TransformAttributeEntry this[int index] {
			set {
				mAllTransformAttributes[index] = value;
			}
			
			get {
				return mAllTransformAttributes[index];
			}
		}
	}
	
	[SerializeField] TransformAttributes mTransformAttrs;
	[SerializeField] List<Bounds> mVisualBounds = new List<Bounds>();
	[SerializeField] List<BoundPoly2dSet> mPolygonalBounds = new List<BoundPoly2dSet>();

	public TransformAttributes TransformAttrs { get { return mTransformAttrs; } }
	public List<Bounds> VisualBounds { get { return mVisualBounds; } }
	public List<BoundPoly2dSet> PolygonalBounds { get { return mPolygonalBounds; } }
}
