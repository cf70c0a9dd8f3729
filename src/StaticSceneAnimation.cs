/*
 * Handles the static splash scene. Once the level has been loaded for a second, any touch or left
 * mouse press moves on to the comic or the loading scene. TryShowNotificationConfirmation is a
 * static gate: it opens the notification dialog when one is needed and runs the given action when
 * that window closes, or runs it at once otherwise. checkKakaoLoggedIn initialises the Kakao
 * plugin and reports the login state.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityKakaoPluginNS;

public class StaticSceneAnimation: MonoBehaviour
{	
	private void Start()
	{
	}
	
	private void Update()
	{
		// Update runs every frame, so a held touch calls loadNext on each frame until the scene
		// changes.
		if (Time.timeSinceLevelLoad > 1.0)
		{
			if ((Input.touches.Length > 0) || (Input.GetMouseButton(0)))
			{
				loadNext();
			}
		}
	}

	public static void TryShowNotificationConfirmation(Action onComplete)
	{
		ALNOMEX.Log.Write("TryShowNotificationConfirmation", "GUIWndNotificationConfirmation.needShow=" + GUIWndNotificationConfirmation.needShow);
		GUIWndNotificationConfirmation.LogPlayerPrefs();

        if(GUIWndNotificationConfirmation.needShow)
        {
			GameObject dlg = WindowsController.InstantiateWindowPrefab(Prefabs.wndGetNotificationDlg);
			// If the window cannot be created the action still runs, so the caller's flow is not
			// left waiting.
			if (dlg == null)
			{
				onComplete.Fire();
				return;
			}
			GUIWindow control = dlg.GetComponent<GUIWindow>();
			control.transform.position = Vector3.zero;
			// onComplete runs when the window closes, not when it opens.
			control.OnWindowClosed += (GUIWindow wnd) =>
			{
				ALNOMEX.Log.Write("TryShowNotificationConfirmation", "wndGetNotificationDlg closed");
				GUIWndNotificationConfirmation.LogPlayerPrefs();
				onComplete.Fire();
			};
        }
        else
        {
			onComplete.Fire();
        }
    }
	
	public void loadNext()
	{
		loadNextInternal();
	}

	private void loadNextInternal()
	{
        CrossfadeEffect.StartEffect(0.3f, null);

		if (!GameInfo.ComixViewed && !SceneLogicStartScene.comixSkipped)
		{
			Analytics.ComixStart("comix2");
			SceneManager.LoadScene("comix2");
		}
		else
		{
			SceneManager.LoadScene("Loading");
		}
	}

	private void checkKakaoLoggedIn(Action<bool> onComplete)
	{
		ALNOMEX.Log.Write("StaticSceneAnimation", "checkKakaoLoggedIn");
		KakaoAPI.Init(initOk =>
			{
				ALNOMEX.Log.Write("StaticSceneAnimation", "checkKakaoLoggedIn KakaoAPI.Init " + initOk);
				// When init fails, onComplete is never called, so the caller gets no answer.
				if (!initOk)
				{
					ALNOMEX.Log.Error("KakaoAPI.Init FAILED. Execution terminated");
					return;
				}

				ALNOMEX.Log.Write("StaticSceneAnimation", "checkKakaoLoggedIn KakaoAPI.IsLoggedIn = " + KakaoAPI.IsLoggedIn);
				onComplete(KakaoAPI.IsLoggedIn);
			});
	}
}
