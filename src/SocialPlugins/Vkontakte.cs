/*
 * Wraps the VK SDK singleton in static calls for initialising, logging in and out, generic API
 * requests, user lookup and wall posts. Init stores the application id and subscribes the static
 * handlers to SDK events; Login keeps its callbacks in static fields until OnAuthComplete fires
 * one of them. API copies and stringifies the parameters, fills in user_id from the current token,
 * and hands callers the deserialized reply under a "response" key, optionally after a Timer delay.
 * VkUser turns a reply into user fields, and EditorVKAccessToken shows a modal IMGUI dialog for
 * typing a token, reusing a stored one while it is less than nine hours old. The AQUALOG define
 * keeps the trace calls compiled.
 */
#define AQUALOG

namespace SocialPlugins
{
	using System;
	using System.Diagnostics;
	using System.Text;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Object = System.Object;
	using UnityVKPluginNS;

	/// <summary>
	/// All state here is static, so the process has one VK session; Init must run before Login
	/// because OnAuthComplete, which delivers the login result, is only subscribed there.
	/// </summary>
	public class Vkontakte
	{
		/// <summary>
		/// Passed to Authorize in Login and joined with commas for the auth URL; the scope given to
		/// Init is a separate list that goes only to vkSdk.Init.
		/// </summary>
		private static readonly string[] PERMS = { "email", "friends", "wall", "groups", "photos", "offline"};

		public class VkUser
		{
			/// <summary>
			/// Sent as the "fields" parameter of users.get by RequestUserInfo; photo_100 is also
			/// the first key in the constructor's avatar fallback.
			/// </summary>
			public const string fields = "bdate,online,sex,photo_100";

			/// <summary>
			/// Values match the numeric code parsed in the constructor; any other integer still
			/// casts without error and gives an unnamed enum value.
			/// </summary>
			public enum Sex
			{
				Undefined = 0,
				Female = 1,
				Male = 2
			}

			/// <summary>
			/// Accepts a raw deserialized reply; GetUserDataFromObj unwraps it first, so a
			/// one-element list of users works as well as a single dictionary.
			/// </summary>
			public VkUser(object obj) : this(GetUserDataFromObj(obj))
			{
			}

			/// <summary>
			/// Each property is set only when its key is present, so missing keys leave the strings
			/// null, online false and sex Undefined.
			/// </summary>
			public VkUser(IDictionary<string, object> obj)
			{
				if (obj.ContainsKey("id"))
					id = obj["id"].ToString();

				if (obj.ContainsKey("first_name"))
					firstName = obj["first_name"].ToString();

				if (obj.ContainsKey("last_name"))
					lastName = obj["last_name"].ToString();

				// The first key found in this fixed order wins: a dictionary with both photo_50
				// and photo_max gives the photo_50 URL.
				if (obj.ContainsKey("photo_100"))
					avatarUrl = obj["photo_100"].ToString();
				else
				if (obj.ContainsKey("photo_50"))
					avatarUrl = obj["photo_50"].ToString();
				else
				if (obj.ContainsKey("photo_200"))
					avatarUrl = obj["photo_200"].ToString();
				else
				if (obj.ContainsKey("photo_200_orig"))
					avatarUrl = obj["photo_200_orig"].ToString();
				else
				if (obj.ContainsKey("photo_400_orig"))
					avatarUrl = obj["photo_400_orig"].ToString();
				else
				if (obj.ContainsKey("photo_max"))
					avatarUrl = obj["photo_max"].ToString();
				else
				if (obj.ContainsKey("photo_max_orig"))
					avatarUrl = obj["photo_max_orig"].ToString();

				if (obj.ContainsKey("bdate"))
					bdate = obj["bdate"].ToString();

				// True only when the value's text is exactly "1"; anything else, including "0",
				// gives false.
				if (obj.ContainsKey("online"))
					online = obj["online"].ToString() == "1";

				// int.Parse throws FormatException on a non-numeric value, which aborts the whole
				// constructor.
				if (obj.ContainsKey("sex"))
					sex = (Sex) int.Parse(obj["sex"].ToString());
			}

			/// <summary>
			/// Null throws ArgumentNullException, a dictionary is returned as it is, and a list
			/// must hold exactly one element, which is then cast to a dictionary; an empty list,
			/// two users or any other type throws.
			/// </summary>
			public static IDictionary<string, object> GetUserDataFromObj(object obj)
			{
				if (obj == null)
					throw new ArgumentNullException("obj");

				var data1 = obj as IDictionary<string, object>;

				if (data1 != null)
					return data1;

				var data2 = obj as IList;

				if(data2 == null)
					throw new ArgumentException("obj");

				if(data2.Count != 1)
					throw new ArgumentException("List count must be ONE");

				return (IDictionary<string, object>)data2[0];
			}

