// Stand-in for the VK plugin for Unity (com.calroRix.VkUnityPlugin): VkApi, the plugin's component, and
// the small types it uses. It stands here beside the plugin's own files rather than in stubs/, because
// its members use the plugin's types in src/ (TokenInfo, the event args, MessagеHandler, CallBufferWorker).
// The login dialog signs in the one local user (SdkSupport.LocalUser) and sends the sign-in page address
// to the object's message handler, as the native dialog does; calls to VK's web API are answered on the
// next frame by the local VK API (SdkSupport.VkLocalApi).
using System;
using System.Collections;
using System.Collections.Generic;
using SdkSupport;
using UnityEngine;

namespace com.calroRix.VkUnityPlugin
{
	public enum VkApiMethods { users_get, friends_get }

	public class BufferedCall
	{
		public string request;
		public VkApiMethods methodn;
	}

	public class AuthState
	{
		public bool tokenRecieved;
	}

	public struct ErrorInfo
	{
		public string error;
		public string error_description;
	}

	public class VkApi : MonoBehaviour
	{
		public static TokenInfo currentToken;

		// Calls made while signed out, sent again once a token arrives.
		public List<BufferedCall> callbuffer = new List<BufferedCall>();
		public bool isTwoFactorAuth;

		public event EventHandler<VkResponseArgs> VkResponseRecieved;
		public event EventHandler<VKAuthStateArgs> VkAuthStateChanged;
		public event EventHandler UserLogedOut;

		// The local user has no second factor to fail, so this event never fires.
		public event EventHandler TwoFactorAuthFaild { add { } remove { } }

		public bool isUserLoggedIn
		{
			get
			{
				return !string.IsNullOrEmpty(currentToken.access_token)
					&& currentToken.tokenRecievedTime.AddSeconds(currentToken.expires_in) > DateTime.Now;
			}
		}

		// The dialog answers on the next frame with VK's sign-in page address for the local user.
		public void openDialogForlogin()
		{
			StartCoroutine(AnswerLogin());
		}

		IEnumerator AnswerLogin()
		{
			yield return null;
			string page = "https://oauth.vk.com/blank.html#access_token=" + LocalUser.Token("vk")
				+ "&expires_in=86400&user_id=" + LocalUser.UserId;
			var handler = GetComponent<MessagеHandler>();
			if (handler != null)
				handler.GotTokenMessage(page);
			else
				AuthTokenRecieved(TokenInfo.Parse(page));
		}

		public void AuthTokenRecieved(TokenInfo token)
		{
			currentToken = token;
			RaiseAuthState(true);
			if (callbuffer.Count == 0)
				return;
			var worker = GetComponent<CallBufferWorker>();
			if (worker == null)
				worker = gameObject.AddComponent<CallBufferWorker>();
			worker.callbufferProcess(callbuffer, this);
		}

		public void ErrorRecieved(ErrorInfo error)
		{
			Debug.Log("VK plugin stand-in: sign-in error " + error.error + ": " + error.error_description);
			RaiseAuthState(false);
		}

		public void dialogClosed()
		{
		}

		public void doLogOutUser()
		{
			userLoggedOut();
		}

		public void userLoggedOut()
		{
			currentToken = new TokenInfo();
			if (UserLogedOut != null)
				UserLogedOut(this, EventArgs.Empty);
		}

		void RaiseAuthState(bool tokenRecieved)
		{
			if (VkAuthStateChanged != null)
				VkAuthStateChanged(this, new VKAuthStateArgs { astate = new AuthState { tokenRecieved = tokenRecieved } });
		}

		// One call to VK's web API ("https://api.vk.com/method/NAME?k=v&..."): signed out, it waits in the
		// buffer and the login dialog opens; signed in, the reply comes on the next frame.
		public IEnumerator Call(string url, VkApiMethods method)
		{
			if (!isUserLoggedIn)
			{
				callbuffer.Add(new BufferedCall { request = url, methodn = method });
				openDialogForlogin();
				yield break;
			}
			yield return null;
			var uri = new Uri(url);
			string name = uri.AbsolutePath.Substring(uri.AbsolutePath.LastIndexOf('/') + 1);
			var args = new Dictionary<string, string>();
			foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
					args[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
			}
			string token;
			string response = args.TryGetValue("access_token", out token) && token == currentToken.access_token
				? VkLocalApi.Answer(name, args)
				: VkLocalApi.AuthorizationFailed("invalid access_token");
			if (VkResponseRecieved != null)
				VkResponseRecieved(this, new VkResponseArgs { request = url, response = response, method = method });
		}
	}
}
