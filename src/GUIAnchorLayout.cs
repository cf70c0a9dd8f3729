/*
 * Records each anchored object's position and size in InitLayout, along with the total size of the
 * active spacers. UpdateLayout then moves or stretches each object by how much that total has
 * changed since the recording. The record kind is picked by component: sliced sprites change their
 * dimensions, other tk2d sprites change their scale, and plain objects only move. ResetLayout
 * restores the recorded state and drops the records, and UpdateLayout does nothing until
 * InitLayout has run.
 */
using System.Linq;
using UnityEngine;

public class GUIAnchorLayout : MonoBehaviour
{
	public GUIAnchor[] anchors;

	public GameObject[] xSpacers, ySpacers;

	private BaseRecord[] _records;
	private Vector2 _spacingRecord;

	public void SwitchSpacers(bool onX, bool onY)
	{
		foreach (var x in xSpacers)
			x.SetActive(onX);

		foreach (var y in ySpacers)
			y.SetActive(onY);

		UpdateLayout();
	}

	public void InitLayout()
	{
		// Restoring first makes the new records capture original positions instead of already
		// shifted ones.
		if (_records != null)
			ResetLayout();

		_records = (from a in anchors
		            select _makeRecordFor(a)).ToArray();

		_spacingRecord = GetSpacing();
	}

	public void UpdateLayout()
	{
		if (_records != null)
		{
			var currSpacing = GetSpacing();
			foreach (var r in _records)
				r.Update(currSpacing.x - _spacingRecord.x, currSpacing.y - _spacingRecord.y);
		}
	}

	public void ResetLayout()
	{
		if (_records != null)
		{
			foreach (var r in _records)
				r.Update(0f, 0f);
			_records = null;
		}
	}

	private Vector2 GetSpacing()
	{
		// Each active spacer adds its GUIAnchorSpacer.spacing if it has one; otherwise it adds the
		// size of the combined bounds of its active child tk2d sprites.
		Vector2 result = Vector2.zero;
		foreach (var x in from s in xSpacers
		                  where s.activeInHierarchy
		                  select s)
		{
			var spacer = x.GetComponent<GUIAnchorSpacer>();
			if (spacer != null)
				result.x += spacer.spacing.x;
			else
			{
				// The bounds start with a negative size, so the first child sprite sets them. If
				// no sprite contributes, the size stays negative and the check below adds nothing.
				Bounds b = new Bounds(Vector3.zero, new Vector3(-1000000, -1000000));
				foreach (var c in from s1 in x.GetComponentsInChildren<tk2dBaseSprite>()
				                  where s1.gameObject.activeSelf
				                  select s1)
				{
					var cb = c.GetComponent<MeshFilter>() != null ? c.GetComponent<MeshFilter>().sharedMesh.bounds : c.GetBounds();
					// Mesh bounds are local, so their centre is moved by the sprite's world
					// position before bounds from different children are combined.
					cb.center += c.transform.position;
					b.Encapsulate(cb);
				}
				if (b.size.x > 0f)
					result.x += b.size.x;
			}
		}

		foreach (var y in from s in ySpacers
		                  where s.activeSelf
		                  select s)
		{
			var spacer = y.GetComponent<GUIAnchorSpacer>();
			if (spacer != null)
				result.y += spacer.spacing.y;
			else
			{
				Bounds b = new Bounds(Vector3.zero, new Vector3(-1000000, -1000000));
				foreach (var c in from s1 in y.GetComponentsInChildren<tk2dBaseSprite>()
				                  where s1.gameObject.activeSelf
				                  select s1)
				{
					var cb = c.GetComponent<MeshFilter>() != null ? c.GetComponent<MeshFilter>().sharedMesh.bounds : c.GetBounds();
					cb.center += c.transform.position;
					b.Encapsulate(cb);
				}
				if (b.size.y > 0f)
					result.y += b.size.y;
			}
		}
		return result;
	}

