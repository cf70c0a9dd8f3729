/*
 * Turns messages from the login flow into calls on the VkApi component of the same GameObject.
 * Token and error messages are redirect URLs. Their fragment after '#' is split into key=value
 * pairs that refill tokeninfo or errorinfo on every message, and a TokenInfo or ErrorInfo is
 * handed on. Other messages forward a state change: logout, dialog closed, or the two-factor flag
 * that later token messages read. The file also holds the token struct and the EventArgs types
 * used by the plugin's events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace com.calroRix.VkUnityPlugin
{
	public class MessagеHandler : MonoBehaviour 
	{

		public 			Dictionary<string, string> tokeninfo;
		public			Dictionary<string, string> errorinfo;
		private 		VkApi vkapi;


		void Awake () 
		{
			vkapi = GetComponent<VkApi>();
		}

		public void GotTokenMessage(string message)
		{
			// Needs the exact '#key=value&...' shape. A missing '#' throws on p1[1], a pair
			// without '=' throws on _p[1], and a repeated key throws in Add. A missing
			// access_token, expires_in or user_id throws in the lookups below.
			string[] p1 =  message.Split(new char[]{'#'});
			string[] p2 = p1[1].Split(new char[]{'&'});

			tokeninfo = new Dictionary<string, string>();

			foreach (string _s in p2)
			{
				string[] _p = _s.Split(new char[]{'='});
				tokeninfo.Add(_p[0], _p[1]);
				
				// The access token is masked in the trace; every other value is logged as
				// received.
				ALNOMEX.Log.Trace(_p[0] + " " + (_p[0] == "access_token" ? "***" : _p[1]));
			}

			TokenInfo tinf = new TokenInfo();

			int my_expires_in = 99999999;
			
			tinf.access_token = tokeninfo["access_token"];
			// Once TowFactorAuth has set the flag, the sent expiry is ignored. Otherwise TryParse
			// leaves 0 on failure, so an unparsable value and a literal 0 both become 9999999. For
			// example, '86400' stays 86400.
			if (vkapi.isTwoFactorAuth)
				tinf.expires_in = 999999;
			else {
				tinf.expires_in = int.TryParse(tokeninfo["expires_in"], out my_expires_in) ? my_expires_in : my_expires_in;
				if (my_expires_in == 0)
					tinf.expires_in = 9999999;
			}
			tinf.user_id = tokeninfo["user_id"];
			tinf.tokenRecievedTime = DateTime.Now;
			vkapi.AuthTokenRecieved(tinf);
		}

		public void GotErrorMessage(string errormessage)
		{
			string[] p1 =  errormessage.Split(new char[]{'#'});
			string[] p2 = p1[1].Split(new char[]{'&'});
			
			errorinfo = new Dictionary<string, string>();
			
			foreach (string _s in p2)
			{
				string[] _p = _s.Split(new char[]{'='});
				errorinfo.Add(_p[0], _p[1]);
			}

			ErrorInfo einf = new ErrorInfo();
			einf.error = errorinfo["error"];
			einf.error_description = errorinfo["error_description"];
			vkapi.ErrorRecieved( einf);
		}

		public void GotWebViewErrorErrorMessage(string errormessage)
		{
			ErrorInfo einf = new ErrorInfo();
			einf.error = "webviewrror";
			einf.error_description = errormessage;
			vkapi.ErrorRecieved( einf);
		}


		public void UserLoggedOut(string msg)
		{
			vkapi.userLoggedOut();
		}

		public void DilogClosed(string message)
		{
			vkapi.dialogClosed();
		}

		public void TowFactorAuth(string msg)
		{
			vkapi.isTwoFactorAuth = true;
		}
	}

	[Serializable]
	public struct TokenInfo
	{
		public string access_token;
		public int expires_in;
		public string user_id;
		public DateTime tokenRecievedTime;
		
		/// <summary>
		/// Parses like GotTokenMessage but with no two-factor branch. A 0 expiry becomes 31536000
		/// seconds (365 days), while an unparsable value leaves expires_in at 0.
		/// </summary>
		public static TokenInfo Parse(string message)
			{
				string[] p1 =  message.Split(new char[]{'#'});
				string[] p2 = p1[1].Split(new char[]{'&'});
			
				Dictionary<string, string> tinfo = new Dictionary<string, string>();
			
				foreach (string _s in p2)
				{
					string[] _p = _s.Split(new char[]{'='});
					tinfo.Add(_p[0], _p[1]);
		 
					ALNOMEX.Log.Trace(_p[0] + " " + (_p[0] == "access_token" ? "***" : _p[1]));
				}
				TokenInfo tinf = new TokenInfo();
				tinf.access_token = tinfo["access_token"];
				int my_expires_in;
				bool isTry = int.TryParse(tinfo["expires_in"], out my_expires_in);
				if (isTry)
				{
					tinf.expires_in = my_expires_in;
					if (tinf.expires_in == 0)
						tinf.expires_in = 31536000;
				}
				tinf.user_id = tinfo["user_id"];
				tinf.tokenRecievedTime = DateTime.Now;
				return tinf;
			}
	}
	
	//subtypes for different event types
	public class VkResponseArgs : EventArgs
	{
		public string request;
		public string response;
		public VkApiMethods method;
		public string wwwerror;
	}
	public class VKAuthStateArgs : EventArgs
	{
		public AuthState astate;
	}
	public class DownloaderArgs : EventArgs
	{
		public WWW www;
		public string reqcode;
	}
	public class DialogStateArgs : EventArgs
	{
		public bool isDialogOpened;
	}
}
