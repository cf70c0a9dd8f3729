/*
 * Drives an orthographic camera over a world bounded by a box collider: zoom sets orthographicSize
 * within a per-device preset range, and movement keeps the view inside the bounds. Scripted zooms
 * and moves run as iTween tweens that call ZoomCamera and MoveCamera. Incremental zoom through
 * ZoomControl is eased by ZoomHelper's coroutine. Positions recorded by StartMove and MoveCamera
 * let MakeCameraCoastRun derive a coasting velocity. ZoomCamera recomputes rectScrollLimit and
 * re-clamps the position on each size change, and ZoomMaxAndMoveTo locks out other zooms and moves
 * while its tour runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour 
{
	/// <summary>
	/// Orthographic sizes expected in ascending order: index 0 is the closest zoom and the last
	/// entry is the widest. ZoomCamera clamps between the first and last entries.
	/// </summary>
	public List<float> zoomPresetValuesPhone;
	public List<float> zoomPresetValuesTab;
    public float zoomDuration = 3f;
    public float moveDuration = 2f;
    public float presetZoomDuration = 0.5f;
    public float inertionDuration = 0.5f;
    public Vector2 initialPosition = new Vector2(0f, 0f);
    public float coastDuration = 0.5f;
    public EaseFuncs.EaseTypes coastVelocityEasing;

    [SerializeField]
    protected BoxCollider mGameWorldBoundsCollider;

    /// <summary>
    /// 0 at the first preset size and 1 at the last. Example: presets 5 to 15 with size 10 give
    /// 0.5.
    /// </summary>
    public float NormalizedZoomValue { get; private set; }

    /// <summary>
    /// Not a real rectangle: x and width hold the minimum and maximum camera x, and y and height
    /// hold the maximum and minimum camera y.
    /// </summary>
    private Rect rectScrollLimit;
    private Camera currentCamera;

    private float gameWidth;
    private float gameHeight;

    /// <summary>
    /// Starting at 1 makes the first ZoomPreset go to index 2, or wrap to 0 when there are two or
    /// fewer presets.
    /// </summary>
    private int zoomButtonStep = 1;
    private MoveHelper moveHelper = new MoveHelper();
    private Coroutine mLastMoveRoutine = null;
    
    [HideInInspector]
	public List<float> zoomPresetValues {
		get { return Utilities.isDevicePhone() ? zoomPresetValuesPhone : zoomPresetValuesTab; }
	}

	public float camSizeDif {
		get { return Mathf.Abs (zoomPresetValues [zoomPresetValues.Count - 1] - zoomPresetValues [0]); }
	}

	public float currentZoom
	{
		get { return GetComponent<Camera>().orthographicSize; }
	}

    public void InitCamera()
    {
        gameWidth = mGameWorldBoundsCollider.bounds.size.x;
        gameHeight = mGameWorldBoundsCollider.bounds.size.y;
        // Starts at the widest preset. FixMainCameraPosition may still shrink it if that view is
        // larger than the world.
        GetComponent<Camera>().orthographicSize = zoomPresetValues [zoomPresetValues.Count - 1];
        CalculateScrollLimits();
        FixMainCameraPosition(transform.localPosition);
    }

    void Awake()
    {
        zoomHelper = new ZoomHelper(this);
        currentCamera = GetComponent<Camera>();
    }

    public void Zoom(float size)
    {
        Zoom(size, zoomDuration);
    }

    public void ZoomControl(float deltaSize)
    {
        // The target is relative to the current size, not the previous target, so calls during a
        // zoom add to where the camera is now.
        zoomHelper.targetZoom = currentZoom + deltaSize;
    }

    public void Zoom(float size, float duration)
    {
        // Ignored during ZoomMaxAndMoveTo. Stopping "val" tweens cancels an earlier zoom tween, so
        // two never fight over the size, while move tweens keep running.
        if (moovingToTurtle) return;
        StopMoveRoutine();
        iTween.Stop(gameObject, "val");
        if (duration > 0) 
		{
			iTween.ValueTo(gameObject, iTween.Hash("from", GetComponent<Camera>().orthographicSize, "to", size, "time", duration, "onUpdate", "ZoomCamera", "easeType", iTween.EaseType.easeOutSine));
        } 
		else
        {
			ZoomCamera(size); 
        }
    }

    private void ZoomCamera(float size)
    {
        currentCamera.orthographicSize = Mathf.Clamp(size, zoomPresetValues[0], zoomPresetValues[zoomPresetValues.Count - 1]);
        NormalizedZoomValue = (currentCamera.orthographicSize - zoomPresetValues[0]) / camSizeDif;

        // A size change moves the scroll limits, so the position is re-clamped at once and a
        // zoom-out near an edge does not show space past the world.
        UpdatePositionBuyLimits();
    }

    public void UpdatePositionBuyLimits()
    {
        CalculateScrollLimits();
        FixMainCameraPosition(transform.localPosition);
    }
    	
	public void ZoomPreset()
	{
		if ((zoomButtonStep += 1) >= zoomPresetValues.Count) {
	       	zoomButtonStep = 0;
	    }

		Zoom(zoomPresetValues[zoomButtonStep], presetZoomDuration);
	}

	public void ZoomCameraMax()
	{
		Zoom (zoomPresetValues [0], 0.5f);
	}

    public void Move(Vector3 newPos)
    {
        Move(newPos, moveDuration);
    }

    public void Move(Vector3 newPos, float duration, iTween.EaseType easeType = iTween.EaseType.easeInOutSine)
    {
        if (moovingToTurtle) return;
        StopMoveRoutine();
        iTween.Stop(gameObject, "mov");
        // The target is clamped before tweening, and MoveCamera records and clamps it again on
        // completion.
        Vector3 pos = CorrectCameraPositionWithLimits(newPos);

        if (duration > 0)
        {
			iTween.MoveTo(gameObject, iTween.Hash("position", pos, "time", duration, "isLocal", true,
                                                  "oncomplete", "MoveCamera", "oncompleteparams", pos, 
			                                      "easeType", easeType));
        }
		else
		{
			MoveCamera (pos);
		}
    }

    private void MoveCamera(Vector3 newPos)
    {
        moveHelper.Record(newPos);
        FixMainCameraPosition(newPos);
    }

    public void MakeCameraCoastRun()
    {
        StopMoveRoutine();
        // Stored so a later Move, Zoom, StartMove or MoveAndZoom stops the coast first. Each
        // frame's displacement is clamped, so coasting cannot carry past the limits.
        mLastMoveRoutine = StartCoroutine(moveHelper.GetInertiaRoutine((Vector2 delta) =>
            {
                Vector3 pos = gameObject.GetComponent<Transform>().localPosition;
                pos.x += delta.x;
                pos.y += delta.y;
                gameObject.GetComponent<Transform>().localPosition = CorrectCameraPositionWithLimits(pos);
            },
        coastDuration, coastVelocityEasing));
    }

    private void StopMoveRoutine()
    {
        if (mLastMoveRoutine != null)
        {
            StopCoroutine(mLastMoveRoutine);
            mLastMoveRoutine = null;
        }
    }

    private ZoomHelper zoomHelper;

    private class ZoomHelper
    {
        private float mTargetZoom;

        public float targetZoom
        {
            get { return mTargetZoom; }
            set
            {
                mTargetZoom = value;
                // While a routine runs, a new target leaves it alone because it rereads targetZoom
                // each frame. A target equal to the current size stops it.
                zooming = value != owner.currentZoom;
            }
        }

        private bool zooming
        {
            get { return mRouting != null; }
            set
            {
                if (value)
                {
                    if (mRouting == null)
                    {
                        owner.StartCoroutine(mRouting = GetRoutine());
                    }
                }
                else
                {
                    if (mRouting != null)
                    {
                        owner.StopCoroutine(mRouting);
                        mRouting = null;
                    }
                }
            }
        }

        private System.Collections.IEnumerator mRouting = null;

        private CameraController owner { get; set; }

        public ZoomHelper(CameraController owner)
        {
            this.owner = owner;
            this.mTargetZoom = owner.currentZoom;
        }

        public System.Collections.IEnumerator GetRoutine()
        {
            var wait = new WaitForEndOfFrame();
            float delta = targetZoom - owner.currentZoom;
            while (Mathf.Abs(delta) > 0.0009765625f)
            {
                // Each frame closes the fraction 1 - e^(-15·dt) of the remaining gap. At 60 fps dt
                // ≈ 0.0167, so about 22% of the gap closes per frame. Once the gap is within
                // 1/1024 the size snaps to the target.
                owner.ZoomCamera(owner.currentZoom + delta * (1f - Mathf.Exp(-15f * Time.deltaTime)));
                yield return wait;
                delta = targetZoom - owner.currentZoom;
            }
            owner.ZoomCamera(targetZoom);
            // Stops this coroutine and clears mRouting, so the next target can start a new one.
            zooming = false;
        }
    }

    private class MoveHelper
    {
        private const float MAX_RECORD_DURATION = 0.2f;
        private const int MAX_RECORDS = 16;

        private int recordCount;
        private KeyValuePair<Vector2, System.DateTime>[] records = new KeyValuePair<Vector2, System.DateTime>[MAX_RECORDS];

        public void Clear()
        {
            recordCount = 0;
        }

        /// <summary>
        /// Newest at index 0: every stored record shifts one slot back, and once 16 are held the
        /// oldest is dropped.
        /// </summary>
        public void Record(Vector2 pos)
        {
            var pushedRecord = new KeyValuePair<Vector2, System.DateTime>(pos, System.DateTime.UtcNow);
            var popedRecord = new KeyValuePair<Vector2, System.DateTime>();
            for (int i = 0; i < recordCount; ++i)
            {
                popedRecord = records[i];
                records[i] = pushedRecord;
                pushedRecord = popedRecord;
            }
            if (recordCount < records.Length)
            {
                records[recordCount] = pushedRecord;
                ++recordCount;
            }
        }

        private bool GetInertiaParams(out Vector2 vel)
        {
            vel = Vector2.zero;
            if (recordCount == 0)
            {
                return false;
            }
            if (recordCount == 1)
            {
                // A single sample gives zero velocity but still reports success, so the coast runs
                // without motion.
                return true;
            }
            // Uses the oldest sample no more than 0.2 s before the newest, falling back to the
            // second one. Example: newest (10, 0) and that sample (4, 0) 0.1 s apart give 60 units
            // per second along +x.
            var time0 = records[0].Value - TimeSpan.FromSeconds(MAX_RECORD_DURATION);
            var record1 = records[1];
            for (int i = 2; i < recordCount; ++i)
            {
                if (records[i].Value <= time0)
                {
                    break;
                }
                record1 = records[i];
            }
            var deltaPos = records[0].Key - record1.Key;
            // Two records with the same timestamp give no measurable speed, so no coast is applied.
            var seconds = (float)(records[0].Value - record1.Value).TotalSeconds;
            if (seconds <= 0f) return true;
            var speed = deltaPos.magnitude / seconds;
            var dir = deltaPos.normalized;
            vel = dir * speed;
            return true;
        }

        public IEnumerator GetInertiaRoutine(System.Action<Vector2> deltaCallback, float inertiaDuration, EaseFuncs.EaseTypes ease)
        {
            Vector2 vel;
            if (GetInertiaParams(out vel))
            {
                for (float t = 0; true; t = Math.Max(t + Time.deltaTime, 0))
                {
                    // Velocity is scaled by 1 minus the eased progress and by frame time, so the
                    // step shrinks as t nears inertiaDuration. The step taken once t reaches it is
                    // the last.
                    deltaCallback(vel * ((1f - EaseFuncs.Get(ease)(t / inertiaDuration)) * Time.deltaTime));
                    if (t < inertiaDuration)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    else
                    {
                        break;
                    }
                }                
            }
        }

    }
        
	/// <summary>
	/// Zoom, Move and MoveAndZoom return early while this is true.
	/// </summary>
	bool moovingToTurtle = false;

    public void StartMove(Vector2 pos)
    {
        StopMoveRoutine();
        iTween.Stop(gameObject);
        // A fresh history at the starting point keeps earlier moves out of the coast velocity.
        moveHelper.Clear();
        moveHelper.Record(pos);
    }

    public void ZoomMaxAndMoveTo(Vector3 pos, System.Action onFinish = null)
    {
        StopMoveRoutine();
        iTween.Stop(gameObject, "mov");
        iTween.Stop(gameObject, "val");
        moovingToTurtle = true;

		SceneControl.Instance.mainUIController.CinemaMode(true);
		
		// The end state is found by applying the closest preset, clamping the target, reading the
		// result, then restoring the old size and position, so the tweens animate from where the
		// camera is.
		float currentSize = GetComponent<Camera>().orthographicSize;
		Vector3 currentPos = GetComponent<Camera>().transform.position;
		GetComponent<Camera>().orthographicSize = zoomPresetValues[0];
		CalculateScrollLimits ();
		FixMainCameraPosition(pos);
		
		float newSize = GetComponent<Camera>().orthographicSize;
		Vector3 newPos = GetComponent<Camera>().transform.position;
		
		GetComponent<Camera>().orthographicSize = currentSize;
		GetComponent<Camera>().transform.position = currentPos;
		
		iTween.MoveTo(gameObject, iTween.Hash("position", newPos, "time", 3f));
		// Each step calls ZoomCamera, which recalculates the limits left over from the trial run
		// above.
		iTween.ValueTo(gameObject, iTween.Hash("from", currentSize, "to", newSize, "time", 3f, "onUpdate", "ZoomCamera"));

		// 3.5 s matches the 3 s tween plus the 0.5 s delay before the lock is released.
		WindowsController.Instance.BlockForSeconds (3.5f);
		
		// Cinema mode and moovingToTurtle are reset after the tween, whether or not onFinish is
		// given.
		{
			Timer.Delay(3f, () => 
			           {
				onFinish.Fire();
				Timer.Delay(0.5f, () =>
				{
					SceneControl.Instance.mainUIController.CinemaMode(false);
					moovingToTurtle = false;
				});
			});
		}
    }

	public void CalculateScrollLimits()
	{
		// Half the view width and height: the camera centre stays this far inside the bounds.
		// Example: bounds x from -10 to 10, size 3 and aspect 2 give a centre range of -4 to 4.
		float horizontalMin = GetComponent<Camera>().orthographicSize * GetComponent<Camera>().aspect;
        float verticalMin = GetComponent<Camera>().orthographicSize;
        
        Bounds boundsWorld = mGameWorldBoundsCollider.bounds;  
        
        rectScrollLimit = new Rect(boundsWorld.min.x + horizontalMin,
                                   boundsWorld.max.y - verticalMin,
                                   boundsWorld.max.x - horizontalMin,
                                   boundsWorld.min.y + verticalMin);
    }

	private void FixMainCameraPosition(Vector3 position)
    {
		float height = GetComponent<Camera>().orthographicSize * 2;
		float width = GetComponent<Camera>().orthographicSize * 2 * GetComponent<Camera>().aspect;
		// An oversized view is cut so its more oversized direction fits exactly. Example: a 30 by
		// 20 world with size 12 and aspect 1.5 gives a 36 by 24 view. Both ratios are 1.2, so the
		// width branch sets size 30 / 1.5 / 2 = 10.
		if (height > gameHeight || width > gameWidth) {
			if ((height / gameHeight) > (width / gameWidth)) {
				GetComponent<Camera>().orthographicSize = Mathf.Min (gameHeight, height) / 2;
			} else {
				GetComponent<Camera>().orthographicSize = Mathf.Min (width, gameWidth) / GetComponent<Camera>().aspect / 2;
			}
            CalculateScrollLimits();
		}

        transform.localPosition = CorrectCameraPositionWithLimits(position);
    }

	private Vector3 CorrectCameraPositionWithLimits(Vector3 position)
    {
        // If a range is inverted, Max lets the lower bound win. The current z is kept.
        return new Vector3(Mathf.Max(rectScrollLimit.x, Mathf.Min(position.x, rectScrollLimit.width)),
                           Mathf.Max(rectScrollLimit.height, Mathf.Min(position.y, rectScrollLimit.y)),
                           transform.localPosition.z);
    }
    
	private Vector3 CorrectCameraPositionWithLimits(Vector3 position, float size)
    {
        // Limits are computed for the given size without touching rectScrollLimit, so
        // MoveAndZoom's destination fits the size the camera ends at.
        float horizontalMin = size * GetComponent<Camera>().aspect;
        float verticalMin = size;
        
        Bounds boundsWorld = mGameWorldBoundsCollider.bounds;  
        
        var fakeLimits = new Rect(boundsWorld.min.x + horizontalMin,
                                   boundsWorld.max.y - verticalMin,
                                   boundsWorld.max.x - horizontalMin,
                                   boundsWorld.min.y + verticalMin);
        
        return new Vector3(Mathf.Max(fakeLimits.x, Mathf.Min(position.x, fakeLimits.width)),
                           Mathf.Max(fakeLimits.height, Mathf.Min(position.y, fakeLimits.y)),
                           transform.localPosition.z);
    }

    public void OnGamePlayStarted()
    {
        Vector2 offset = initialPosition;
        // Move and zoom use different tween types, so moving to the start and zooming to the
        // second-widest preset run together.
        Move(offset);

        if (zoomPresetValues.Count > 1)
        {
            Zoom(zoomPresetValues[zoomPresetValues.Count - 2]);
        }
    }

	public void MoveAndZoom(Vector3 newPos, float size)
	{
		MoveAndZoom(newPos, size, moveDuration);
	}
	
	public void MoveAndZoom(Vector3 newPos, float size, float duration, iTween.EaseType easeType = iTween.EaseType.easeInOutSine)
	{
		if (moovingToTurtle) return;
		StopMoveRoutine();
		iTween.Stop(gameObject, "mov");
		iTween.Stop(gameObject, "val");
		Vector3 pos = CorrectCameraPositionWithLimits(newPos, size);
		
		if (duration > 0)
		{
			iTween.MoveTo(gameObject, iTween.Hash("position", pos, "time", duration, "isLocal", true,
			                                      "oncomplete", "MoveCamera", "oncompleteparams", pos, 
			                                      "easeType", easeType));
			iTween.ValueTo(gameObject, iTween.Hash("from", GetComponent<Camera>().orthographicSize, "to", size, "time", duration, 
			                                       "onUpdate", "ZoomCamera", "easeType", iTween.EaseType.easeOutSine));
		}
		else
		{
			MoveCamera (pos);
			// ZoomCamera runs after the move and re-clamps the position for the new size.
			ZoomCamera (size);
		}
	}
}
