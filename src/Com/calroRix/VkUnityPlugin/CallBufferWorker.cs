/*
 * Replays queued API calls. Each buffered request has its user id and access token rewritten from
 * VkApi.currentToken, then runs as a coroutine started on this component. The shared busy flag is
 * raised while the buffer is walked and cleared, so AddSafly waits instead of appending meanwhile.
 */
using com.calroRix.VkUnityPlugin;
using System.Collections.Generic;
using UnityEngine;
 
namespace com.calroRix.VkUnityPlugin
{
	public class CallBufferWorker : MonoBehaviour {

		public void callbufferProcess (List<BufferedCall> buffer, VkApi vkapi)
		{
			
			buffer.SetBusy(true);
			
			foreach (BufferedCall bufferedCall in buffer)
			{
				string call_str = requestTokenAndUserIdChanger(bufferedCall.request, vkapi);
				StartCoroutine(vkapi.Call(call_str, bufferedCall.methodn));
			}
			
			vkapi.callbuffer.Clear();
			buffer.SetBusy(false);
		}

		/// <summary>
		/// Splits at '?' and rebuilds the query pair by pair, putting '&amp;' after each, so the
		/// result ends in '&amp;'. If '=&amp;' occurs anywhere, the first pair's value becomes the
		/// current user id. Any access_token pair gets the current token. Example:
		/// 'm?user_id=&amp;access_token=x' becomes
		/// 'm?user_id=&lt;id&gt;&amp;access_token=&lt;token&gt;&amp;'. A request without '?' throws
		/// on p1[1].
		/// </summary>
		private string requestTokenAndUserIdChanger(string req, VkApi _vkapi)
		{
			string[] p1 = req.Split(new char[] { '?' });
			string[] p2 = p1[1].Split(new char[] { '&' });
			
			bool usetoken = req.Contains("=&");
			string s = p1[0] + "?";
			
			foreach (string _s in p2)
			{
				string[] _p = _s.Split(new char[] { '=' });
				if (usetoken)
				{
					_p[1] = VkApi.currentToken.user_id;
					usetoken = false;
				}
				if (_p[0] == "access_token")
					_p[1] = VkApi.currentToken.access_token;
				
				s += _p[0] + "=" + _p[1] + "&";
			}
			return s;
			
	}
	}
}
