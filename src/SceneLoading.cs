/*
 * Runs the loading screen that brings in the main game scene. Awake records the static instance,
 * sets up services and starts AwakeRoutine, which refreshes asset bundles and then loads GameScene
 * additively. Progress goes through UpdatePercents on a 0–100 scale: the bundle refresh fills 0–5
 * and the scene load fills 5–15, and the bar width is a lerp between two fixed sizes. Each
 * progress change resets a 20-second watchdog in Update that logs a timeout if nothing moves, and
 * Disapear stops the watchdog and removes the screen's root after a crossfade. FixTextureScale is
 * also called by the login screen to stretch its background on wide displays.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.SceneManagement;

public class SceneLoading : MonoBehaviour
{
    public static SceneLoading instance = null;
    public GameObject rootGameObject; // reference to entire Root Title scene object
	public Transform backSprite = null;
	public tk2dSprite frontDecor = null;
	public tk2dSlicedSprite loadingBar;
	public tk2dTextMesh lblLoading;
	public tk2dTextMesh lblDebug;
    public GameObject  goProgressBar;
    public GameObject  goHint;
	public GameObject forKakao;

	private const float barMinDimensionX = 52;
	private const float barMaxDimensionX = 515;
    private const float DISAPEAR_TIME = 1.0f;
	
	#region UnityEvents
	private void Awake()
	{
		// The static instance lets other code reach this screen; a later instance replaces it.
		instance = this;

		WebGLPlugin.Init();
		ABTester.Initialize();
		Application.backgroundLoadingPriority = ThreadPriority.High;
		GoogleAnalytics.ChangeScreen("Загрузка");
		if (!GameInfo.ComixViewed) 
		{
			Analytics.TutorialStep(15);
		}
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// percents starts at -1, so this first call with 0 passes the change check and sets the
		// bar to its minimum width.
		UpdatePercents(0);

        LowMemoryLogic.StartLoading();
        StartCoroutine(AwakeRoutine());

		forKakao.SetActive(false);
	}

	public void SetText(string text)
	{
		if (rootGameObject == null)
		{
			return;
		}

		// includeInactive is not passed, so only active LocalizedTextWithFilter children under the
		// root get the text.
		LocalizedTextWithFilter[] locTexts = rootGameObject.GetComponentsInChildren<LocalizedTextWithFilter>();
		foreach (LocalizedTextWithFilter t in locTexts)
		{
			t.SetText(text);
		}
	}
	
	private IEnumerator AwakeRoutine()
	{
		// fix screen for iPhoneX
		FixTextureScale(backSprite, frontDecor);

		GameInfo.Initialize();

		int contentVersion = GameInfo.AppContentVersion;
		// Download asset versions Start the download of asset bundles ahead of time
		ALNOMEX.Log.Trace("[SceneLoading] StartCoroutine(ALNOMEX.AssetBundleLoader.RefreshAssets");
		// The refresh must finish before the scene load begins, because both feed UpdatePercents
		// and the scene load starts at 5.
		yield return StartCoroutine(ALNOMEX.AssetBundleLoader.RefreshAssets(text => ALNOMEX.Log.Trace(text), assetBundlemanager_OnProgress, contentVersion));
		
		ALNOMEX.Log.Trace("[SceneLoading] LoadGameScene()");
		yield return StartCoroutine(LoadGameScene());
	}
	
    void assetBundlemanager_OnProgress(double total, double current)
	{
		// Maps bundle progress onto 0–5, adding 1 on both sides so a zero total cannot divide by
		// zero; for example, total 9 and current 4 give 5/10*5 = 2.5.
		double percentF = ((current + 1) / (total + 1)) * 5;
        UpdatePercents((float)percentF);
	}

    IEnumerator LoadGameScene()
	{
        ALNOMEX.Log.Trace("[SceneLoading] LoadGameScene");
        UpdatePercents(5);
       
       	Utilities.setText(lblDebug, "Loading Scene");
		ALNOMEX.Log.Trace("Load GameScene: Start.");
        // Additive mode keeps this loading scene alive beside GameScene until Disapear removes its
        // root.
        AsyncOperation sceneLoad = SceneManager.LoadSceneAsync("GameScene", LoadSceneMode.Additive);

		var sw = new Stopwatch();
		sw.Start();
		const double timeout = 10;
		bool timeoutReport = true;

		double lastProgress = -1;
		string extra = string.Empty;

        yield return new WaitForEndOfFrame();
		while (!sceneLoad.isDone)
		{
            // Scene progress from 0 to 1 becomes 5 to 15; a progress of 0.5, for example, shows
            // 10.
            UpdatePercents(5 + sceneLoad.progress * 10);

			if (lastProgress != sceneLoad.progress)
			{
				lastProgress = sceneLoad.progress;
				ALNOMEX.Log.Trace("Load GameScene: {0}%", (sceneLoad.progress * 100));
			}

            yield return new WaitForEndOfFrame();
			// After 10 seconds the loop logs a timeout, allows activation and breaks out, leaving
			// the wait below to finish the load.
			if (timeoutReport)
			{
				if (sw.Elapsed.TotalSeconds > timeout)
				{
                    ALNOMEX.StartupLogger.Log("gameSceneTimeout");
					timeoutReport = true;
					ALNOMEX.Log.Warning("Load GameScene: Timeout!");
					sceneLoad.allowSceneActivation = true;
					extra = " With timeout.";
					break;
				}
			}
		}

		// If the loop ended early, activation is allowed and the operation itself is awaited until
		// it completes.
		if (!sceneLoad.isDone)
		{
			ALNOMEX.Log.Trace("Load GameScene: Extra wait!");
			sceneLoad.allowSceneActivation = true;
			yield return sceneLoad;
		}

		ALNOMEX.Log.Trace("Load GameScene: Done!" + extra);
        UpdatePercents(15);

        yield return new WaitForEndOfFrame();
	}

	private void TraceLoading(int percent)
	{
		ALNOMEX.Log.Write("LOADING", "{0}%", percent);
	}

	private float percents = -1.0f;
	public void UpdatePercents(float Percents)
	{
		if (percents != Percents)
		{
			TraceLoading((int) percents);

			// The bar only moves forward; a lower value still resets the watchdog but leaves the
			// bar and the label unchanged.
			if (Percents > percents)
			{                
				percents = Percents;

				// The width is lerped from 52 to 515; 15%, for example, gives 52 + 0.15*463 ≈
				// 121.45.
				loadingBar.dimensions = new Vector2(Mathf.Lerp(barMinDimensionX, barMaxDimensionX, percents / 100f), loadingBar.dimensions.y);

				// P0 formats the fraction as a whole percentage, so 0.15 shows as 15 percent.
				lblLoading.text = Localize.Text("LOADING...") + " " + (Percents / 100f).ToString("P0");
			}
            mWaitTimeout = 20;
		}
	}

	public static void FixTextureScale(Transform backSprite, tk2dSprite frontDecor)
	{
		float screenMax = Mathf.Max(Screen.width, Screen.height);
		float screenMin = Mathf.Min(Screen.width, Screen.height);
		float screenRatio = screenMax/screenMin;
		
		// The scale is the screen's long-to-short ratio relative to 4:3; a 2436x1125 screen, for
		// example, gives 2.165/1.333 ≈ 1.62.
		float scaleFactor = screenRatio/((float)4/3);
		float scale = scaleFactor;

		backSprite.localScale = new Vector3(scaleFactor, scale, scale);

		// The decor's rendered height is measured before and after rescaling, and the decor is
		// then moved along y by half the change.
		float frontDecorHeight = frontDecor.GetComponent<Renderer>().bounds.size.y;
		frontDecor.scale = new Vector3(frontDecor.scale.x * scaleFactor, frontDecor.scale.y * scale, 1.0f);
		float frontDecorHeight1 = frontDecor.GetComponent<Renderer>().bounds.size.y;
		
		frontDecor.transform.Translate(0, (frontDecorHeight1 - frontDecorHeight)/2, 0);
	}

    /// <summary>
    /// Counts down in Update while mOverralTimeoutFlag is set; UpdatePercents refills it to 20 on
    /// each change.
    /// </summary>
    private float mWaitTimeout = 20;
    private bool mOverralTimeoutFlag = true;
    private void Update()
    {
        if (mOverralTimeoutFlag)
        {
            mWaitTimeout -= Time.deltaTime;

            // The warning is logged once, because clearing the flag stops the countdown for good.
            if (mWaitTimeout < 0)
            {
                mOverralTimeoutFlag = false;
                ALNOMEX.Log.Warning("Load screen timeout!");
                ALNOMEX.StartupLogger.Log("loadScreenTimeout");
            }
        }
    }

    public void Disapear()
    {
        mOverralTimeoutFlag = false;

        CrossfadeEffect.StartEffect(SceneLoading.DISAPEAR_TIME, () =>
        {
            // The callback can run after this object is gone, so both it and the root are checked
            // before the root is destroyed and unused assets are unloaded.
            if (this != null && rootGameObject != null)
            {
                GameObject.Destroy(rootGameObject); 
                rootGameObject = null;

                Resources.UnloadUnusedAssets();
            }
        });
    }
	#endregion
}
