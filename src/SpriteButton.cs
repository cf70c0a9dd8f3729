// The game's sprite button: CCMenu sends it touches; a release inside its sprite's bounds fires onRelease and sends selector to target.
using System;
using UnityEngine;

public class SpriteButton : CCMenuItem, IControlItem
{
	public GameObject target;
	public string selector = string.Empty;
	public string param;
	public Action onRelease;
	public Action<Vector2> onTouchNormilized;
	public bool scaleOnSelect = true;
	public bool tintOnSelect = true;
	public float scaleRect = 1f;

	const float selectScale = 1.1f;
	static readonly Color selectTint = new Color(0.8f, 0.8f, 0.8f, 1f);

	bool buttonOn = true;
	bool selected;
	bool registered;
	Vector3 normalScale;
	tk2dBaseSprite[] tinted;
	Color[] tintedColors;

	protected virtual void Start()
	{
		menu.AddIControl(this);
		registered = true;
		Tutorial tutorial = RunningTutorial;
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (tutorial != null && sprite != null)
			tutorial.ButtonCreated(sprite);
	}

	// While the tutorial runs it decides which buttons work, and each press it accepts moves it on a step.
	static Tutorial RunningTutorial
	{
		get { return DataCore.tutorialFinished || SceneControl.Instance == null ? null : SceneControl.Instance.tutorial; }
	}

	protected virtual void OnDestroy()
	{
		if (registered)
			menu.RemoveIControl(this);
	}

	void OnDisable()
	{
		unselect();
	}

	public Transform transformHolder
	{
		get { return transform; }
	}

	public float addZ
	{
		get { return 0; }
	}

	// Buttons on any layer but Default are drawn by the GUI cameras and take the GUI-camera position.
	public bool needGuiPos
	{
		get { return gameObject.layer != 0; }
	}

	bool Responsive
	{
		get { return buttonOn && enabled && gameObject.activeInHierarchy; }
	}

	public void switchButtonOn(bool on)
	{
		buttonOn = on;
		if (!on)
			unselect();
	}

	public void ChangeLayer(int layer)
	{
		gameObject.layer = layer;
		menu.SortByZTkButtons();
	}

	// The hit area: the sprite's renderer bounds (or its collider's, or its children's), scaled about their centre by scaleRect.
	Bounds HitBounds()
	{
		Renderer own = GetComponent<Renderer>();
		Bounds b;
		if (own != null && own.bounds.size.x > 0 && own.bounds.size.y > 0)
			b = own.bounds;
		else if (GetComponent<Collider>() != null)
			b = GetComponent<Collider>().bounds;
		else
		{
			b = new Bounds(transform.position, Vector3.zero);
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
				b.Encapsulate(r.bounds);
		}
		if (scaleRect != 1f)
			b.size = new Vector3(b.size.x * scaleRect, b.size.y * scaleRect, b.size.z);
		return b;
	}

	// Inside the hit area, and, for a button in a masked scroll, inside the mask's frame (a button scrolled out of view is not hit).
	bool Hit(Vector2 position, out Vector2 normalized)
	{
		Bounds b = HitBounds();
		normalized = new Vector2(b.size.x > 0 ? (position.x - b.min.x) / b.size.x : 0.5f, b.size.y > 0 ? (position.y - b.min.y) / b.size.y : 0.5f);
		if (!Inside(b, position))
			return false;
		Scroll scroll = GetComponentInParent<Scroll>();
		if (scroll == null || scroll.maskedCamera == null || scroll.maskedCamera.objectFit == null)
			return true;
		Renderer frame = scroll.maskedCamera.objectFit.GetComponent<Renderer>();
		return frame == null || Inside(frame.bounds, position);
	}

	static bool Inside(Bounds b, Vector2 p)
	{
		return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
	}

	public bool TouchBegin(Vector2 position)
	{
		Vector2 normalized;
		if (!Responsive || !Hit(position, out normalized))
			return false;
		Select();
		return true;
	}

	public bool TouchMove(Vector2 position)
	{
		if (!selected)
			return false;
		Vector2 normalized;
		if (Responsive && Hit(position, out normalized))
			return true;
		unselect();
		return false;
	}

	public bool TouchEnd(Vector2 position)
	{
		if (!selected)
			return false;
		Vector2 normalized = Vector2.zero;
		bool inside = Responsive && Hit(position, out normalized);
		unselect();
		if (!inside)
			return false;
		// Until a city has loaded (a save that this version cannot load stops there) no tutorial runs to ask.
		Tutorial tutorial = SceneControl.Instance != null && SceneControl.Instance.loadingComplete ? RunningTutorial : null;
		if (tutorial != null && !tutorial.ButtonPressed(gameObject))
			return true;
		onRelease.Fire();
		if (target != null && !string.IsNullOrEmpty(selector))
		{
			if (string.IsNullOrEmpty(param))
				target.SendMessage(selector, SendMessageOptions.DontRequireReceiver);
			else
				target.SendMessage(selector, param, SendMessageOptions.DontRequireReceiver);
		}
		onTouchNormilized.Fire(normalized);
		if (tutorial != null)
			Tutorial.MakeNextStep(gameObject);
		return true;
	}

	void Select()
	{
		if (selected)
			return;
		selected = true;
		if (scaleOnSelect)
		{
			normalScale = transform.localScale;
			transform.localScale = normalScale * selectScale;
		}
		if (tintOnSelect)
		{
			tinted = GetComponentsInChildren<tk2dBaseSprite>();
			tintedColors = new Color[tinted.Length];
			for (int i = 0; i < tinted.Length; i++)
			{
				tintedColors[i] = tinted[i].color;
				tinted[i].color = tintedColors[i] * selectTint;
			}
		}
	}

	public void unselect()
	{
		if (!selected)
			return;
		selected = false;
		if (scaleOnSelect && this != null)
			transform.localScale = normalScale;
		if (tinted != null)
		{
			for (int i = 0; i < tinted.Length; i++)
				if (tinted[i] != null)
					tinted[i].color = tintedColors[i];
			tinted = null;
		}
	}
}