			const string HTTP_PATTERN = "http://";
			const string HTTPS_PATTERN = "https://";

			private static string ForceHttpsScheme(string url)
			{
				if (url.IndexOf(HTTP_PATTERN, StringComparison.Ordinal) == 0)
					return HTTPS_PATTERN + url.Substring(HTTP_PATTERN.Length);

				return url;
			}

			public String id { get; private set; }

			public String firstName { get; private set; }

			public String lastName { get; private set; }

			public String avatarUrl { get; set; }

			public String bdate { get; private set; }

			public Boolean online { get; private set; }

			public Sex sex { get; private set; }
		}

		/// <summary>
		/// Hands the two PlayerPrefs key names to the storage; they must stay identical to the keys
		/// read and written by EditorVKAccessToken.accessToken.
		/// </summary>
		public static void Store(UnityPlayerPrefsStorage storage)
		{
			storage.StoreString("vk.access_string");
			storage.StoreString("vk.access_string_time");
		}

		/// <summary>
		/// Calls are compiled only while AQUALOG is defined, and their arguments are not evaluated
		/// otherwise.
		/// </summary>
		[Conditional("AQUALOG")]
		private static void trace(string format, params object[] p)
		{
			ALNOMEX.Log.Write("Vkontakte", format, p);
		}

		/// <summary>
		/// Lives on its own GameObject, which is destroyed by the Login or Cancel button.
		/// </summary>
		public class EditorVKAccessToken : MonoBehaviour
		{
			/// <summary>
			/// A stored token that is still valid fires onSuccess at once and no window is created;
			/// otherwise the new component draws the dialog from OnGUI and keeps both callbacks for
			/// its buttons.
			/// </summary>
			public static void Show(Action<VKAccessToken> onSuccess, Action onFail)
			{
				var data = accessToken;

				if(!data.IsNullOrEmpty())
				{
					onSuccess.Fire(VKAccessToken.ParseAccessTokenData(data));
				}
				else
				{
					GameObject go = new GameObject();
					go.name = "VkEditorAuth";

					var component = go.AddComponent<EditorVKAccessToken>();

					component.mOnSuccess = onSuccess;
					component.mOnFail = onFail;
				}
			}

			/// <summary>
			/// The getter returns the token only when both keys are non-empty and the saved
			/// timestamp plus nine hours is later than DateTime.Now, and returns an empty string
			/// otherwise.
			/// </summary>
			static string accessToken
			{
				get
				{
					string str = PlayerPrefs.GetString("vk.access_string", string.Empty);

					if(str.IsNullOrEmpty().Equals(false))
					{
						var dataStr = PlayerPrefs.GetString("vk.access_string_time", string.Empty);

						if(dataStr.IsNullOrEmpty().Equals(false))
						{
							var dt = dataStr.ToDateTime();

							if(dt.AddHours(9) > DateTime.Now)
							{
								return str;
							}
						}
					}

					return string.Empty;
				}

				// Every assignment restamps the time, so each GUI event in which the dialog writes
				// the field restarts the nine-hour window.
				set
				{
					PlayerPrefs.SetString("vk.access_string", value);
					PlayerPrefs.SetString("vk.access_string_time", StringConverter.ToString(DateTime.UtcNow));
				}
			}

			private Action<VKAccessToken> mOnSuccess;
			private Action				  mOnFail;

			private const float windowWidth = 592;
			private float windowHeight = 200;

			private bool isLoggingIn = false;
			private GUIStyle greyButton;

			void OnSuccess(string value)
			{
				// The pasted string is parsed into the token handed on.
				VKAccessToken vkToken = VKAccessToken.ParseAccessTokenData(value);
				mOnSuccess.Fire(vkToken);
			}

			void OnGUI() // called form most recent IMGUI system
			{
				// Rebuilt on every call because GUI.skin may only be read inside OnGUI.
				greyButton = new GUIStyle(GUI.skin.button);

				// Centres the window: on a 1280x720 screen with height 200, x = 640 - 296 = 344
				// and z = 360 - 100 = 260.
				float z = Screen.height / 2 - (windowHeight / 2);
				float x = Screen.width / 2 - (windowWidth / 2);
				GUI.ModalWindow(this.GetHashCode(), new Rect(x, z, windowWidth, windowHeight), OnGUIDialog, "Unity Editor VKontakte Login");
			}

