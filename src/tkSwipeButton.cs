// The game's swipe button: CCMenu sends it touches; a swipe that starts on its area and goes far enough sends its direction to the target.
using UnityEngine;

public class tkSwipeButton
{
	public bool isGUI;

	const float minSwipe = 0.1f;

	readonly GameObject area;
	readonly GameObject target;
	readonly string selector;
	bool touching;
	Vector2 start;

	public tkSwipeButton(GameObject area, GameObject target, string selector)
	{
		this.area = area;
		this.target = target;
		this.selector = selector;
	}

	public bool touchBegin(Vector2 position)
	{
		touching = false;
		if (area == null || !area.activeInHierarchy)
			return false;
		Renderer r = area.GetComponent<Renderer>();
		if (r == null)
			return false;
		Bounds b = r.bounds;
		if (position.x < b.min.x || position.x > b.max.x || position.y < b.min.y || position.y > b.max.y)
			return false;
		touching = true;
		start = position;
		return true;
	}

	public bool touchMove(Vector2 position)
	{
		return touching;
	}

	// The direction sent is -1 for a swipe to the left and 1 for one to the right.
	public bool touchEnd(Vector2 position)
	{
		if (!touching)
			return false;
		touching = false;
		float dx = position.x - start.x;
		if (Mathf.Abs(dx) < minSwipe)
			return false;
		if (target != null && !string.IsNullOrEmpty(selector))
			target.SendMessage(selector, dx < 0 ? -1 : 1, SendMessageOptions.DontRequireReceiver);
		return true;
	}
}
