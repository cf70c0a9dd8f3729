/*
 * Boots the game from the first scene. Awake initialises core services and data before scene
 * events begin. Start then sets up analytics, picks the tk2d sprite platform from the screen size,
 * queues early asset bundles and, once an optional notification-permission dialog is done, calls
 * DoLoadNormal. DoLoadNormal fades and loads either the first comic or the static loading scene,
 * depending on whether the comic has been viewed or skipped. WaitTouchRoutine offers a fast path
 * straight to GameScene.
 */
using System;
using System.Collections;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

using ALNOMEX;
using dlc;

public sealed class SceneLogicStartScene: MonoBehaviour
{
	#region UnityEvents
	private void Awake()
	{
        AssembliesReloadBug.Fix();
		CoreTime.Init();
        StartupLogger.Init();
		LogMonitor.Init();
		var needCovertDataFormact = true;
		if (needCovertDataFormact)
		{
			DataVault.ConvertToTree();
		}

		Time.timeScale = 1;

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
		GameInfo.Initialize();

		SceneControl.InitBeforeSceneEvents();

        LocalNotificationSheduler.Init();

        new DeepLinkSource("deepLinkList").GetLinks();
	}
    public static bool comixSkipped{ get; private set; }

	private DateTime dtStart;
	private bool bStartFast = false;
	private bool bStartCalled = false;
	
	private IEnumerator WaitTouchRoutine()
	{
		dtStart = DateTime.Now;
		// Loops until at least a second has passed and Start has run. touchesCount adds up active
		// touches across all frames, so four touch-frames in total are enough for the fast path,
		// not four fingers at once.
		while ((DateTime.Now - dtStart).TotalMilliseconds < 1000 || !bStartCalled)
		{
			yield return new WaitForEndOfFrame();
			
			foreach (Touch t in Input.touches)
			{
				if ((t.phase != TouchPhase.Canceled) && (t.phase != TouchPhase.Ended))
				{
					touchesCount ++;
				}
			}
			
			if (touchesCount >= 4)
			{
				bStartFast = true;
			}
		}
		
		if (bStartFast)
		{
			// The fast path loads GameScene directly, skipping the comic and the loading screens.
			SceneManager.LoadScene("GameScene");
		}
		else
		{
			DoLoadNormal();
		}
	}
	
	private int touchesCount = 0;

	private void DoLoadNormal()
	{
		CrossfadeEffect.StartEffect(0.3f, null);

		ALNOMEX.Log.Trace("comix viewed = " + GameInfo.ComixViewed);
		if (!GameInfo.ComixViewed && !comixSkipped)
		{
			Analytics.ComixStart("comix");
			SceneManager.LoadScene("comix");
		}
		else
		{
			SceneManager.LoadScene("Loding_static");
		}
	}

	private void Start()
	{
		ALNOMEX.Log.Write("Info", "Screen.dpi=" + Screen.dpi);
		bStartCalled = true;
		ALNOMEX.Log.Write("SceneLogicStartScene", "WebGLPlugin.Init()");
		WebGLPlugin.Init();
		ABTester.Initialize();

		GoogleAnalytics.StartNewSession();
		GameInfo.Initialize();

		string tk2dOverrideName = MacroClass.tk2dSystemOverridePlatform;
		if(!String.IsNullOrEmpty(tk2dOverrideName))
		{
			tk2dSystem.CurrentPlatform = tk2dOverrideName;
		}
		else
		{
			// Screens whose longer side is at least 1600 pixels use the 2x sprites; 1920x1080
			// gives 2x and 1280x720 gives 1x. A non-empty override name takes precedence over
			// this.
			int size = Math.Max(Screen.width, Screen.height);
			if (size >= 1600)
			{
				tk2dSystem.CurrentPlatform = "2x";
			}
			else
			{
				tk2dSystem.CurrentPlatform = "1x";
			}
		}

		// The atlas name depends on the platform just chosen, so that choice has to come first.
		string ufoAtlasName = tk2dABSpriteCollectionData.ToCurrentPlatformSpecificName("ufo");
        ABManager.PendPreloadBundles(new string[] { "comix", "locale", ufoAtlasName });

        if(!GameInfo.ComixViewed)
        {
            // In either case the next scene loads only after the notification dialog has closed or
            // was not needed.
            StaticSceneAnimation.TryShowNotificationConfirmation(new Action(() => 
            { 
                DoLoadNormal();
            }));
        }
        else
        {
            StaticSceneAnimation.TryShowNotificationConfirmation(new Action(() =>
            {
                DoLoadNormal();
            }));
        }

        Localize.UpdateFromABManager();
    }
	#endregion
}