			void OnGUIDialog(int windowId)
			{
				// While isLoggingIn is set, the text field and Login button are greyed out;
				// GUI.enabled is switched back on before Cancel so Cancel stays usable.
				GUI.enabled = !isLoggingIn;

				GUILayout.Space(10);

				GUILayout.BeginHorizontal();
				GUILayout.BeginVertical();
				GUILayout.Space(10);
				GUILayout.Label("User Access Token:");
				GUILayout.EndVertical();
				// Reads and writes the PlayerPrefs-backed property on every GUI event, so typed
				// text is persisted immediately.
				accessToken = GUILayout.TextField(accessToken, GUI.skin.textArea, GUILayout.MinWidth(400));
				GUILayout.EndHorizontal();
				GUILayout.Space(20);

				GUILayout.BeginHorizontal();

				string url = Vkontakte.GetAuthUrl();

				if (!string.IsNullOrEmpty(url) && GUILayout.Button("Find Access Token"))
				{
					Application.OpenURL(url);
				}

				GUILayout.FlexibleSpace();

				GUIContent okButtonContent = new GUIContent("Login");
				Rect okButtonRect = GUILayoutUtility.GetRect(okButtonContent, GUI.skin.button);
				// Parses the typed text into a VKAccessToken, fires success and destroys the
				// dialog object.
				if (GUI.Button(okButtonRect, okButtonContent))
				{
					OnSuccess(accessToken);
					Destroy(gameObject);
				}

				GUI.enabled = true;

				GUIContent cancelButtonContent = new GUIContent("Cancel");
				Rect cancelButtonRect = GUILayoutUtility.GetRect(cancelButtonContent, this.greyButton);
				if (GUI.Button(cancelButtonRect, cancelButtonContent, this.greyButton))
				{
					mOnFail.Fire();
					Destroy(gameObject);
				}
				GUILayout.EndHorizontal();

				// Adjust height to content within margins (for Windows)
				if (Event.current.type == EventType.Repaint)
				{
					// Only Repaint events carry real layout rects, so the height becomes the
					// bottom of the Cancel button plus the window's bottom padding, taking effect
					// next frame.
					windowHeight = cancelButtonRect.y + cancelButtonRect.height + GUI.skin.window.padding.bottom;
				}
			}
		}

		/// <summary>
		/// Template for the implicit-flow token URL; [APP_ID] and [SCOPE] are placeholders meant to
		/// be replaced.
		/// </summary>
		const string AUTH_URL = "https://oauth.vk.com/authorize?"+
			"client_id=[APP_ID]&"+
			"display=page&" +
			"redirect_uri=https://oauth.vk.com/blank.html&" +
			"scope=[SCOPE]&" +
			"response_type=token&" +
			"v=5.40";

		private static string GetAuthUrl()
		{
			StringBuilder sb = new StringBuilder(AUTH_URL);
			sb.Replace("[APP_ID]", sApplicationId);
			sb.Replace("SCOPE", string.Join(",", PERMS));

			return null;
		}


		private static string sApplicationId;

		private static VKSdk vkSdk
		{
			get
			{
				return VKSdk.instance;
			}
		}

		/// <summary>
		/// Hold the callbacks of the latest Login call; a second Login before completion replaces
		/// them, so only the latest caller hears the result.
		/// </summary>
		private static Action<string> HandleLoginSuccess;
		private static Action<string> HandleLoginError;

		/// <summary>
		/// Handlers are attached before the availability check, and each call attaches them again,
		/// so calling Init twice makes every event fire its handler twice.
		/// </summary>
		internal static void Init(string applicationId, params string[] scope)
		{
			vkSdk.OnTokenHasExpired += OnTokenHasExpired;
			vkSdk.OnReceivedNewToken += OnReceivedNewToken;
			vkSdk.OnInitComplete += OnInitComplete;
			vkSdk.OnAuthComplete += OnAuthComplete;

			sApplicationId = applicationId;

			if (!IsAvailableOnCurrentPlatform)
				return;

			vkSdk.Init(applicationId, scope);

			trace("Done Initialization.");
		}

		public static Boolean IsAvailableOnCurrentPlatform
		{
			get
			{
				return true;
			}
		}

		public static Boolean IsLogined
		{
			get
			{
				return vkSdk.isLoggedIn;
			}
		}

		public static String UserToken
		{
			get
			{
				return vkSdk.accessToken.accessToken;
			}
		}

		public static void API(String method, IDictionary<String, Object> parameters, Action<IDictionary<String, Object>> onSuccess = null, Action<String> onError = null)
		{
			API(method, 0, parameters, onSuccess, onError);
		}

