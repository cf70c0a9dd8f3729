// The game's two-way scroller: a drag pans movedObject in both axes, kept so that the content's bounds cover the view's frame.
using UnityEngine;

public class Scroll2Axis : CCMenuItem
{
	public GameObject movedObject;
	public Renderer content;
	public Renderer view;

	tkScroll touch;
	bool isActive = true;
	Vector2 offset;

	public bool active
	{
		get { return isActive; }
		set
		{
			isActive = value;
			if (touch != null)
				touch.enabled = value;
		}
	}

	// The pan: how far the content is moved from where it started.
	public Vector2 position
	{
		get { return offset; }
		set
		{
			offset = Clamp(value);
			Place();
		}
	}

	Vector3 basePosition;
	bool baseKnown;

	void Awake()
	{
		CaptureBase();
	}

	void Start()
	{
		touch = new tkScroll(Contains) { enabled = isActive };
		touch.onDrag = delta => position = offset + delta;
		menu.AddTkScroll(touch);
	}

	void OnDestroy()
	{
		if (touch != null)
			menu.RemoveTkScroll(touch);
	}

	void CaptureBase()
	{
		if (baseKnown || movedObject == null)
			return;
		basePosition = movedObject.transform.localPosition;
		baseKnown = true;
	}

	// Pans so that the world point comes to the middle of the view, as far as the content allows; false if it could not get there.
	public bool TryScrollToPos(Vector3 worldPos)
	{
		CaptureBase();
		Vector3 centre = view != null ? view.bounds.center : transform.position;
		Vector2 wanted = offset + new Vector2(centre.x - worldPos.x, centre.y - worldPos.y);
		position = wanted;
		return offset == wanted;
	}

	Vector2 Clamp(Vector2 wanted)
	{
		if (content == null || view == null)
			return wanted;
		Bounds c = content.bounds, v = view.bounds;
		Vector2 shift = wanted - offset;
		float minX = v.max.x - c.max.x, maxX = v.min.x - c.min.x;
		float minY = v.max.y - c.max.y, maxY = v.min.y - c.min.y;
		return offset + new Vector2(ClampAxis(shift.x, minX, maxX), ClampAxis(shift.y, minY, maxY));
	}

	static float ClampAxis(float shift, float min, float max)
	{
		return min > max ? (min + max) / 2 : Mathf.Clamp(shift, min, max);
	}

	void Place()
	{
		CaptureBase();
		if (movedObject != null && baseKnown)
			movedObject.transform.localPosition = basePosition + new Vector3(offset.x, offset.y, 0);
	}

	bool Contains(Vector2 point)
	{
		if (!isActive || !gameObject.activeInHierarchy)
			return false;
		if (view == null)
			return true;
		Bounds v = view.bounds;
		return point.x >= v.min.x && point.x <= v.max.x && point.y >= v.min.y && point.y <= v.max.y;
	}
}
