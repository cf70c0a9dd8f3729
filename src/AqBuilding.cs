/*
 * Drives one building's visuals in the scene. It sets Animator parameters through hashed ids built
 * once in the static constructor. After each change it wakes the animator and starts a coroutine
 * that disables it again 1.5 s later if no layer is still transitioning or looping. Scaffolding
 * and protection states each create or remove a child object next to a placeholder, recreate the
 * Animator, then write the state as an integer parameter. It also forwards per-frame and periodic
 * build-progress updates to the legacy building object, and handles fitting into bounds, grayscale
 * materials, highlighting and the placement effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ALNOMEX;

public class AqBuilding : MonoBehaviour {

	#region Old Animator params management
	/// <summary>
	/// Values are indices into sAnimationIds and keys of sAnimParamToLayer, so their order must
	/// match the name arrays in the static constructor; BreakdownProtected maps to the parameter
	/// named "Protected".
	/// </summary>
	public enum AnimationParamsEnum : int {
		 Level = 0,
		 Production = 1,
		 BreakdownProtected = 2,
		 Flip = 3,
		 Scaffolding = 4,
	 }
	
	/// <summary>
	/// Pairs of an Animator parameter name and its hash; the hash starts as 0 and is filled in by
	/// InitAnimIds.
	/// </summary>
	private static KeyValuePair<string, int>[] sAnimationIds;
	private static KeyValuePair<string, int>[] sLayerIds;
	/// <summary>
	/// Maps each parameter to the hash of the layer at the same index of sLayerIds.
	/// </summary>
	private static Dictionary<AnimationParamsEnum, int> sAnimParamToLayer;

	protected enum LayerNamesEnum : int {
		Layer_Level = 0,
		Layer_Production = 1,
		Layer_scaffolding = 3,
		Layer_Flip = 2, // PURPOSFULLY SAME AS PROTECTION!
		Layer_Protected = 2,
	}
	
	/// <summary>
	/// The arrays must exist before InitAnimIds runs, since it rewrites their entries in place.
	/// </summary>
	static AqBuilding() {
		sAnimationIds = new KeyValuePair<string, int>[] {
			new KeyValuePair<string, int>("Level", 0),
			new KeyValuePair<string, int>("Production", 0),
			new KeyValuePair<string, int>("Protected", 0),
			new KeyValuePair<string, int>("Flip", 0),
			new KeyValuePair<string, int>("Scaffolding", 0),
		};

		sLayerIds = new KeyValuePair<string, int>[] {
			new KeyValuePair<string, int>("Layer_Level", 0),
			new KeyValuePair<string, int>("Layer_Production", 0),
			new KeyValuePair<string, int>("Layer_Protected", 0),
			new KeyValuePair<string, int>("Layer_Flip", 0),
			new KeyValuePair<string, int>("Layer_scaffolding", 0)
		};

		sAnimParamToLayer = new Dictionary<AnimationParamsEnum, int> {
			{ AnimationParamsEnum.Level,               0 },
			{ AnimationParamsEnum.Production,          0 },
			{ AnimationParamsEnum.BreakdownProtected,  0 },
			{ AnimationParamsEnum.Flip,                0 },
			{ AnimationParamsEnum.Scaffolding,         0 }
		};

		InitAnimIds();
	}

    #endregion


    /// <summary>
    /// Handle of the running sleep check, kept so a newer parameter change can restart it.
    /// </summary>
    Coroutine checkCanAsleepRoutine;
    WaitForSeconds sleepCheckDelay = new WaitForSeconds(1.5f);
    /// <summary>
    /// Cleared by the first sleep check that completes, the only time that check changes the
    /// culling mode.
    /// </summary>
    bool firstSpawn = true;
    const AnimatorCullingMode defaultMode = AnimatorCullingMode.AlwaysAnimate;

    #region Static methods & Members
	/// <summary>
	/// Replaces each zero hash with Animator.StringToHash of its name, and links enum value i to
	/// the layer at index i, e.g. Flip (3) to the hash of "Layer_Flip".
	/// </summary>
	private static void InitAnimIds() {
		for (int i = 0, iMax = sAnimationIds.Length; i < iMax; ++i) {
			sAnimationIds[i] = new KeyValuePair<string, int>(sAnimationIds[i].Key, Animator.StringToHash(sAnimationIds[i].Key));
		}

		for (int i = 0, iMax = sLayerIds.Length; i < iMax; ++i) {
			int layerHash = Animator.StringToHash(sLayerIds[i].Key);
			sLayerIds[i] = new KeyValuePair<string, int>(sLayerIds[i].Key, layerHash);
			sAnimParamToLayer[(AnimationParamsEnum)i] = layerHash;
		}
	}

	public void FixFlipAnimation() {
	    
		Animator anim = animatorBuilding;
		int layersCount = anim.layerCount;
		// Acts only when the controller has exactly one layer; if that layer is named Layer_Flip,
		// the animator is stopped and disabled.
		if (layersCount != 1) return;
		for (int layer = 0; layer < layersCount; layer++) {
			if (anim.GetLayerName(layer) != "Layer_Flip") continue;
			anim.Stop();
			anim.enabled = false;
		}
	}


	#endregion

	[SerializeField]
	protected Vector2dInt mSize = new Vector2dInt(1, 1);

    #region Animator Controls

	private void ActivateAnimatorWithParam() {
		// While the game is loading, the animator is neither enabled nor scheduled to sleep.
		if (AquapolisGameRules.isLoading) return;
		
		animatorBuilding.enabled = true;

		// Stopping the previous check restarts the 1.5 s countdown from the latest change.
		if (checkCanAsleepRoutine != null) {
			StopCoroutine(checkCanAsleepRoutine);
			checkCanAsleepRoutine = null;
		}

		checkCanAsleepRoutine = StartCoroutingChecked(CheckCanAsleep());
	}

    IEnumerator CheckCanAsleep()
    {
        // sleepCheckDelay is a cached WaitForSeconds, reused across runs to avoid allocating a new one each
        // time.
        yield return sleepCheckDelay;

        // A layer allows sleep only if no transition is in progress, its state does not loop and
        // every current clip has weight 1; e.g. a looping idle on any layer keeps the animator on.
        bool bCanSleep = true;

        Animator animator = animatorBuilding;
        int layersCount = animator.layerCount;
        for (int i = 0; i < layersCount; i++)
        {
            AnimatorTransitionInfo animInfo = animator.GetAnimatorTransitionInfo(i);
            AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(i);
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(i);
            // if have transition weight should not be 0
            bCanSleep &= Mathf.Abs(animInfo.normalizedTime) < Mathf.Epsilon;

            // if current animation is looped can't turned off
            bCanSleep &= !stateInfo.loop;

            // if every clip with weght 1 is end
            if (bCanSleep)
                for (int j = 0; j < clips.Length; j++)
                {
                    bCanSleep &= Mathf.Abs(clips[j].weight - 1) < Mathf.Epsilon;
                }

            // One failing layer is enough, so the remaining layers are skipped.
            if (!bCanSleep) break;
        }

        if (firstSpawn)
        {
            firstSpawn = false;
            animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
        }

        // When sleep is refused nothing schedules another check; the animator stays enabled until
        // a later call restarts the check.
        if (bCanSleep)
        {
            StopCoroutine(checkCanAsleepRoutine);
            animator.enabled = false;
        }
    }

    /// <summary>
    /// Wakes the animator for off-screen changes, restarts the sleep check, then writes the
    /// parameter by its hash.
    /// </summary>
    public void SetAnimatorParam(AnimationParamsEnum param, bool value) {
		AnimateWhenInvisible();
		ActivateAnimatorWithParam();
		animatorBuilding.SetBool(sAnimationIds[(int)param].Value, value);
	}
	
	public void SetAnimatorParam(AnimationParamsEnum param, int value) {
		AnimateWhenInvisible();

        ActivateAnimatorWithParam();
		animatorBuilding.SetInteger(sAnimationIds[(int)param].Value, value);
	}

	/// <summary>
	/// Applies the value at once: culling is forced to AlwaysAnimate for a manual 0.1 s Update,
	/// then the previous mode is put back. Unlike SetAnimatorParam it sets by name and starts no
	/// sleep check.
	/// </summary>
	public void SetAnimatorParamImmidiatly(AnimationParamsEnum param, int value) {
		var cullingMode = animatorBuilding.cullingMode;
		animatorBuilding.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		animatorBuilding.SetInteger(sAnimationIds[(int)param].Key, value);
		animatorBuilding.Update(0.1f);
		animatorBuilding.cullingMode = cullingMode;
	}

	public void SetAnimatorParamImmidiatly(AnimationParamsEnum param, bool value) {
		var cullingMode = animatorBuilding.cullingMode;
		animatorBuilding.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		animatorBuilding.SetBool(sAnimationIds[(int)param].Key, value);
		animatorBuilding.Update(0.1f);
		animatorBuilding.cullingMode = cullingMode;
	}

	Coroutine AnimatorOnRoutine;

	/// <summary>
	/// Enables the animator only long enough to store the value; no update runs before it is
	/// disabled again, and culling is left at BasedOnRenderers.
	/// </summary>
	public void SetAnimatorParamAndOff(AnimationParamsEnum param, bool value) {
		if (AnimatorOnRoutine != null) StopCoroutine(AnimatorOnRoutine);
		animatorBuilding.enabled = true;
		animatorBuilding.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		animatorBuilding.SetBool(sAnimationIds[(int)param].Key, value);
		animatorBuilding.cullingMode = AnimatorCullingMode.BasedOnRenderers;
		animatorBuilding.enabled = false;
	}

	public void SetAnimatorParamAndOff(AnimationParamsEnum param, int value) {
		if (AnimatorOnRoutine != null) StopCoroutine(AnimatorOnRoutine);
		animatorBuilding.enabled = true;
		animatorBuilding.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		animatorBuilding.SetInteger(sAnimationIds[(int)param].Key, value);
		animatorBuilding.cullingMode = AnimatorCullingMode.BasedOnRenderers;
		animatorBuilding.enabled = false;
	}

	/// <summary>
	/// Starts the one-frame AlwaysAnimate coroutine only when an Animator exists and
	/// AnimatorOnRoutine is null.
	/// </summary>
	public void AnimateWhenInvisible() {
        if (animatorBuilding && AnimatorOnRoutine == null) StartCoroutingChecked(animateWhenInvisible());
	}

	/// <summary>
	/// Unity cannot run a coroutine on an inactive GameObject, so in that case it runs on
	/// SceneControl.Instance instead.
	/// </summary>
	Coroutine StartCoroutingChecked(IEnumerator co) {
		MonoBehaviour mb = this;
		if (!gameObject.activeInHierarchy) mb = SceneControl.Instance;
		return mb.StartCoroutine(co);
	}

	IEnumerator animateWhenInvisible() {
		// Keeps the animator evaluating until the end of this frame even when the building is
		// off-screen, then restores the previous culling mode.
		var prev = animatorBuilding.cullingMode;
        animatorBuilding.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		yield return new WaitForEndOfFrame();
        animatorBuilding.cullingMode = prev;

		if (mLegacyBuildingRef != null) {
			mLegacyBuildingRef.UpdateBaloonPosition();
			// Reassigning Visible to its own value runs its setter again after the balloon
			// position is updated.
			mLegacyBuildingRef.Visible = mLegacyBuildingRef.Visible;
        }
        AnimatorOnRoutine = null;
	}

	/// <summary>
	/// Stops the pending sleep check so it cannot later override the state set here.
	/// </summary>
	public void SetAnimatorEnabled(bool enabled) {
		if (checkCanAsleepRoutine != null)
			StopCoroutine(checkCanAsleepRoutine);
		animatorBuilding.enabled = enabled;
	}

	/// <summary>
	/// Same wake-and-schedule steps as ActivateAnimatorWithParam, but without the loading check.
	/// </summary>
	public void ResetAnimator() {
		if (animatorBuilding) {
			animatorBuilding.enabled = true;
			if (checkCanAsleepRoutine != null)
			{
				StopCoroutine(checkCanAsleepRoutine);
				checkCanAsleepRoutine = null;
			}
			checkCanAsleepRoutine = StartCoroutingChecked(CheckCanAsleep());
		}
	}

	/// <summary>
	/// Replaces the Animator with a new one using the same controller. If the legacy building is
	/// not loaded yet, it waits one second once, without checking again.
	/// </summary>
	IEnumerator RebindAnimator() {
		if (mAnimator) {
			if (!(mLegacyBuildingRef as TileBuilding).loaded)
			{
				yield return new WaitForSeconds(1);
			}

			var go = mAnimator.gameObject;
			var controller = mAnimator.runtimeAnimatorController;

			// Destroy only takes effect at the end of the frame, so the new component is added
			// after that.
			Destroy(mAnimator);
			yield return new WaitForEndOfFrame();

			mAnimator = go.AddComponent<Animator>();
			mAnimator.runtimeAnimatorController = controller;

			// A fresh Animator starts from the controller's defaults, so Flip and, for buildings,
			// Level are written again and applied by a short manual Update; other parameters are
			// left to the caller.
			mAnimator.SetBool(sAnimationIds[(int)AnimationParamsEnum.Flip].Value, mLegacyBuildingRef.Rotated);
			if (mLegacyBuildingRef.BuildType == BuildingType.Building)
			{
				mAnimator.SetInteger(sAnimationIds[(int)AnimationParamsEnum.Level].Value, mLegacyBuildingRef.Level);
			}

			mAnimator.Update(0.01f);
		}
	}

	#endregion

	#region Scafolding object

	/// <summary>
	/// True when the controller has a layer named Layer_scaffolding; false without an animator.
	/// </summary>
	public bool NewScafolding
	{
		get 
		{
			if (animatorBuilding == null)
				return false;
			for (int i = 0; i < animatorBuilding.layerCount; i++)
			{
				if (animatorBuilding.GetLayerName(i) == "Layer_scaffolding")
					return true;
			}
			return false;
		}
	}

	[SerializeField] GameObject mScafoldingPlaceholder;
	[ExposedProperty]
	public GameObject ScafoldingPlaceholder
	{
		set {mScafoldingPlaceholder = value;}
		get {return mScafoldingPlaceholder;}
	}

	[SerializeField] GameObject mScafoldingPrefab;
	[ExposedProperty]
	public GameObject ScafoldingPrefab
	{
		set {mScafoldingPrefab = value;}
		get {return mScafoldingPrefab;}
	}

	GameObject scafoldingObject;

	/// <summary>
	/// Creates the scaffolding as a sibling of the placeholder with its local position and scale,
	/// or destroys it; the animator is rebuilt only when the object actually appears or disappears.
	/// Without both placeholder and prefab it does nothing.
	/// </summary>
	IEnumerator CheckScafoldingObject(bool active) {
		if (mScafoldingPlaceholder == null || mScafoldingPrefab == null)
			yield break;

		if (active && scafoldingObject == null) {
			scafoldingObject = Instantiate(mScafoldingPrefab);
			scafoldingObject.name = mScafoldingPrefab.name;
			scafoldingObject.transform.parent = mScafoldingPlaceholder.transform.parent;
			scafoldingObject.transform.localPosition = mScafoldingPlaceholder.transform.localPosition;
			scafoldingObject.transform.localScale = mScafoldingPlaceholder.transform.localScale;
			yield return RebindAnimator();
		} else if (!active && scafoldingObject != null) {
			Destroy(scafoldingObject);
			yield return RebindAnimator();
		}
	}

    public void SetScafoldingState(ScafoldingStates state)
    {
		StartCoroutine(SetScafoldingStateRoutine(state));
    }

	IEnumerator SetScafoldingStateRoutine(ScafoldingStates state) {
		// Every state except Opened keeps the scaffolding object; the integer is written after the
		// rebuild so the new Animator receives it, e.g. Ready gives Scaffolding = 3.
		yield return CheckScafoldingObject(state != ScafoldingStates.Opened);
		SetAnimatorParam(AnimationParamsEnum.Scaffolding, (int)state);
	}
	#endregion



	#region protect object

	[SerializeField] GameObject mProtectPlaceholder;

	[ExposedProperty]
	public GameObject ProtectPlaceholder
	{
		set { mProtectPlaceholder = value; }
		get { return mProtectPlaceholder; }
	}

	GameObject protectObject;

	IEnumerator CheckProtectionObject(bool active)
	{
		if (mProtectPlaceholder == null)
			yield break;

		if (active && protectObject == null)
		{
			// The prefab comes from AqBuildingsManager rather than from a field on this building.
			protectObject = Instantiate(AqBuildingsManager.Instance.productionProtectPrefab);
			protectObject.name = "AqBuildingsProtection";
			protectObject.transform.parent = mProtectPlaceholder.transform.parent;
			protectObject.transform.localPosition = mProtectPlaceholder.transform.localPosition;
			protectObject.transform.localScale = mProtectPlaceholder.transform.localScale;
			yield return RebindAnimator();
		}
		else if (!active && protectObject != null)
		{
			Destroy(protectObject);
			yield return RebindAnimator();
		}
	}

	public void SetProtectionState(ProtectionPhases phase)
	{
		StartCoroutine(SetProtectionStateRoutine(phase));
	}

	IEnumerator SetProtectionStateRoutine(ProtectionPhases phase)
	{
		// Any phase but off keeps the protection object; the phase is then written to the
		// Protected parameter.
		yield return CheckProtectionObject(phase != ProtectionPhases.off);
		SetAnimatorParam(AnimationParamsEnum.BreakdownProtected, (int)phase);
		
	}

	/// <summary>
	/// Seconds until turningOn becomes Active and turningOff becomes off in SwitchProtectionState.
	/// </summary>
	public const float PROTECTION_ACTIVATE_TIME = 3.99f;
	public const float PROTECTION_DISACTIVATE_TIME = 0.99f;

	public void SwitchProtectionState(System.Func<bool> active)
	{
		// The lambda returns true, without acting, while a window is busy or buildings are hidden.
		// Otherwise it reads the current phase from the Protected parameter, starts the needed
		// transition and returns false. E.g. phase Active with active() false gives turningOff now
		// and off after 0.99 s.
		Timer.WaitWhile(()=>
			{
				if (!WindowsController.Instance.isWindowsControllerFree() ||
				    SceneControl.Instance.mainUIController.isHidedBuildingsMode)
					return true;

				switch ((ProtectionPhases)animatorBuilding.GetInteger("Protected"))
				{
				case ProtectionPhases.turningOn:
				case ProtectionPhases.Active:
					if (!active())
					{
						SetProtectionState(ProtectionPhases.turningOff);
						Timer.Delay(PROTECTION_DISACTIVATE_TIME, () => { SetProtectionState(ProtectionPhases.off); });
					}
					break;

				case ProtectionPhases.off:
				case ProtectionPhases.turningOff:
					if (active())
					{
						SetProtectionState(ProtectionPhases.turningOn);
						Timer.Delay(PROTECTION_ACTIVATE_TIME, () => { SetProtectionState(ProtectionPhases.Active); });
					}
					break;
				}

				return false;
			}, 0f);
	}

	/// <summary>
	/// Stored as the integer Protected parameter, so these numbers must match the controller.
	/// </summary>
	public enum ProtectionPhases
	{
		off = 0,
		turningOn = 1,
		Active = 2,
		turningOff = 3,
	}


	#endregion

	/// <summary>
	/// Written as the integer Scaffolding parameter; Opened (0) is the only state without a
	/// scaffolding object.
	/// </summary>
	public enum ScafoldingStates
    {
        Opened = 0,
        Start = 1,
        Constructing = 2,
        Ready = 3,
        Opening = 4
    } 

    public void InitAfterSpawn( GameObject rootGameObject, AqBuildingRoot rootComponent ) {
		RootGameObject = rootGameObject;
		RootComponent = rootComponent;
	}

	[SerializeField] AqBuildingSharedData mSharedData;
	[ExposedProperty]
	public AqBuildingSharedData SharedData { get { return mSharedData; } }

	double mUpdateBuildProcessPrevTime;
	/// <summary>
	/// Runs UpdateBuildProcess at once and then every 0.2 s; the baseline time is set first so the
	/// first step's dt is near zero. Does nothing without a legacy building.
	/// </summary>
	public void StartUpdateBuildingProcess() {
		if (mLegacyBuildingRef != null) {
            mUpdateBuildProcessPrevTime = CoreTime.realtimeSinceStartupD;
			InvokeRepeating("UpdateBuildProcess", 0.0f, 0.2f);
		}
	}

	void UpdateBuildProcess() {
		var curTime = CoreTime.realtimeSinceStartupD;
		// Real elapsed time scaled by Time.timeScale: 0.2 s at scale 2 gives dt 0.4, and a paused
		// game (scale 0) gives 0.
		var dt = (float)(curTime - mUpdateBuildProcessPrevTime) * Time.timeScale;
		mLegacyBuildingRef.UpdateBuildProcess(dt);
		mUpdateBuildProcessPrevTime = curTime;
	}

	void Update() {
		if (mLegacyBuildingRef != null) {
			mLegacyBuildingRef.Update();
		}
	}

	public void EncapsulateInsideBounds(Bounds targetBounds, int level = 0) {
		var selfBounds = SharedData.VisualBounds[level];
		// Shrinks but never enlarges: e.g. own bounds 4×2 fitted into a 2×2 target gives min(0.5,
		// 1, 1) = 0.5.
		var factor = Mathf.Min(new float[] {
			targetBounds.size.x / selfBounds.size.x,
			targetBounds.size.y / selfBounds.size.y,
			1.0f
		});
		RootGameObject.transform.localScale = new Vector3(factor, factor, 1);
		// Offsets by the scaled bounds centre so that centre lands on the root's local origin; z
		// position becomes 0.
		RootGameObject.transform.localPosition = new Vector3(selfBounds.center.x * factor * -1, selfBounds.center.y * factor * -1);
	}

	public Bounds GetBounds()
    {
        return SharedData.VisualBounds[0];
    }

	bool mGrayscaleRendering = false;
	public bool GrayscaleRendering {
		get {
			return mGrayscaleRendering;
		}
		set {
			// Acts only on a change, swapping sprite materials and the shaders of mesh renderers
			// whose shader name contains "flag" or "flower" in any case; switching back works only
			// if the grayscale shader names contain those words too.
			if (mGrayscaleRendering != value) {
				mGrayscaleRendering = value;

                Material mat = (mGrayscaleRendering ? AqBuildingsManager.Instance.SpriteGrayscaleMaterial :
                                                      AqBuildingsManager.Instance.SpriteDefaultMaterial);
                Shader flagShader = (mGrayscaleRendering ? AqBuildingsManager.Instance.ShaderFlagGrayscale :
                                                           AqBuildingsManager.Instance.ShaderFlag);
                Shader flowerShader = (mGrayscaleRendering ? AqBuildingsManager.Instance.ShaderFlowerGrayscale :
                                                             AqBuildingsManager.Instance.ShaderFlower);

				foreach (Transform t in transform.AllSubTransforms(true)) {
					{
						var renderer = t.GetComponent<SpriteRenderer>();
						if (renderer != null) {
							renderer.material = mat;
						}
					}

					{
						var renderer = t.GetComponent<MeshRenderer>();
						if (renderer != null) {
							if (renderer.material.shader.name.ToLower().Contains("flag"))
							{
								renderer.material.shader = flagShader;
							}
                            if (renderer.material.shader.name.ToLower().Contains("flower"))
                            {
                                renderer.material.shader = flowerShader;
                            }
						}
					}
				}
			}
		}
	}

	void Awake() {
    }

	Animator mAnimator;
    
    public Animator animatorBuilding
    {
        get
        {
			// Unity's == treats a destroyed component as null, so after destruction the Animator
			// on this object is looked up again.
			if (mAnimator == null)
				mAnimator = gameObject.GetComponent<Animator>();
            return mAnimator;
        }
    }

    public GameObject RootGameObject { get; protected set; }
    public AqBuildingRoot RootComponent { get; protected set; }
	protected ITileBuilding mLegacyBuildingRef;

	public ITileBuilding LegacyBuildingRef { get { return mLegacyBuildingRef; } set {	mLegacyBuildingRef = value; } }

	[ExposedProperty]
	public Vector2dInt Size { get { return mSize; } set { mSize = value; }}

	/// <summary>
	/// Colors every sprite under this object's parent, siblings included, except objects named
	/// size_store; GetComponentsInChildren without arguments skips inactive ones.
	/// </summary>
	public void Highlight(bool highlight) {
		foreach (Transform t in transform.parent.GetComponentsInChildren<Transform>()) {
			SpriteRenderer renderer = t.GetComponent<SpriteRenderer>();
			if (renderer != null) {
				if (renderer.gameObject.name == "size_store") continue;
				renderer.color = highlight ? AqBuildingsManager.Instance.highliteColor : Color.white;
			}
		}
	}

	bool mFlip = false;

	public bool Flip 
	{
		set{
			// Also pushes the value to the animator through SetAnimatorParam, which wakes it.
			mFlip = value;
			SetAnimatorParam(AnimationParamsEnum.Flip, mFlip);
		}
		get{
			return mFlip;
		}
	}

	[SerializeField] Vector2 baloonOffset = new Vector2(0, 0.5f);
	public Vector2 BaloonOffset { get { return baloonOffset; } set { baloonOffset = value; } }

	// max layers
	public const int LAYERS_MAX = 5;
	// +z offset to draw on top at game screen
	public static float GetBuildingInspectorLayerZStep()
	{
		// One twentieth of the world z difference between map points (0,0) and (1,1).
		return (AqGameMap.GameMapToWorld(Vector2.one) - AqGameMap.GameMapToWorld(Vector2.zero)).z / 20f;
	}


	public void DropDown() {
		// The placement effect plays only for objects on the Default layer.
		if (gameObject.layer == LayerMask.NameToLayer("Default")) {
			var effect = EffectsManager.instance.StartEffect(EffectsManager.EffectTypes.BuildingPlaced) as ParticlesEffect;
			if (effect != null) {
				effect.transform.parent = transform;
				// Centre of the footprint: position (5,5) with size 2×3 gives map point (6, 6.5);
				// the effect scale is half the larger side, 1.5 here.
				var effectPos = AqGameMap.GameMapToWorld(mLegacyBuildingRef.Position + (Vector2)mSize / 2.0f);
				effectPos.z = transform.position.z;
				effect.transform.position = effectPos;
				var effectScale = Vector3.one * (Mathf.Max(mSize.x, mSize.y) * 0.5f);
				// Under a mirrored parent, the negative x scale cancels the mirror on the effect,
				// and the effect's local x is negated too.
				if (transform.lossyScale.x < 0) {
					effectScale.x = -effectScale.x;
					effectPos = effect.transform.localPosition;
					effectPos.x = -effectPos.x;
					effect.transform.localPosition = effectPos;
				}
				effect.transform.localScale = effectScale;
				effect.PlayEffect();
			}

		}
	}
}
