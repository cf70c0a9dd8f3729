// The game's horizontal slider (not 2D Toolkit's): CCMenu sends it touches; dragging along the background moves the head and reports the value 0..1.
using UnityEngine;

/// <summary>
/// Maps a touch's x along the background's renderer bounds to a value from 0 to 1, so touch
/// positions must be in the same world space as those bounds. touchBegin claims a touch only when
/// the slider is usable and the point is inside it. touchMove and touchEnd then return true until
/// that touch ends, sending the value by SendMessage during the drag if updateEveryFrame is set,
/// and always on release.
/// </summary>
public class tk2dSlider
{
	public bool isGUI;
	public bool updateEveryFrame;
	public bool selected { get; private set; }
	public bool Active = true;

	readonly GameObject background;
	readonly tk2dBaseSprite head;
	float value;
	GameObject receiver;
	string receiverMethod;

	public tk2dSlider(GameObject background, tk2dBaseSprite head, float value)
	{
		this.background = background;
		this.head = head;
		setValue(value);
	}

	// The value goes to receiverMethod on receiver by SendMessage, while dragging (updateEveryFrame) or when the drag ends.
	public void setOnValueChange(GameObject receiver, string method)
	{
		this.receiver = receiver;
		receiverMethod = method;
	}

	// Places the head without reporting the value.
	public void setValue(float v)
	{
		// The value is clamped and kept even when the head cannot be placed.
		value = Mathf.Clamp01(v);
		Bounds b;
		if (head == null || !TrackBounds(out b))
			return;
		Vector3 p = head.transform.position;
		head.transform.position = new Vector3(b.min.x + value * b.size.x, p.y, p.z);
	}

	bool TrackBounds(out Bounds b)
	{
		b = default(Bounds);
		if (background == null)
			return false;
		Renderer r = background.GetComponent<Renderer>();
		if (r == null)
			return false;
		b = r.bounds;
		return true;
	}

	bool Usable
	{
		get { return Active && background != null && background.activeInHierarchy; }
	}

	bool Inside(Vector2 position)
	{
		Bounds b;
		if (!TrackBounds(out b))
			return false;
		// The head's bounds widen the hit area, so a head that sticks out past the track can still
		// be grabbed.
		if (head != null)
		{
			Renderer hr = head.GetComponent<Renderer>();
			if (hr != null)
				b.Encapsulate(hr.bounds);
		}
		return position.x >= b.min.x && position.x <= b.max.x && position.y >= b.min.y && position.y <= b.max.y;
	}

	void DragTo(Vector2 position, bool report)
	{
		Bounds b;
		if (!TrackBounds(out b))
			return;
		// With bounds from x=2 and width 4, a touch at x=5 gives 0.75, and a touch at x=7 gives
		// 1.25, clamped to 1. A zero-width track gives 0.
		setValue(b.size.x > 0 ? (position.x - b.min.x) / b.size.x : 0f);
		if (report && receiver != null && !string.IsNullOrEmpty(receiverMethod))
			receiver.SendMessage(receiverMethod, value, SendMessageOptions.DontRequireReceiver);
	}

	public bool touchBegin(Vector2 position)
	{
		if (!Usable || !Inside(position))
			return false;
		selected = true;
		DragTo(position, updateEveryFrame);
		return true;
	}

	public bool touchMove(Vector2 position)
	{
		// Once selected, the touch stays claimed even if the slider has become unusable.
		if (!selected)
			return false;
		if (Usable)
			DragTo(position, updateEveryFrame);
		return true;
	}

	public bool touchEnd(Vector2 position)
	{
		if (!selected)
			return false;
		selected = false;
		if (Usable)
			DragTo(position, true);
		return true;
	}
}
