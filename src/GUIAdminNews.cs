/*
 * Shows an admin news item with a header, text and an optional image loaded through
 * CachedImageDownloader. When a URL is given, ShowNews preloads the image and enqueues the window
 * only after the preload calls back. SetData then starts a loader for the Renderer, and OnDestroy
 * stops it. Both steps derive the same cache file name from the URL.
 */
using System;
using UnityEngine;

public class GUIAdminNews : GUIWindow
{
	private class WndParams
	{
		public string header;

		public string message;

		public string image;
	}

	public tk2dTextMesh txtHeader;

	public tk2dTextMesh txtMessage;

	public SpriteButton btnGoto;

	public SpriteButton btnClose;

	public Renderer image;

	private CachedImageDownloader _imageLoader;

	public override string layer
	{
		get
		{
			return "messages";
		}
	}

	private void SetData(WndParams param)
	{
		Utilities.setText(txtHeader, param.header ?? string.Empty);
		Utilities.setText(txtMessage, param.message ?? string.Empty);
		if (!string.IsNullOrEmpty(param.image))
		{
			// This is the same cache name that ShowNews passed to Preload for this URL.
			_imageLoader = new CachedImageDownloader(this, image, param.image, GetCacheFileNameFromUrl(param.image));
		}
		if (btnGoto != null)
		{
			btnGoto.gameObject.SetActive(false);
		}
		btnClose.onRelease += delegate
		{
			CloseSelf();
		};
	}

	private void OnDestroy()
	{
		if (_imageLoader != null)
		{
			_imageLoader.Stop();
		}
	}

	public static void ShowNews(string text, string header, string imageUrl, Action onComplete)
	{
		// The bool passed by Preload is ignored, so the window is enqueued whatever that value is.
		Action<bool> enqueueWindow = delegate
		{
			WindowsController.EnqueueWindow(Prefabs.WndAdminNews, new WndParams
			{
				message = text,
				header = header,
				image = imageUrl
			}, false, delegate
			{
				onComplete.Fire();
			});
		};
		if (!string.IsNullOrEmpty(imageUrl))
		{
			CachedImageDownloader.Preload(imageUrl, GetCacheFileNameFromUrl(imageUrl), enqueueWindow);
		}
		else
		{
			enqueueWindow(false);
		}
	}

	private static string GetCacheFileNameFromUrl(string imageUrl)
	{
		// Both slashes and backslashes split the path, e.g. "img/news/a.png" gives
		// "AdminNews_a.png".
		string[] segments = imageUrl.Split('\\', '/');
		string fileName = segments[segments.Length - 1];
		return "AdminNews_" + fileName;
	}
}
