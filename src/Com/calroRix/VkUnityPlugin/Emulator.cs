/*
 * Draws a debug strip of four buttons at the bottom of the screen that stand in for the native
 * login dialog. The first opens the dialog through VkApi. The others feed the message handler a
 * closed notice, the sample token URL in t, or the fixed access-denied error URL. Both components
 * are fetched from this GameObject in Awake, so they must sit on it.
 */
using UnityEngine;

namespace com.calroRix.VkUnityPlugin
{
	public class Emulator : MonoBehaviour {

		private VkApi vkapi;
		private MessagеHandler mh;

		private Vector2 scrollPosition = Vector2.zero;
		private Rect sv = new Rect(0, 0, 0, 0);
		private Rect sarea = new Rect(0, 0, 0, 0);

		public bool isOn = true;
		
		
		private string error = "https://oauth.vk.com/blank.html#error=access_denied&error_reason=user_denied&error_description=User%20denied%20your%20request";

		/// <summary>
		/// Passed to GotTokenMessage, so its fragment must hold access_token, expires_in and
		/// user_id pairs or parsing throws.
		/// </summary>
		public string t = "https://oauth.vk.com/blank.html#access_token=YOUR_ACCESS_TOKEN&expires_in=86400&user_id=12345678";


		void Awake () 
		{
			vkapi = GetComponent<VkApi>();
			mh = GetComponent<MessagеHandler>();
		}

		void OnGUI()
		{
			if (isOn)
			{
				// The view is 50 pixels tall, 60 above the bottom edge and as wide as the screen.
				// The 800-wide content fits the four 200-wide buttons, which scroll sideways on
				// narrower screens.
				sv.y = Screen.height-60; 
				sv.width = Screen.width;
				sv.height = 50;
				sarea.height = 30;
				sarea.width = 800;
				
				scrollPosition = GUI.BeginScrollView(sv, scrollPosition, sarea);
				
				
				
				if (GUI.Button(new Rect(0, 0, 200, 30), "Emulate Dialog Oneped"))
				{
					dialogOpened();
				}
				if (GUI.Button(new Rect(200, 0, 200, 30), "Emulate Dialog Closed"))
				{
					dialogClosed();
				}
				
				if (GUI.Button(new Rect(400, 0, 200, 30), "TokenRecieved"))
				{
					gotToken();
				}
				if (GUI.Button(new Rect(600, 0, 200, 30), "AuthErrorRecieved"))
				{
					gotError();
				}
				
				
				GUI.EndScrollView();
			}
		}

		private void dialogOpened()
		{
			vkapi.openDialogForlogin();

		}
		private void dialogClosed()
		{
			mh.DilogClosed("closed");
		}
		private void gotToken()
		{
			mh.GotTokenMessage(t);
		}
		private void gotError()
		{
			mh.GotErrorMessage(error);
		}
	}
}
