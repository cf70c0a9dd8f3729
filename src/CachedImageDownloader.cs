/*
 * Loads an image for a renderer or a callback. It first reads a file under the persistent data
 * path, and if that read fails it downloads the image with WWW and writes the raw bytes to that
 * file. Each instance starts its DownloadImage coroutine on the owner MonoBehaviour as soon as it
 * is constructed. The static Preload only fills the cache. The shared _preloadingFiles map keys
 * each preload in progress by its cache path, so a repeat Preload only adds a listener, and
 * DownloadImage waits until its path leaves the map before reading the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CachedImageDownloader
{
    public string url { get; private set; }
		
    /// <summary>
    /// Renderer variant: the wait animation is hidden at once, and DownloadImage shows and enables
    /// the target once it ends. _onComplete stays unset here.
    /// </summary>
    public CachedImageDownloader(MonoBehaviour owner, Renderer target, string url, string cacheFilePath, GameObject waitAnimation = null)
    {
        this.url = url;
        this._cacheFilePath = cacheFilePath;
        this._owner = owner;
        this._target = target;
        this._waitAnimation = waitAnimation;

        if (waitAnimation != null)
        {
            waitAnimation.SetActive(false);
        }

        this._download = owner.StartCoroutine(DownloadImage());
    }

    /// <summary>
    /// Callback variant: there is no target, so DownloadImage only passes the texture to
    /// onComplete, or null if neither the cache nor the download produced one.
    /// </summary>
    public CachedImageDownloader(MonoBehaviour owner, string url, string cacheFilePath, Action<Texture2D> onComplete)
    {
        this.url = url;
        this._cacheFilePath = cacheFilePath;
        this._owner = owner;
        this._onComplete = onComplete;
        this._download = owner.StartCoroutine(DownloadImage());
    }

    /// <summary>
    /// Acts only while a coroutine handle and an owner are held, and clears the handle so a second
    /// call does nothing.
    /// </summary>
    public void Stop()
    {
        if(this._download != null && this._owner != null)
        {
            this._owner.StopCoroutine(this._download);
            this._download = null;
        }
    }

    /// <summary>
    /// If a preload for the same cacheFilePath is already running, onComplete joins that run's
    /// listener list and later gets its result. The existence check uses cacheFilePath exactly as
    /// passed.
    /// </summary>
    public static void Preload(string url, string cacheFilePath, Action<bool> onComplete = null)
    {
        List<Action<bool>> listeners;
        if (_preloadingFiles.TryGetValue(cacheFilePath, out listeners))
        {
            if (onComplete != null)
                listeners.Add(onComplete);

            return;
        }

        if (File.Exists(cacheFilePath))
        {
            onComplete.Fire(true);
            return;
        }

        // The entry is registered before the coroutine starts, so any DownloadImage for this path
        // waits for the write to finish.
        listeners = new List<Action<bool>>();
        _preloadingFiles[cacheFilePath] = listeners;
        if (onComplete != null)
            listeners.Add(onComplete);

        CoroutineHelper.StartCoroutineWrapper(PreloadImage(url, cacheFilePath));
    }

    public static void ApplyTexture(Renderer target, Texture2D texture)
    {
        // applying the texture to an instance of the material to not change the original too
        Material material = new Material(target.sharedMaterial);
        // Each call creates a new Material, and the renderer's shared material becomes that copy
        // with mip bias reset to 0.
        material.mainTexture = texture;
        material.mainTexture.mipMapBias = 0;
        target.sharedMaterial = material;
    }

    private static System.Collections.IEnumerator PreloadImage(string url, string cacheFilePath)
    {
        // A relative path such as "img/a.png" becomes persistentDataPath/img/a.png. A path that
        // already contains persistentDataPath anywhere (ordinal match) is used unchanged.
        string fullCachePath = cacheFilePath.IndexOf(Application.persistentDataPath, StringComparison.Ordinal) < 0 ? Path.Combine(Application.persistentDataPath, cacheFilePath) : cacheFilePath;
        WWW www = new WWW(new Uri(url).ToString());
        while (!www.isDone)
            yield return null;

        // Any old file is deleted before bytesDownloaded bytes are written, so a failed download
        // leaves the old file in place.
        if (www.error == null)
        {
            if (File.Exists(fullCachePath))
                File.Delete(fullCachePath);

            using (FileStream fs = File.Create(fullCachePath))
            {
                fs.Write(www.bytes, 0, www.bytesDownloaded);
                fs.Close();
            }
        }
        else
        {
            ALNOMEX.Log.Trace("WWW PreloadImage :" + www.error);
        }

        // The entry is removed on failure as well, which releases waiting DownloadImage
        // coroutines. Listeners get true only when WWW reported no error.
        List<Action<bool>> listeners;
        if (_preloadingFiles.TryGetValue(cacheFilePath, out listeners))
        {
            _preloadingFiles.Remove(cacheFilePath);

            foreach (var listener in listeners)
                listener.Fire(www.error == null);
        }
    }

    private System.Collections.IEnumerator DownloadImage()
    {
        WaitForSeconds wait = new WaitForSeconds(0.25f);
        // Polls every 0.25 s so that a file still being written by PreloadImage is never read.
        while (_preloadingFiles.ContainsKey(_cacheFilePath))
            yield return wait;

        string fullCachePath = Path.Combine(Application.persistentDataPath, _cacheFilePath);
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);

        // A missing or unreadable file throws, and the catch turns that into a null texture, which
        // triggers the download below.
        try
        {
            texture.LoadImage(File.ReadAllBytes(fullCachePath));
        }
        catch
        {
            texture = null;
        }

        if (texture == null)
        {
            string sUrl = new Uri(url).ToString();
            ALNOMEX.Log.Write("CachedImageDownloader", string.Format("Downloading '{0}'", sUrl));
            WWW www = new WWW(sUrl);
            yield return www;

            // Success needs both no error and a decoded texture. On failure the texture stays null
            // and nothing is written to the cache.
            bool success = true;
            if (www.error != null)
            {
                ALNOMEX.Log.Trace("WWW DownloadImage :" + www.error);
                success = false;
            }
            else if (www.texture == null)
            {
                ALNOMEX.Log.Trace("WWW DownloadImage : texture null " + url);
                success = false;
            }

            if (success)
            {
                texture = www.texture;
                if (File.Exists(fullCachePath))
                    File.Delete(fullCachePath);

                using (FileStream fs = File.Create(fullCachePath))
                {
                    fs.Write(www.bytes, 0, www.bytesDownloaded);
                    fs.Close();
                }
            }
        }

        // Runs after either the cache path or the download path. The target is shown and enabled
        // even when the texture is null, so in that case it keeps its current material.
        if (_waitAnimation != null)
        {
            _waitAnimation.SetActive(false);
        }

        if (_target != null)
        {
            if (texture != null)
            {
                ApplyTexture(_target, texture);
            }
            _target.gameObject.SetActive(true);
            _target.enabled = true;
        }

        _onComplete.Fire(texture);
    }

    private MonoBehaviour _owner;
    private Coroutine _download;
    private Renderer _target;
    private GameObject _waitAnimation;
    private string _cacheFilePath;
    private Action<Texture2D> _onComplete;

    /// <summary>
    /// Static, so pending preloads are shared by every downloader and every Preload call.
    /// </summary>
    private static Dictionary<string, List<Action<bool>>> _preloadingFiles = new Dictionary<string, List<Action<bool>>>();
}
