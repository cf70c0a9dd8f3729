/*
 * Fetches an escaped URL with Unity's WWW in a coroutine, then raises DownloadFinished with the
 * finished request and the caller's request code, so one listener can tell several downloads
 * apart.
 */
using UnityEngine;
using System;

namespace com.calroRix.VkUnityPlugin
{
	public class Downloader : MonoBehaviour {

		public event EventHandler<DownloaderArgs> DownloadFinished;

		protected virtual void onDownloadFinished(DownloaderArgs e)
		{
			var handler = DownloadFinished;
			if (handler != null) handler(this, e);
		}
		
		public void download(string murl, string mreqcode )
		{
			StartCoroutine(_download(murl, mreqcode));
		}
		System.Collections.IEnumerator _download(string url, string _reqcode)
		{
			string _request = url;
			
			WWW www = new WWW(Uri.EscapeUriString(_request));
			yield return www;
			
			var da = new DownloaderArgs();
			da.reqcode = _reqcode;
			da.www = www;

			onDownloadFinished(da);
		}
	}
}
