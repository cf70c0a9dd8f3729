/*
 * Slides a GUI window in on open and out on close. It either plays the Animation component while
 * pinning the window to a custom point, or eases between preset points scaled by the GUI camera's
 * orthographic size. Each effect runs as a coroutine that ends by calling CompleteOpen or
 * CompleteClose. It completes at once when SceneControl.Instance is missing, the Animation is
 * absent or a duration is zero or less. The centered position found on open is reused as the start
 * of the close slide.
 */
using System;
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(GUIWindow))]
public class WindowTransitionEffect : BaseWndOpenCloseEffect
{

	[Header("Open Animation Presets")]
	[Space(20)]
	public Vector2 openFrom;
	public float openDuration;
	public bool autoAlignX;
	public bool autoAlignY;
	public EaseFuncs.EaseTypes openEase;

	[Header("Open Animation Custom")]
	public bool useOpenAnimation;
	public Vector2 openPosition;

	[Header("Close Animation Presets")]
	[Space(20)]
	public Vector2 closeTo;
	public float closeDuration;
	public EaseFuncs.EaseTypes closeEase;

	[Header("Close Animation Custom")]
	public bool useCloseAnimation;
	public Vector2 closePosition;
	
	[Tooltip("Shows animation in editor")]
	[Space(10)]
	public bool editMode;

	/// <summary>
	/// Target of the open slide and start of the close slide; it stays zero unless auto-alignment
	/// ran on open.
	/// </summary>
	Vector2 centeredPosition = Vector2.zero;
	Animation mAnimation;

	public override void Awake()
	{
		base.Awake();
		mAnimation = gameObject.GetComponent<Animation>();
	}

	void Update ()
	{
		// Preview runs only in the editor outside play mode; when both custom flags are set, the
		// close position wins because it is assigned last.
		if (Application.isEditor && !Application.isPlaying && editMode) {
			GUIWindow gWindow = gameObject.GetComponent<GUIWindow>();
			if (gWindow != null) {
				if (useOpenAnimation) {
					gWindow.transform.position = new Vector3(openPosition.x, openPosition.y, gWindow.transform.position.z);
				}
				
				if (useCloseAnimation) {
					gWindow.transform.position = new Vector3(closePosition.x, closePosition.y, gWindow.transform.position.z);
				}
			}
		}
	}
	
	protected override void OnOpenEffect()
	{
		if (SceneControl.Instance == null) {
			this.CompleteOpen ();
			return;
		}

		if (useOpenAnimation && SceneControl.Instance != null) {
			StartCoroutine( AnimateTransition (() => SetPosition(openPosition), CompleteOpen) );
		} else {
			if (autoAlignX || autoAlignY) {
				centeredPosition = FindOffsetToCenterOfScr();
				// Axes without auto-alignment fall back to zero, e.g. autoAlignX alone with an
				// offset of (3, -2) gives (3, 0).
				centeredPosition = new Vector2(autoAlignX ? centeredPosition.x : 0, autoAlignY ? centeredPosition.y : 0);
			}
			StartCoroutine( DoTransition(openFrom, centeredPosition, openDuration, EaseFuncs.Get(openEase), CompleteOpen) );
		}
	}
	
	protected override void OnCloseEffect()
	{
		if (SceneControl.Instance == null) {
			this.CompleteClose ();
			return;
		}

		if (useCloseAnimation) {
			StartCoroutine( AnimateTransition (() => SetPosition(closePosition), CompleteClose) );
		} else {
			StartCoroutine( DoTransition(centeredPosition, closeTo, closeDuration, EaseFuncs.Get(closeEase), CompleteClose) );
		}
	}

	IEnumerator AnimateTransition (System.Action onUpdate, System.Action onComplete) {
		if (mAnimation == null) {
			onComplete();
			yield break;
		}

		mAnimation.Play(PlayMode.StopAll);
		mAnimation.Sample();
		while (mAnimation.isPlaying) {
			// Re-applies the fixed custom point every frame while the clip plays, so the window
			// holds that position until it stops.
			onUpdate();
			yield return new WaitForEndOfFrame();
		}
		
		onComplete();
	}

	IEnumerator DoTransition(Vector2 from, Vector2 to, float duration, System.Func<float, float> ease, System.Action onComplete)
	{
		if (duration <= 0) {
			onComplete();
			yield break;
		}
		
		SetPosition(from);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		float time = duration;
		while (time > 0) {
			time = Mathf.Max(0, time - Time.deltaTime);
			// alpha is eased from the elapsed fraction; e.g. with duration 0.5, after 0.1 s time
			// is 0.4 and the fraction is 0.2. The final step reaches exactly 1 because time is
			// clamped at 0.
			SetPosition(from, to, ease(1f - time / duration));
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForEndOfFrame();
		
		onComplete();
	}

	void SetPosition(Vector2 pos)
	{
		SetPosition (pos, pos, 0);
	}

	void SetPosition(Vector2 from, Vector2 to, float alpha)
	{
		// Without auto-alignment, preset points are in camera-size units: y is multiplied by the
		// orthographic size and x by that size times the long-to-short screen ratio. E.g. size 5
		// on 1920x1080 gives a scale of about 8.89, so x 1 maps to 8.89.
		if (! autoAlignX && ! autoAlignY) {
			float size = SceneControl.Instance.guiCamera.orthographicSize;
			float scale = size * Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height);
			
			from.x *= scale;
			from.y *= size;
			to.x *= scale;
			to.y *= size;
		}
		
		window.transform.position = new Vector3(Lerp(from.x, to.x, alpha), Lerp(from.y, to.y, alpha), window.transform.position.z);
	}

	/// <summary>
	/// Applies the same scaling as SetPosition to openFrom, but does so even when auto-alignment is
	/// on.
	/// </summary>
	public Vector2 GetStartPosition ()
	{
		if (useOpenAnimation) {
			return openPosition;
		} else {
			float size = SceneControl.Instance.guiCamera.orthographicSize;
			float scale = size * Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height);
			return new Vector2 (openFrom.x * scale, openFrom.y * size);
		}
	}

	float Lerp(float from, float to, float alpha)
	{
		return from * (1f - alpha) + to * alpha;
	}

	Vector2 FindOffsetToCenterOfScr ()
	{
		// With no tk2d sprite found, the bounds keep a zero center, so the returned offset equals
		// the window's own position.
		Bounds windowContainerBounds;
		windowContainerBounds = new Bounds ();
		bool hasBounds = false;
		Renderer[] rendererList = gameObject.GetComponentsInChildren<Renderer> ();
		foreach ( var renderer in rendererList ) {
			if ( renderer.gameObject.GetComponent<tk2dBaseSprite> () == null )
				continue;
			if ( !hasBounds ) {
				windowContainerBounds = renderer.bounds;
				hasBounds = true;
			} else
				windowContainerBounds.Encapsulate ( renderer.bounds );
		}
		// Offset from the bounds center of the tk2d sprites to the window origin. The bounds start
		// from the first sprite, so only the sprites count in the result.
		return new Vector2(transform.position.x - windowContainerBounds.center.x, transform.position.y - windowContainerBounds.center.y);
	}
}
