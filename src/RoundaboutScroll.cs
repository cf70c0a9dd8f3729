// The game's carousel: its items stand in a ring, the current one in front; a drag or ScrollToPage turns the ring, which has no first or last page.
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoundaboutScroll : CCMenuItem
{
	public List<GameObject> items = new List<GameObject>();
	public float spacing = 1.5f;
	public float backScale = 0.7f;
	public float backDepth = 0.5f;
	public float touchWidth = 4f;
	public float touchHeight = 3f;

	public event Action<int> onScrollToPage;

	const float turnTime = 0.3f;

	tkScroll touch;
	bool active = true;
	float position;
	float target;
	int page;

	public bool Active
	{
		get { return active; }
		set
		{
			active = value;
			if (touch != null)
				touch.enabled = value;
		}
	}

	void Start()
	{
		touch = new tkScroll(Contains) { enabled = active };
		touch.onDrag = delta => { position = Wrap(position - delta.x / spacing); target = position; Arrange(); };
		touch.onLift = dragged => { if (dragged) ScrollToPage(Mathf.RoundToInt(position)); };
		menu.AddTkScroll(touch);
	}

	void OnDestroy()
	{
		if (touch != null)
			menu.RemoveTkScroll(touch);
	}

	int Count
	{
		get { return items.Count; }
	}

	float Wrap(float p)
	{
		return Count > 0 ? Mathf.Repeat(p, Count) : 0;
	}

	int WrapPage(int p)
	{
		return Count > 0 ? ((p % Count) + Count) % Count : 0;
	}

	// Lays the items out again for the current page at once.
	public void Commit()
	{
		items.RemoveAll(item => item == null);
		page = WrapPage(page);
		position = target = page;
		Arrange();
	}

	// The same, but the ring turns to its place.
	public void CommitWithEffect()
	{
		items.RemoveAll(item => item == null);
		int was = page;
		page = WrapPage(page);
		target = page;
		if (was != page)
			PageReached();
	}

	public void setToPage(int newPage)
	{
		page = WrapPage(newPage);
		position = target = page;
		Arrange();
		PageReached();
	}

	public void ScrollToPage(int newPage)
	{
		page = WrapPage(newPage);
		target = page;
		PageReached();
	}

	void PageReached()
	{
		if (onScrollToPage != null)
			onScrollToPage(page);
	}

	// Each item stands at its distance from the front (the short way round): to the side, smaller and further back.
	void Arrange()
	{
		for (int i = 0; i < Count; i++)
		{
			float d = i - position;
			if (d > Count / 2f) d -= Count;
			if (d < -Count / 2f) d += Count;
			float away = Mathf.Min(1f, Mathf.Abs(d));
			Transform t = items[i].transform;
			t.localPosition = new Vector3(d * spacing, 0, away * backDepth);
			float s = Mathf.Lerp(1f, backScale, away);
			t.localScale = new Vector3(s, s, 1);
		}
	}

	bool Contains(Vector2 point)
	{
		if (!active || !gameObject.activeInHierarchy || Count < 2)
			return false;
		Vector3 c = transform.position;
		return Mathf.Abs(point.x - c.x) <= touchWidth / 2 && Mathf.Abs(point.y - c.y) <= touchHeight / 2;
	}

	void Update()
	{
		if (position == target || Count == 0)
			return;
		float d = target - position;
		if (d > Count / 2f) d -= Count;
		if (d < -Count / 2f) d += Count;
		float step = Time.deltaTime / turnTime * Mathf.Max(1f, Mathf.Abs(d));
		position = Mathf.Abs(d) <= step ? target : Wrap(position + Mathf.Sign(d) * step);
		Arrange();
	}
}
