/*
 * Serves a single video ad described by server JSON. GetVideos builds a CGAdVideo when the
 * description differs from the one already held. Its constructor starts two coroutines on
 * SceneControl: one downloads the video into a fixed file in persistent storage, the other
 * downloads the banner into a texture. ShowAdRoutine shows the loading window and waits each end
 * of frame until the download leaves the loading status. It then either plays the file full screen
 * and queues the advertisement window with the video object, or reports failure with an error
 * popup. Banner requests made before the texture arrives are held in a delegate and fired once it
 * loads.
 */
using System;
using System.Collections;
using UnityEngine;

public class CGAdProvider : VideoAdProvider
{
	public class CGAdVideo
	{
		public enum Status
		{
			loading,
			loaded,
			failed
		}

		private Texture2D banerTexture;

		private Action<Texture2D> OnGetTexture;

		public string video
		{
			get;
			private set;
		}

		public string filePath
		{
			get;
			private set;
		}

		public string baner
		{
			get;
			private set;
		}

		public string destination
		{
			get;
			private set;
		}

		public Status status
		{
			get;
			private set;
		}

		public CGAdVideo(ALNOMEX.JsonObject json)
		{
			video = json.GetString("source");
			baner = json.GetString("banner");
			destination = json.GetString("destination");
			SceneControl.Instance.StartCoroutine(downloadVideo());
			SceneControl.Instance.StartCoroutine(DownloadImage());
		}

		public CGAdVideo(string video, string baner, string destination)
		{
			this.video = video;
			this.baner = baner;
			this.destination = destination;
			SceneControl.Instance.StartCoroutine(downloadVideo());
			SceneControl.Instance.StartCoroutine(DownloadImage());
		}

		/// <summary>
		/// Compares all three JSON keys that the constructor reads, so GetVideos replaces the video
		/// only when source, banner or destination changes.
		/// </summary>
		public bool IsEqual(ALNOMEX.JsonObject json)
		{
			return this.video == json.GetString("source") && this.baner == json.GetString("banner") && this.destination == json.GetString("destination");
		}

		/// <summary>
		/// A loaded texture is handed over at once. Otherwise the callback joins OnGetTexture,
		/// which DownloadImage fires once and then clears. Callbacks added when the banner download
		/// fails are never called.
		/// </summary>
		public void GetImage(Action<Texture2D> onGetTexture)
		{
			if (banerTexture != null)
			{
				onGetTexture.Fire(banerTexture);
			}
			else
			{
				this.OnGetTexture += onGetTexture;
			}
		}

		private IEnumerator downloadVideo()
		{
			bool success = true;
			// ShowAdRoutine keeps waiting while the status is loading, so the branches below
			// finish by setting loaded or failed.
			status = Status.loading;
			ALNOMEX.Log.Trace("WWW DownloadVideo : video = " + video);
			Uri uri = new Uri(video);
			WWW www;
			if (uri != null)
			{
				www = new WWW(uri.ToString());
				yield return www;
			}
			else
			{
				www = null;
			}
			if (www == null)
			{
				ALNOMEX.Log.Trace("WWW DownloadVideo : www == null");
				success = false;
			}
			else if (www.error != null)
			{
				ALNOMEX.Log.Trace("WWW DownloadVideo :" + www.error);
				success = false;
			}
			else if (www.bytes.IsNullOrEmpty())
			{
				ALNOMEX.Log.Trace("WWW DownloadVideo : video null " + video);
				success = false;
			}
			if (success)
			{
				try
				{
					// Every CGAdVideo writes to the same file name, so a newer download deletes
					// and replaces the file of an earlier one.
					filePath = Application.persistentDataPath + "/CGAdVideo.mp4";
					ALNOMEX.Log.Trace("WWW DownloadVideo : save video to " + filePath);
					if (System.IO.File.Exists(filePath))
					{
						System.IO.File.Delete(filePath);
					}
					System.IO.File.WriteAllBytes(filePath, www.bytes);
					status = Status.loaded;
					// Leaves before the failed assignment at the end of the routine.
					yield break;
				}
				catch
				{
					// An exception from deleting or writing the file marks the video failed.
					status = Status.failed;
					yield break;
				}
			}
			status = Status.failed;
		}

		private IEnumerator DownloadImage()
		{
			bool success = true;
			Uri uri = new Uri(baner);
			WWW www;
			if (uri != null)
			{
				www = new WWW(uri.ToString());
				yield return www;
			}
			else
			{
				www = null;
			}
			if (www == null)
			{
				ALNOMEX.Log.Trace("WWW DownloadNewsImage : www == null");
				success = false;
			}
			else if (www.error != null)
			{
				ALNOMEX.Log.Trace("WWW DownloadNewsImage :" + www.error);
				success = false;
			}
			else if (www.texture == null)
			{
				ALNOMEX.Log.Trace("WWW DownloadNewsImage : texture null " + baner);
				success = false;
			}
			if (success)
			{
				banerTexture = www.texture;
				this.OnGetTexture.Fire(banerTexture);
				this.OnGetTexture = null;
			}
		}
	}

	public const string PROVIDER_ID = "ixvevik";

	private CGAdVideo curentVideo;

	public override string providerId
	{
		get
		{
			return PROVIDER_ID;
		}
	}

	public override bool isAvailable
	{
		get
		{
			return true;
		}
	}

	public override bool IsAdAvailable()
	{
		// True as soon as a description has been received; the download may still be loading or
		// may have failed, which ShowAdRoutine handles.
		return curentVideo != null;
	}

	public override void ShowAd(Action<bool> onComplete)
	{
		SceneControl.Instance.StartCoroutine(ShowAdRoutine(onComplete));
	}

	private IEnumerator ShowAdRoutine(Action<bool> onComplete)
	{
		if (curentVideo == null)
		{
			onComplete(false);
			yield break;
		}
		WindowsController.ShowLoading(true);
		// Polled once per frame, so the loading window stays up for the whole download.
		while (curentVideo.status == CGAdVideo.Status.loading)
		{
			yield return new WaitForEndOfFrame();
		}
		if (curentVideo.status == CGAdVideo.Status.loaded)
		{
			Analytics.AdVideoStart(curentVideo.video);
			// The return value of Handheld.PlayFullScreenMovie becomes the result passed to
			// onComplete.
			bool success = Handheld.PlayFullScreenMovie(curentVideo.filePath, Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			WindowsController.ShowLoading(false);
			onComplete.Fire(success);
			// The CGAdVideo is the window parameter, which WindowsController delivers to the
			// advertisement window through SetData.
			WindowsController.EnqueueWindow(Prefabs.WndAdvertisement, curentVideo);
		}
		else
		{
			// On a failed download the loading window is closed before the error is shown.
			WindowsController.ShowLoading(false);
			onComplete.Fire(false);
			GUIErrorPopup.Show(Localize.Text("video_ad_error"), GUIWndSupport.SupportType.NONE);
		}
	}

	public void GetVideos(ALNOMEX.JsonObject json)
	{
		// Null JSON is ignored, and an identical description keeps the current object, so no
		// second download starts.
		if (json != null && (curentVideo == null || !curentVideo.IsEqual(json)))
		{
			curentVideo = new CGAdVideo(json);
		}
	}
}