	private static BaseRecord _makeRecordFor(GUIAnchor anchor)
	{
		// Sliced sprites are checked first because a tk2dSlicedSprite would also match the base
		// sprite check.
		if (anchor.GetComponent<tk2dSlicedSprite>() != null)
			return new SlicedRecord(anchor);
		else if (anchor.GetComponent<tk2dBaseSprite>() != null)
			return new SpriteRecord(anchor);
		else
			return new ObjectRecord(anchor);
	}

	private abstract class BaseRecord
	{
		public GUIAnchor anchor { get; private set; }

		public BaseRecord(GUIAnchor anchor)
		{
			this.anchor = anchor;
		}
		public abstract void Update(float deltaX, float deltaY);

		/// <summary>
		/// An axis stretches only when both of its opposite edges are set; a single edge moves the
		/// object instead.
		/// </summary>
		protected bool stretchX { get { const GUIAnchor.Anchors stretchAnchorsX = GUIAnchor.Anchors.Left | GUIAnchor.Anchors.Right;	return (anchor.anchor & stretchAnchorsX) == stretchAnchorsX; } }
		protected bool stretchY { get { const GUIAnchor.Anchors stretchAnchorsY = GUIAnchor.Anchors.Top | GUIAnchor.Anchors.Bottom;	return (anchor.anchor & stretchAnchorsY) == stretchAnchorsY; } }
	}

	private class ObjectRecord : BaseRecord
	{
		private Vector3 _pos;

		public ObjectRecord(GUIAnchor anchor) : base(anchor)
		{
			_pos = anchor.GetComponent<Transform>().localPosition;
		}

		public override void Update(float deltaX, float deltaY)
		{
			// Always starts from the recorded position, so repeated updates with the same delta do
			// not add up.
			var t= _pos;
			if (!stretchX)
			{
				if ((anchor.anchor & GUIAnchor.Anchors.Left) == GUIAnchor.Anchors.Left)
					t.x -= deltaX * anchor.shiftFactor.x;

				if ((anchor.anchor & GUIAnchor.Anchors.Right) == GUIAnchor.Anchors.Right)
					t.x += deltaX * anchor.shiftFactor.x;
			}

			if (!stretchY)
			{
				if ((anchor.anchor & GUIAnchor.Anchors.Top) == GUIAnchor.Anchors.Top)
					t.y += deltaY * anchor.shiftFactor.y;

				if ((anchor.anchor & GUIAnchor.Anchors.Bottom) == GUIAnchor.Anchors.Bottom)
					t.y -= deltaY * anchor.shiftFactor.y;
			}

			anchor.GetComponent<Transform>().localPosition = t;
		}
	}

	private class SpriteRecord : ObjectRecord
	{
		private Vector3 _scale;
		private Bounds _bounds;

		public SpriteRecord(GUIAnchor anchor) : base(anchor)
		{
			var s = asSprite;
			_scale = s.scale;
			_bounds = s.GetBounds();
		}

		private tk2dBaseSprite asSprite { get { return anchor.GetComponent<tk2dBaseSprite>(); } }

		public override void Update(float deltaX, float deltaY)
		{
			base.Update(deltaX, deltaY);

			var t = _scale;
			if (stretchX)
				t.x *= (_bounds.size.x + deltaX) / _bounds.size.x;

			if (stretchY)
				t.y *= (_bounds.size.y + deltaY) / _bounds.size.y;

			asSprite.scale = t;
		}
	}

	private class SlicedRecord : ObjectRecord
	{
		private Vector2 _dimensions;

		public SlicedRecord(GUIAnchor anchor) : base(anchor)
		{
			_dimensions = asSliced.dimensions;
		}

		private tk2dSlicedSprite asSliced { get { return anchor.GetComponent<tk2dSlicedSprite>(); } }

		public override void Update(float deltaX, float deltaY)
		{
			base.Update(deltaX, deltaY);

			var s = asSliced;
			var texelSize = s.CurrentSprite.texelSize;
			var dim = _dimensions;
			if (stretchX && texelSize.x > 0)
				dim.x += deltaX / texelSize.x *(anchor.shiftFactor.x * 2);
			if (stretchY && texelSize.y > 0)
				dim.y += deltaY / texelSize.y * (anchor.shiftFactor.y * 2);
			s.dimensions = dim;
		}
	}
}
