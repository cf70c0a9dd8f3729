/*
 * Drives a login screen for the Kakao service. If a session already exists it moves straight on to
 * the next scene. Otherwise it picks a Korean or English login button from the system language,
 * wires the button handlers and waits for the player. A login press calls KakaoAPI.LogIn;
 * OnLogined then fetches the user info and lets CheckLocalSave decide between continuing to the
 * comic or loading scene and logging out to show the button again. The terms view loads a local
 * HTML page into a UniWebView and shows or hides it by _isWebViewOn, a flag OnApplicationPause
 * also reads, while a separate withdrawal panel keeps a caller's answer callback in OnAnswer until
 * confirm or cancel fires it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityKakaoPluginNS;

public class SceneKakaoLogin : MonoBehaviour
{
	public Transform			backSprite = null;
	public tk2dSprite 			frontDecor = null;
	public GameObject			kakaoTerms = null;
	public Renderer				webView = null;
	public SpriteButton			agreeTermsButton = null;
	private SpriteButton		loginButton = null;
	public SpriteButton			loginButtonEn = null;
	public SpriteButton			loginButtonKo = null;
	public GameObject			loading = null;
	public tk2dTextMesh 		textNoInternet = null;
	public GameObject 			deregisterWithdrawQuestion = null;

	private GUIWndSettings.WebViewHelper		webViewHelper = null;
	private bool								_isWebViewOn;
	private Action<bool>						OnAnswer;

	#region UnityEvents
	private void Awake()
	{
		if (KakaoAPI.IsLoggedIn)
		{
			ContinueLoading();
		}
		else
		{
			string langCode;
			// A language code that is missing or is anything other than "ko" falls back to "en",
			// so only Korean gets its own button; a German device, for example, shows
			// loginButtonEn.
			if (!Localize.LanguageCodes.TryGetValue(Localize.GetSystemLanguage("English"), out langCode) || langCode != "ko")
				langCode = "en";

			loginButtonKo.gameObject.SetActive(langCode == "ko");
			loginButtonEn.gameObject.SetActive(langCode != "ko");
			// loginButton must be chosen before the handlers are attached and before ShowWebView
			// runs, because ShowWebView toggles it.
			loginButton = (langCode == "ko") ? loginButtonKo : loginButtonEn;

			// fix screen for iPhoneX
			SceneLoading.FixTextureScale(backSprite, frontDecor);

			agreeTermsButton.onRelease += agreeTermsButton_onRelease;
			loginButton.onRelease += loginButton_onRelease;
			// Invoking the agree handler directly hides the terms view and destroys kakaoTerms, so
			// this path skips the terms step and leaves the login button as the active control.
			agreeTermsButton_onRelease();
			loading.SetActive(false);
			deregisterWithdrawQuestion.SetActive(false);
		}
	}
	#endregion

	#region online check
	private IEnumerator InternetChecking()
	{
		// Polls every half second while the device has no network, keeping the no-internet text
		// on; once the network is reachable it hides the text and shows the terms view.
		while (Application.internetReachability == NetworkReachability.NotReachable)
		{
			textNoInternet.gameObject.SetActive(true);
			yield return new WaitForSeconds(0.5f);
		}
		textNoInternet.gameObject.SetActive(false);
		ShowWebView(true);
	}
	#endregion

	#region WebView
	private void ShowWebView(bool show)
	{
		if (webView == null)
			return;

		// WebViewRoutine and OnApplicationPause both read this flag to choose between Show and
		// Hide.
		_isWebViewOn = show;
		kakaoTerms.SetActive(show);
		loginButton.gameObject.SetActive(!show);

		StartCoroutine(WebViewRoutine());
	}

	private IEnumerator WebViewRoutine()
	{
		// webViewHelper is assigned before the file read yields, so a call that starts during the
		// read skips setup and goes straight to Show or Hide.
		if (webViewHelper == null)
		{
			webViewHelper = new GUIWndSettings.WebViewHelper(webView.gameObject, GetComponent<Camera>(), true);

			string langCode;
			if (!Localize.LanguageCodes.TryGetValue(Localize.GetSystemLanguage("English"), out langCode) || langCode != "ko")
				langCode = "en";

			// The page comes from streaming assets, for example Terms_ko.htm for Korean, and is
			// loaded with a base URL for its language.
			string filePath = Application.streamingAssetsPath + string.Format("/kakao/Terms_{0}.htm", langCode);
			WWW file = new WWW(filePath);
			yield return file;
			string htmlString = file.text;						
			webViewHelper.uniWebView.backButtonEnable = false;
			webViewHelper.uniWebView.OnLoadComplete += uniWebView_OnLoadComplete;
			webViewHelper.uniWebView.LoadHTMLString(htmlString, String.Format("http://www.kakao.com/{0}/terms", langCode));
		}

		if (_isWebViewOn)
		{
			webViewHelper.uniWebView.Show();
		}
		else
		{
			webViewHelper.uniWebView.Hide();
		}
	}

	private void uniWebView_OnLoadComplete(UniWebView webView, bool success, string errorMessage)
	{
		ALNOMEX.Log.Write("SceneKakaoLogin", "uniWebView_OnLoadComplete success={0} message='{1}'", success, errorMessage);
		// The agree button appears once loading completes, whatever the success flag says.
		agreeTermsButton.gameObject.SetActive(true);
	}
	#endregion

	#region Buttons
	private void agreeTermsButton_onRelease()
	{
		ShowWebView(false);
		Destroy(kakaoTerms);
	}

	private void loginButton_onRelease()
	{
		// The button is hidden and the spinner shown while the request runs; the failure callback
		// reverses both so the player can try again.
		loginButton.gameObject.SetActive(false);
		loading.SetActive(true);

		ALNOMEX.Log.Write("SceneKakaoLogin", "loginButton_onRelease");
		KakaoAPI.LogIn(
			OnLogined,
			message =>
			{
				loginButton.gameObject.SetActive(true);
				loading.SetActive(false);
				ALNOMEX.Log.Write("SceneKakaoLogin", "KakaoAPI.LogIn FAILED with messag: " + message);
			});
	}

	private void OnLogined()
	{
		KakaoAPI.GetUserInfo(
			info =>
			{
				CheckLocalSave(info, this, userGot =>
				{
					if (userGot)
					{
						ContinueLoading();
					}
					else
					{
						KakaoAPI.LogOut(() =>
						{
							loginButton.gameObject.SetActive(true);
							loading.SetActive(false);
						});
					}
				});
			},
			message =>
			{
				ALNOMEX.Log.Write("SceneKakaoLogin", "KakaoAPI.GetUserInfo FAILED with messag: " + message);
				// A failed user-info fetch logs out before restoring the button, so the next
				// attempt starts without a session.
				KakaoAPI.LogOut(() =>
				{
					loginButton.gameObject.SetActive(true);
					loading.SetActive(false);
				});
			});
	}

	private void ContinueLoading()
	{
		ALNOMEX.Log.Write("SceneKakaoLogin", "ContinueLoading");
		// A first run goes to the comic unless it was skipped at start-up; otherwise it goes
		// directly to Loading.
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

	/// <summary>
	/// Reports true at once, so a successful user-info fetch in OnLogined always leads to
	/// ContinueLoading.
	/// </summary>
	private static void CheckLocalSave(KakaoUser info, SceneKakaoLogin instance, Action<bool> onComplete = null)
	{
		onComplete.Fire(true);
	}
	#endregion

	#region Application Callbacks
	private void OnApplicationPause(bool pause)
	{
		// Only a visible terms view is hidden on pause and shown again on resume; a hidden one
		// stays hidden.
		if (_isWebViewOn)
		{
			if (pause)
			{
				webViewHelper.uniWebView.Hide();
			}
			else
			{
				webViewHelper.uniWebView.Show();
			}
		}
	}
	#endregion
	#region Deregistration/withdrawal
	public void AskWithdrowDeregistration(Action<bool> onAnswer)
	{
		// 회원탈퇴는 철회, 회원정보 변경 시와 달리, 사용자 동의가 필수 사항 입니다.
		loading.SetActive(false);
		deregisterWithdrawQuestion.SetActive(true);

		// Only the latest callback is kept; a second call replaces the first.
		OnAnswer = onAnswer;
	}

	void WithdrowDeregistrationConfirm()
	{
		// Both answer handlers fire the stored callback, bring back the spinner and hide the
		// question panel; they differ only in the bool they pass.
		OnAnswer.Fire(true);
		loading.SetActive(true);
		deregisterWithdrawQuestion.SetActive(false);
	}

	void WithdrowDeregistrationCancel()
	{
		OnAnswer.Fire(false);
		loading.SetActive(true);
		deregisterWithdrawQuestion.SetActive(false);
	}
	#endregion
}
