// The game's paged scroller: CCMenu's drag detector moves movedObject along one axis, and on release it settles on a page between 0 and the last.
using System;
using UnityEngine;

public class Scroll : CCMenuItem
{
	public GameObject movedObject;
	public MaskedCameraScript maskedCamera;
	public bool vertical;
	public GameObject arrowPrev;
	public GameObject arrowNext;
	public bool enableArrows = true;

	// Sizes are in pixels of pixelSize world units each; x and y place the touch area's centre (world units) from this object.
	public float pageSize = 1;
	public int pagesCount = 1;
	public float width;
	public float height;
	public float tapMarginHeight;
	public float pixelSize = texelSize;
	public float x;
	public float y;

	public event Action<int> onScrollToPage;
	public event Action onScrollFullStop;
	public event Action onScrollTouch;

	const float settleTime = 0.2f;

	tkScroll touch;
	Vector3 basePosition;
	bool baseKnown;
	bool active = true;
	float offset;
	float targetOffset;
	bool moving;
	int page;

	public int currentPage
	{
		get { return page; }
	}

	public int getCurrentPage()
	{
		return Mathf.Clamp(Mathf.RoundToInt(offset / Step), 0, LastPage);
	}

	public int PagesOnWindow
	{
		get { return pageSize > 0 ? Mathf.Max(1, Mathf.FloorToInt((vertical ? height : width) / pageSize)) : 1; }
	}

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

	float Step
	{
		get { return Mathf.Max(pageSize * pixelSize, 1e-6f); }
	}

	int LastPage
	{
		get { return Mathf.Max(0, pagesCount - 1); }
	}

	float Along(Vector3 v)
	{
		return vertical ? v.y : v.x;
	}

	Vector3 AlongAxis(float distance)
	{
		return vertical ? new Vector3(0, distance, 0) : new Vector3(distance, 0, 0);
	}

	void Awake()
	{
		CaptureBase();
	}

	void Start()
	{
		touch = new tkScroll(Contains) { enabled = active };
		touch.onPress = OnPress;
		touch.onDrag = OnDrag;
		touch.onLift = OnLift;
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

	// Back to the first page at once, with no motion left.
	public void Init()
	{
		CaptureBase();
		moving = false;
		page = 0;
		offset = targetOffset = 0;
		Place();
	}

	// Takes up new sizes and counts: the page nearest to where the content now stands, kept between 0 and the last.
	public void Commit()
	{
		CaptureBase();
		if (movedObject != null && baseKnown)
			offset = Along(basePosition - movedObject.transform.localPosition);
		moving = false;
		page = Mathf.Clamp(Mathf.RoundToInt(offset / Step), 0, LastPage);
		offset = targetOffset = page * Step;
		Place();
		if (enableArrows)
			updateArrowsVisibility(page);
	}

	public void setToPage(int newPage)
	{
		CaptureBase();
		moving = false;
		page = Mathf.Clamp(newPage, 0, LastPage);
		offset = targetOffset = page * Step;
		Place();
		PageReached();
	}

	public void ScrollToPage(int newPage)
	{
		CaptureBase();
		page = Mathf.Clamp(newPage, 0, LastPage);
		targetOffset = page * Step;
		moving = true;
		PageReached();
	}

	// A mouse wheel notch: one page on in the given direction.
	public void EmulateDragScrollDelta(int delta)
	{
		if (active)
			ScrollToPage(page + delta);
	}

	public void updateArrowsVisibility()
	{
		updateArrowsVisibility(page);
	}

	public void updateArrowsVisibility(int shownPage)
	{
		if (arrowPrev != null)
			arrowPrev.SetActive(active && shownPage > 0);
		if (arrowNext != null)
			arrowNext.SetActive(active && shownPage < LastPage);
	}

	void PageReached()
	{
		if (onScrollToPage != null)
			onScrollToPage(page);
		if (enableArrows)
			updateArrowsVisibility(page);
	}

	void Place()
	{
		if (movedObject != null && baseKnown)
			movedObject.transform.localPosition = basePosition - AlongAxis(offset);
	}

	// The touch area: the mask's frame when there is one, else width x height (or tapMarginHeight) pixels about this object.
	bool Contains(Vector2 position)
	{
		if (!active || !gameObject.activeInHierarchy)
			return false;
		Bounds area;
		if (maskedCamera != null && maskedCamera.objectFit != null && maskedCamera.objectFit.GetComponent<Renderer>() != null)
			area = maskedCamera.objectFit.GetComponent<Renderer>().bounds;
		else
		{
			float h = tapMarginHeight > 0 ? tapMarginHeight : height;
			area = new Bounds(transform.position + new Vector3(x, y, 0), new Vector3(width * pixelSize, h * pixelSize, 0));
		}
		return position.x >= area.min.x && position.x <= area.max.x && position.y >= area.min.y && position.y <= area.max.y;
	}

	void OnPress()
	{
		moving = false;
		if (onScrollTouch != null)
			onScrollTouch();
	}

	void OnDrag(Vector2 delta)
	{
		offset = Mathf.Clamp(offset - Along(delta), -Step / 2, LastPage * Step + Step / 2);
		targetOffset = offset;
		Place();
	}

	// After a drag the content settles on the nearest page; a drag of a fifth of a page or more turns the page.
	void OnLift(bool dragged)
	{
		if (!dragged)
			return;
		float pages = offset / Step;
		int next = Mathf.RoundToInt(pages);
		if (next == page && Mathf.Abs(pages - page) >= 0.2f)
			next = page + (pages > page ? 1 : -1);
		ScrollToPage(next);
	}

	void Update()
	{
		if (!moving)
			return;
		float t = Time.deltaTime / settleTime;
		offset += (targetOffset - offset) * Mathf.Clamp01(t * 3);
		if (Mathf.Abs(targetOffset - offset) < Step * 0.01f)
		{
			offset = targetOffset;
			moving = false;
		}
		Place();
		if (!moving && onScrollFullStop != null)
			onScrollFullStop();
	}
}
