/*
 * Logs in to Facebook by opening a browser page and polling the backend for the resulting token.
 * Login stores the caller's callback and callback ID on one persistent component; a token saved in
 * PlayerPrefs is tried first, otherwise LoginCoroutine polls user.getFbToken every five seconds
 * until a token or an error arrives. LoginWithPermissions checks the token against the Graph API,
 * gathers granted and declined permissions and hands the SDK a login result through the stored
 * callback. Graph failures go out through SendErrorResult and clear the saved token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ALNOMEX;
using UnityEngine;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using Debug = UnityEngine.Debug;
using MiniJSON;

public class FBWebLogin : MonoBehaviour
{
	private string REDIRECT_URL
	{
		get
		{
			// Debug builds open the debug login page, release builds the release one.
			if (Debug.isDebugBuild)
				return GameInfo.FB_BROWSER_LOGIN_DEBUG;
			return GameInfo.FB_BROWSER_LOGIN_RELEASE;
		}
	}

	public static string token{get;private set;}

	static FBWebLogin _instance;
	public static FBWebLogin Instance
	{
		get
		{
			// Created on first access on the persistent game object and reused afterwards.
			if (_instance == null)
				_instance = PersistentGameObject.GetOrAddComponent<FBWebLogin>();
			return _instance;
		}
	}

	const string OSX_FB_LOGINED_KEY = "OSX_FB_logined";
	public static bool isLogined
	{
		get
		{
			// Stored in PlayerPrefs as 1 or 0; a missing key reads as not logged in.
			return PlayerPrefs.GetInt(OSX_FB_LOGINED_KEY, 0) == 1 ? true : false;
		}

		set
		{
			PlayerPrefs.SetInt(OSX_FB_LOGINED_KEY, value ? 1 : 0);
		}
	}

	internal static void Login(Facebook.Unity.Utilities.Callback<Facebook.Unity.ResultContainer> callback, string callbackId, IEnumerable<string> perms)
	{
		Instance.LoginInternal(callback, callbackId, perms);
	}

	private string GetLoginURL(string uid)
	{
		return REDIRECT_URL + "?uid=" + uid;
	}

	public static void LogOut()
	{
		// Clears the flag, the in-memory token and the saved token, so the next login opens the
		// browser.
		isLogined = false;
		token = string.Empty;
		PlayerPrefs.SetString(TOKEN_KEY, string.Empty);
	}

	string callbackId;
	private void LoginInternal(Facebook.Unity.Utilities.Callback<Facebook.Unity.ResultContainer> callback, string callbackId, IEnumerable<string> perms)
	{
		Callback = callback;
		this.callbackId = callbackId;
		var uid = GameInfo.UserId;
		// Without a user ID nothing is requested and the callback is never called.
		if (uid != null)
		{
			// A saved token skips the browser and goes straight to the Graph checks.
			token = LoadToken();

			if (string.IsNullOrEmpty(token))
			{
				Trace("open url =:" + GetLoginURL(uid));

				Application.OpenURL(GetLoginURL(uid));
				StartCoroutine(LoginCoroutine());
			}
			else
			{
				Trace("TRY login with stored token");
				LoginWithPermissions(token);
			}
		}
		else
		{
			Trace("userId = NULL");
		}
	}

	IEnumerator LoginCoroutine()
	{
		bool tokenGetterIsFinished = false;
		string errorDescr = string.Empty;

		// Each pass waits 5 s, asks the backend, then waits in 0.37 s steps for the reply; only a
		// token or an error field ends the loop, so a failed request keeps polling.
		while (tokenGetterIsFinished == false)
		{
			Trace("wait...");
			yield return new WaitForSeconds(5.00f);

			Trace("try get token");

			bool requestInProgress = true;

			BackEndRequest.CallWithSession("user.getFbToken",
				null,
				x =>
				{
					Trace("success");
					if (x.Contains("token"))
					{
						token = x.GetString("token");
					}
					if(x.Contains("error"))
					{
						errorDescr = x.GetString("error");
					}
					// A token longer than 10 characters counts as received.
					if (token.Length > 10)
					{
						tokenGetterIsFinished = true;
						Trace("token achieved");
						LoginWithPermissions(token);
					}
					else if (errorDescr.Length > 0)
					{
						Trace("error:" + errorDescr);

						tokenGetterIsFinished = true;

						// notify about error
						LogMonitor.ReportError("FB Web login error:" + errorDescr, false);
						SendErrorResult("FB Web login error:" + errorDescr);
					}
					requestInProgress = false;
				},
				x =>
				{
					Trace("error:" + x);
					SendErrorResult("FB Web login error:" + x);
					requestInProgress = false;
				});

			while (requestInProgress)
			{
				yield return new WaitForSeconds(0.37f);
				Trace("wait while request complete");
			}
		}

		Trace("finished token getter");
	}

	internal Facebook.Unity.Utilities.Callback<Facebook.Unity.ResultContainer> Callback{private get; set;}

	private void LoginWithPermissions(string token)
	{
		// First call reads the user ID for the token; the nested call then reads its permissions.
		Facebook.Unity.FB.API("/me?fields=id&access_token=" + token, Facebook.Unity.HttpMethod.GET, delegate (Facebook.Unity.IGraphResult graphResult)
		{
			if (!string.IsNullOrEmpty(graphResult.Error))
			{
				Trace("Graph API error: " + graphResult.Error);
				SendErrorResult(graphResult.Error);

				token = string.Empty;
				// Saving an empty string clears the stored token so the next login opens the
				// browser.
				SaveToken(token);
			}
			else
			{
				string facebookID = graphResult.ResultDictionary["id"] as string;

				Facebook.Unity.FB.API("/me/permissions?access_token=" + token, Facebook.Unity.HttpMethod.GET, delegate (Facebook.Unity.IGraphResult permResult)
				{
					if (!string.IsNullOrEmpty(permResult.Error))
					{
						Trace("Graph API error: " + permResult.Error);
						SendErrorResult(permResult.Error);

						token = string.Empty;
						SaveToken(token);
					}
					else
					{
						var grantedPerms = new List<string>();
						var declinedPerms = new List<string>();
						var freshPerms = permResult.ResultDictionary["data"] as List<object>;

						foreach (Dictionary<string, object> item in freshPerms)
						{
							Trace("permission:" + item["permission"] + " status:" + item["status"]);

							// Entries with status granted go to grantedPerms; every other status
							// counts as declined.
							if (item["status"] as string == "granted")
							{
								grantedPerms.Add(item["permission"] as string);
							}
							else
							{
								declinedPerms.Add(item["permission"] as string);
							}
						}

						// The expiry is set to 60 days from now rather than read from Facebook.
						var currentAccessToken = new Facebook.Unity.AccessToken(
							token,
							facebookID,
							DateTime.UtcNow.AddDays(60),
							grantedPerms,
							DateTime.UtcNow);

						SaveToken(token);
						// The callback gets the token's JSON plus both permission lists and, when
						// set, the callback ID.
						var dict = (IDictionary<string, object>)Json.Deserialize(currentAccessToken.ToJson());
						dict.Add("granted_permissions", grantedPerms);
						dict.Add("declined_permissions", declinedPerms);
						isLogined = true;
						if (!string.IsNullOrEmpty(callbackId))
						{
							dict["callback_id"] = callbackId;
						}
						if (Callback != null)
						{
							Callback(new Facebook.Unity.ResultContainer(dict));
						}
					}
				});
			}
		});
	}

	protected virtual void SendErrorResult(string errorMessage)
	{
		var result = new Dictionary<string, object>();
		// The error and callback ID use the SDK's own keys so its result parsing reads them.
		result[Facebook.Unity.Constants.ErrorKey] = errorMessage;
		if (!string.IsNullOrEmpty(this.callbackId))
		{
			result[Facebook.Unity.Constants.CallbackIdKey] = this.callbackId;
		}
		Callback(new Facebook.Unity.ResultContainer(Facebook.Unity.Utilities.ToJson(result)));
	}

	const string TOKEN_KEY = "FBWEB_token";
	private void SaveToken(string t)
	{
		PlayerPrefs.SetString(TOKEN_KEY, t);
	}

	private string LoadToken()
	{
		return PlayerPrefs.GetString(TOKEN_KEY, string.Empty);
	}

	private void Trace(string message)
	{
		Debug.Log("FBWEB: " + message);
	}

}
