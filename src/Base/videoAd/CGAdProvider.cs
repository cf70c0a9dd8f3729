/*
 * Plays video ads supplied by the game server as JSON. GetVideos turns the source, banner and
 * destination fields into a CGAdVideo, which immediately starts coroutines that save the video to
 * a local file and fetch the banner texture. ShowAdRoutine waits on the video's status, plays the
 * saved file full screen, reports the result and then queues the advertisement window with the
 * video. A failed download reports false and shows a localized error. All coroutines run on
 * SceneControl.Instance.
 */
using UnityEngine;

namespace Base.videoAd
{
  using System;
  using System.Collections;
  using System.IO;
  using ALNOMEX;
  using UnityEngine.SceneManagement;

  public class CGAdProvider : VideoAdProvider
  {
    public const string PROVIDER_ID = "ixvevik";
    private CGAdVideo curentVideo;

    public override string providerId { get { return PROVIDER_ID; } }
    public override bool isAvailable { get { return true; } }
    /// <summary>
    /// True as soon as a video object exists, even while it is still downloading or after it has
    /// failed; ShowAdRoutine handles those states.
    /// </summary>
    public override bool IsAdAvailable() { return curentVideo != null; }

    #region Show AD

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

      // The loading indicator stays up while the status is Loading, which is polled at the end of
      // each frame, and it is hidden on both outcomes.
      WindowsController.ShowLoading(true);
      while (curentVideo.status == CGAdVideo.Status.Loading)
      {
        yield return new WaitForEndOfFrame();
      }

      if (curentVideo.status == CGAdVideo.Status.Loaded)
      {
        Analytics.AdVideoStart(curentVideo.video);
        bool success = Handheld.PlayFullScreenMovie(curentVideo.filePath, Color.black, FullScreenMovieControlMode.Hidden);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        WindowsController.ShowLoading(false);
        
        // The caller receives the playback result before the advertisement window is queued with
        // the current video.
        onComplete.Fire(success);
        WindowsController.EnqueueWindow(Prefabs.WndAdvertisement, curentVideo);
      }
      else
      {
        WindowsController.ShowLoading(false);
        onComplete.Fire(false);
        GUIErrorPopup.Show(Localize.Text("video_ad_error"));
      }
    }



    #endregion
    #region Received from server

    public void GetVideos(JsonObject json)
    {
      if (json != null)
      {
        // A payload that matches the current video on all three fields keeps it, so repeated
        // payloads do not restart the downloads. Null JSON is ignored.
        if (this.curentVideo == null || !this.curentVideo.IsEqual(json))
          curentVideo = new CGAdVideo(json);
      }
    }

    #endregion
    #region CGAdVideo

    public class CGAdVideo
    {
      private Texture2D _banerTexture;
      private Action<Texture2D> _onGetTexture;

      public CGAdVideo(JsonObject json)
      {
        this.video = json.GetString("source");
        this.baner = json.GetString("banner");
        this.destination = json.GetString("destination");
        // StartCoroutine runs each routine up to its first yield, so status is already Loading
        // when the constructor returns.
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

      public enum Status
      {
        Loading,
        Loaded,
        Failed,
      }

      public string video { get; private set; }

      public string filePath { get; private set; }

      public string baner { get; private set; }

      public string destination { get; private set; }

      public Status status { get; private set; }

      #region Download AD

      IEnumerator downloadVideo()
      {
        bool success = true;
        status = Status.Loading;
        Log.Trace("WWW DownloadVideo : video = " + video);
        Uri uri = new Uri(this.video);
        {
          WWW www = uri != null 
            ? new WWW(uri.ToString()) 
            : null;

          yield return www;

          if (www == null)
          {
            Log.Trace("WWW DownloadVideo : www == null");
            success = false;
          }
          else if (www.error != null)
          {
            Log.Trace("WWW DownloadVideo :" + www.error);
            success = false;
          }
          else if (www.bytes.IsNullOrEmpty())
          {
            Log.Trace("WWW DownloadVideo : video null " + this.video);
            success = false;
          }
          if (success)
          {
            try
            {
              // Every video is saved under the same file name, so a newer video replaces the
              // previous file. Any exception while deleting or writing marks the video Failed.
              filePath = Application.persistentDataPath + "/CGAdVideo.mp4";
              Log.Trace("WWW DownloadVideo : save video to " + filePath);
              if (File.Exists(filePath))
              {
                File.Delete(filePath);
              }
              File.WriteAllBytes(filePath, www.bytes);
              status = Status.Loaded;
            }
            catch
            {
              status = Status.Failed;
            }
          }
          else
          {
            status = Status.Failed;
          }

        }
      }

      IEnumerator DownloadImage()
      {
        bool success = true;
        Uri uri = new Uri(this.baner);
        {
          WWW www = uri != null 
            ? new WWW(uri.ToString()) 
            : null;

          yield return www;

          if (www == null)
          {
            Log.Trace("WWW DownloadNewsImage : www == null");
            success = false;
          }
          else if (www.error != null)
          {
            Log.Trace("WWW DownloadNewsImage :" + www.error);
            success = false;
          }
          else if (www.texture == null)
          {
            Log.Trace("WWW DownloadNewsImage : texture null " + baner);
            success = false;
          }

          if (success)
          {
            // Callbacks queued through GetImage receive the texture once and are then cleared. If
            // the banner download fails, they stay queued and are not called here.
            this._banerTexture = www.texture;
            _onGetTexture.Fire(_banerTexture);
            _onGetTexture = null;
          }
        }
      }

      #endregion
      #region Getter
      /// <summary>
      /// GetVideos uses this to decide whether a new payload needs a new download.
      /// </summary>
      public bool IsEqual(JsonObject json)
      {
        return this.video == json.GetString("source")
          && this.baner == json.GetString("banner")
          && this.destination == json.GetString("destination");
      }
      /// <summary>
      /// Delivers the banner at once if it is already downloaded; otherwise adds the callback to
      /// those that DownloadImage will call.
      /// </summary>
      public void GetImage(Action<Texture2D> onGetTexture)
      {
        if (this._banerTexture != null)
        {
          onGetTexture.Fire(this._banerTexture);
        }
        else
          this._onGetTexture += onGetTexture;
      }
      #endregion
    }
    #endregion
  }
}
