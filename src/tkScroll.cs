// The game's drag detector that CCMenu sends every touch to: a touch that starts inside its area and moves past the dead zone is a scroll, reported to its owner move by move.
using System;
using UnityEngine;

public class tkScroll
{
	public event Action onMovedDeltaScroll;
	public bool scrolled { get; private set; }
	public bool enabled = true;

	public Action onPress;
	public Action<Vector2> onDrag;
	public Action<bool> onLift;

	const float deadZone = 0.0325f;

	readonly Func<Vector2, bool> contains;
	bool touching;
	Vector2 start, last;

	public tkScroll(Func<Vector2, bool> contains)
	{
		this.contains = contains;
	}

	public void touchBegin(Vector2 position)
	{
		touching = enabled && contains(position);
		scrolled = false;
		if (!touching)
			return;
		start = last = position;
		onPress.Fire();
	}

	public bool touchMove(Vector2 position)
	{
		if (!touching || !enabled)
			return false;
		if (!scrolled && (position - start).magnitude < deadZone)
			return false;
		scrolled = true;
		Vector2 delta = position - last;
		last = position;
		onDrag.Fire(delta);
		if (onMovedDeltaScroll != null)
			onMovedDeltaScroll();
		return true;
	}

	// True when the touch was a scroll (so that no button under it fires).
	public bool touchEnd(Vector2 position)
	{
		if (!touching)
			return false;
		touching = false;
		bool wasScrolled = scrolled;
		scrolled = false;
		onLift.Fire(wasScrolled);
		return wasScrolled;
	}
}
