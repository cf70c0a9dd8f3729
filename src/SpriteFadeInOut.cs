/*
 * Fades a GameObject and all its tk2d sprites, text meshes and colour-carrying renderers between
 * zero and maxAlpha as a window open and close effect. fadeIn and fadeOut guard against restarting
 * a fade already running or finished, stop the opposite coroutine, then run a frame-by-frame ramp.
 * The state field is shared by both coroutines, so a coroutine that finds it changed after its
 * first frame quits. Each ramp ends by firing its event and telling the base class that opening or
 * closing is complete.
 */
using UnityEngine;
using System.Collections;

public class SpriteFadeInOut : BaseWndOpenCloseEffect
{
	public delegate void fadeInOutEventHandler();
	[HideInInspector]
	public event fadeInOutEventHandler onFadeOut;
	[HideInInspector]
	public event fadeInOutEventHandler onFadeIn;

	enum States { None, In, Out, FadingIn, FadingOut };

	public float maxAlpha = 1.0f;
	public bool switchOffAfterFadeOut = false;

	private AlphaSetter alphaSetter;

	public float fadeInTime = 1.0f;
	public float fadeOutTime = 1.0f;

	public SpriteFadeInOut()
	{
		enableCloseEffect = true;
	}

	private States _state;
	private States state
	{
		get
		{
			return _state;
		}
		set
		{
			_state = value;
		}
	}

	private float _alpha = 0.0f;
	[HideInInspector]
	public float alpha
	{
		get
		{
			return _alpha;
		}
		set
		{
			// Clamps to 0..1 before applying, so a maxAlpha above 1 still yields at most 1.
			_alpha = Mathf.Max(0, Mathf.Min(value, 1));
			SetAlpha(_alpha);
		}
	}

	public void Init()
	{
		if (alphaSetter == null)
		{
			alphaSetter = new AlphaSetter(gameObject);
		}
	}

	void StopAllAnimations()
	{
		// Reactivates the object first, because coroutines cannot start on an inactive one and
		// switchOffAfterFadeOut may have disabled it.
		gameObject.SetActive(true);
		StopCoroutine("FadeIn");
		StopCoroutine("FadeOut");
		state = States.None;

		Init();
	}

	public void fadeIn()
	{
		if (state != States.FadingIn && state != States.In)
		{
			StopAllAnimations();
			StartCoroutine("FadeIn");
		}
		else if (state == States.In)
		{
			alpha = maxAlpha;
		}
	}

	public void fadeOut()
	{
		// An inactive object cannot run the coroutine, so the call is ignored and onFadeOut and
		// CompleteClose do not fire.
		if (gameObject == null || !gameObject.activeInHierarchy)
		{
			return;
		}
		if (state != States.FadingOut && state != States.Out)
		{
			StopAllAnimations();
			StartCoroutine("FadeOut");
		}
		else if (state == States.Out)
		{
			alpha = 0;
		}
	}

	void SetAlpha(float alpha)
	{
		Init();

		alphaSetter.SetAlpha(alpha);
	}

	IEnumerator FadeIn()
	{
		state = States.FadingIn;
		yield return new WaitForEndOfFrame();

		// A fadeIn or fadeOut call during the first frame changes state, so this coroutine quits
		// before its try block and its finally step never runs.
		if (state != States.FadingIn)
		{
			yield break;
		}

		try
		{
			// The minimum time keeps the division below from dividing by zero.
			if (fadeInTime < 0.001f)
			{
				fadeInTime = 0.001f;
			}

			float time = fadeInTime;
			float originalTime = time;
			
			while (time >= 0)
			{
				time -= Time.deltaTime;
				// With fadeInTime 1 and maxAlpha 0.8, after 0.25 s the target is 0.8 * 0.25 = 0.2.
				float newAlpha = maxAlpha * (1f - (time / originalTime));
				
				//
				// проверка на выход за границы
				//
				if (newAlpha > alpha)
				{
					alpha = newAlpha;
				}

				yield return new WaitForEndOfFrame();
			}
		}
		finally
		{
			// Runs when the loop ends or throws, forcing the exact final alpha even if the last
			// frame overshot.
			state = States.In;
			alpha = maxAlpha;
			if (onFadeIn != null)
			{
				onFadeIn();
			}
			CompleteOpen();
		}
	}

	IEnumerator FadeOut()
	{
		state = States.FadingOut;
		yield return new WaitForEndOfFrame();

		if (state != States.FadingOut)
		{
			yield break;
		}

		try
		{
			if (fadeOutTime < 0.001f)
			{
				fadeOutTime = 0.001f;
			}

			float time = fadeOutTime;
			float originalTime = time;
			while (time >= 0)
			{
				time -= Time.deltaTime;

				// With fadeOutTime 2 and maxAlpha 1, after 0.5 s the target is 1.5 / 2 = 0.75.
				float newAlpha = (time / originalTime) * maxAlpha;

				//
				// проверка на выход за границы
				//
				if (newAlpha < alpha)
				{
					alpha = newAlpha;
				}

				yield return new WaitForEndOfFrame();
			}
		}
		finally
		{
			alpha = 0;
			state = States.Out;
			
			if (switchOffAfterFadeOut)
			{
				gameObject.SetActive(false);
			}
			
			if (onFadeOut != null)
			{
				onFadeOut();
			}
			CompleteClose();
		}
	}

	/// <summary>
	/// The open effect fades in from zero alpha up to maxAlpha.
	/// </summary>
	protected override void OnOpenEffect()
	{
		alpha = 0;
		fadeIn();
	}

	protected override void OnCloseEffect()
	{
		alpha = maxAlpha;
		fadeOut();
	}

	/// <summary>
	/// Caches the component lists, including inactive children, on the first SetAlpha; components
	/// added later are not faded, and only those active at each call are changed.
	/// </summary>
	public class AlphaSetter
	{
		GameObject gameObject;

		tk2dBaseSprite[] sprites;
		tk2dTextMesh[] texts;
		Renderer[] renderers;

		public AlphaSetter(GameObject go)
		{
			gameObject = go;
		}

		public void SetAlpha(float alpha)
		{
			if (sprites == null)
			{
				sprites = gameObject.GetComponentsInChildren<tk2dBaseSprite>(true);
				texts = gameObject.GetComponentsInChildren<tk2dTextMesh>(true);
				renderers = gameObject.GetComponentsInChildren<Renderer>(true);
			}

			foreach (var sprite in sprites)
			{
				if (sprite != null && sprite.gameObject.activeInHierarchy)
				{
					sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
				}
			}

			foreach (var text in texts)
			{
				if (text != null && text.gameObject.activeInHierarchy)
				{
					text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
					if (text.useGradient)
					{
						text.color2 = new Color(text.color2.r, text.color2.g, text.color2.b, alpha);
					}

					// Applies the new colours to the text mesh.
					text.Commit();
				}
			}

			foreach (var renderer in renderers)
			{
				if (renderer != null && renderer.material != null && renderer.material.HasProperty("_Color") && renderer.gameObject.activeInHierarchy)
				{
					// Reading Renderer.material gives each renderer its own material instance.
					Color col = renderer.material.color;
					renderer.material.color = new Color(col.r, col.g, col.b, alpha);
				}
			}
		}
	}
}