		public static void API(String method, float wait, IDictionary<String, Object> parameters, Action<IDictionary<String, Object>> onSuccess = null, Action<String> onError = null)
		{
			parameters = new Dictionary<string, object>(parameters);

			if (!parameters.ContainsKey("user_id"))
			{
				parameters["user_id"] = vkSdk.accessToken.userId;
			}
			
			var param = new Dictionary<String, String>();
			
			foreach (var v in parameters)
			{
				param.Add(v.Key, v.Key.Contains("link") ? Uri.EscapeUriString(v.Value.ToString()).Replace("&referrer", "%26referrer") : v.Value.ToString());
			}

			// An error with an empty message reports "Undefined error."; on success the reply JSON
			// is deserialized and wrapped under "response".
			Action<VKResponse, VKError> callback = (response, error) =>
			{
				if (error != null)
				{
					if (!error.message.IsNullOrEmpty())
					{
						onError.Fire(error.message);
					}
					else
					{
						onError.Fire("Undefined error.");
					}
				}
				else
				{
					var data = new Dictionary<string, object>
					{
						{"response", MiniJSON.Json.Deserialize(response.json.ToString())}
					};

					onSuccess.Fire<IDictionary<string, object>>(data);
				}
			};

			if (wait > 0)
			{
				Timer.Delay(wait,
				() =>
				{
					vkSdk.Request(method, param, callback);
				}
				);
			}
			else
			{
				vkSdk.Request(method, param, callback);
			}
		}

		/// <summary>
		/// A null id while logged in falls back to the current user's id; the deserialized reply is
		/// given to VkUser, which takes a dictionary or a one-element list.
		/// </summary>
		internal static void RequestUserInfo(String id, Action<VkUser> onSuccess, Action<String> onFail)
		{
			var param = new Dictionary<string, object>();

			if (id == null && IsLogined)
				id = vkSdk.accessToken.userId;

			var onSucessFunc = new Action<IDictionary<string, object>>(

				(data) =>
				{
					var result = new VkUser(data["response"]);

					onSuccess.Fire(result);
				}
			);

			param["user_ids"] = id;
			param["fields"] = VkUser.fields;

			Vkontakte.API("users.get", param, onSucessFunc, onFail);
		}

		/// <summary>
		/// Sends message and attachments to wall.post for the user_id that API fills in; the reply
		/// data is discarded.
		/// </summary>
		internal static void Post(String message, String attachments, Action onSuccess, Action<String> onError)
		{
			var parameters = new Dictionary<string, object>();

			parameters["message"] = message;
			parameters["attachments"] = attachments;

			Vkontakte.API("wall.post", parameters,
			              d => onSuccess.Fire(),
			              errmsg => onError.Fire(errmsg)
			              );
		}

		/// <summary>
		/// The result arrives later through OnAuthComplete.
		/// </summary>
		internal static void Login(Action<String> onLoginSuccess, Action<String> onLoginError)
		{
			HandleLoginSuccess = onLoginSuccess;
			HandleLoginError = onLoginError;

			vkSdk.Authorize(PERMS);
		}

		private static void OnAuthComplete(Boolean success, VKAccessToken token)
		{
			if (success)
			{
				HandleLoginSuccess.Fire(token.userId);
			}
			else
			{
				// Failure passes an empty string, so the error callback receives no detail.
				HandleLoginError.Fire(string.Empty);
			}
		}

		/// <summary>
		/// Logs out first, then polls the lambda: it returns true while DataCore.AllDataIsActual is
		/// false, and once that is true it queues the re-login confirmation and returns false.
		/// </summary>
		private static void OnTokenHasExpired(VKAccessToken token)
		{
			vkSdk.ForceLogout();

			Timer.WaitWhile(
				() =>
				{
					if (DataCore.AllDataIsActual == false)
					{
						return true;
					}

					GUIWndConfirmation.Params p = new GUIWndConfirmation.Params(
						Localize.Text("VK_token_expired"),
						(bool answer) =>
						{
							if (answer == true)
							{
								Core.SocialManager.GetProvider<VkontakteProvider>().Login(null);
							}
						},
						true,
						Localize.Text("VK_relogin"),
						Localize.Text("Close")
						);

					WindowsController.EnqueueWindow(Prefabs.WndConfirmation, p);

					return false;
				}
			);
		}

		private static void OnReceivedNewToken(VKAccessToken token)
		{
		}

		private static void OnInitComplete(Boolean success, VKAccessToken token)
		{
		}

		internal static void Logout()
		{
			vkSdk.ForceLogout();
		}

		/// <summary>
		/// The game-rules override wins whenever it has a value; otherwise the SDK's own flag is
		/// returned.
		/// </summary>
		public static bool instaledFromCatalog
		{
			get
			{
				if(AquapolisGameRules.forceVKCatalog.HasValue)
				{
					return AquapolisGameRules.forceVKCatalog.Value;
				}

				return vkSdk.instaledFromCatalog;
			}
		}
	}
}
