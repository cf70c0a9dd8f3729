/*
 * Captures the game screen into a texture and shows it in a window with a flash, a zoom animation
 * and buttons to save it to the device gallery or share it. DoSnapShot hides the GUI and in-world
 * markers, adds a banner overlay, reads the screen at end of frame, restores the scene, then
 * enqueues this window with the texture. SetData stores the texture, builds a file name, places
 * the buttons at the view corners, sizes the image to fill the view and starts the flash. Saving
 * and sharing both ask an Android Java class for a gallery path, write a PNG there if it is
 * missing and pass that path back.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class GUIWndSnapShot : GUIWindow
{
	private const float FLASH_DURATION = 1f;
	private const string AQUAPOLIS_LOGO_NAME = "Aquapolis_logo";
	public Animation ZoomAnimation;
	public tk2dSprite shotHolder;
	public SpriteRenderer shotRenderer;
	public GameObject btnClose;
	public GameObject btnSave;
	[HideInInspector]
	public GameObject btnShare;
    public GameObject btnShareWebgl;
    public GameObject btnShareAndroid;
    public GameObject btnShareIOS;
    public GameObject btnShareFB;
    public GameObject btnShareVK;
	public tk2dSprite flash;
	public GameObject waitObject;
	public float btnSavePadding;
	public float btnSharePadding;
	private Texture2D shot;
	private string shotFileName;

    public static System.Collections.IEnumerator DoSnapShot()
    {
        SceneControl.Instance.guiCamera.enabled = false;
        // Building balloons, human balloons and territory banners are hidden so they do not appear
        // in the capture; the same set is restored after reading.
        foreach (TileBuilding tileBuilding in Render.Getlayer_Buildings().AllTiles)
        {
            if (tileBuilding.baloon != null)
            {
                tileBuilding.baloon.Show(false);
            }
        }
        foreach (AqHuman aqHuman in Render.Getlayer_Humans().AllTiles)
        {
            aqHuman.HideBalloon();
        }
        TerritoryBannerVisuals.ShowBanners(false);
        AudioManager.PlaySound(AudioManager.SoundID.DB_OPEN_LOCK);
        // The banner overlay is created before the wait so it is in the captured frame, then
        // destroyed right after reading.
        GameObject bannersOnShot = UnityEngine.Object.Instantiate(CGResourceLoader.Load("SnapShotBaners") as GameObject);
        // ReadPixels must run after the frame has rendered, so the coroutine waits for the end of
        // the frame first.
        yield return new WaitForEndOfFrame();
        // The capture has the full screen size, in RGB24 without alpha and without mipmaps.
        Texture2D shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        shot.Apply();
        UnityEngine.Object.Destroy(bannersOnShot);
        SceneControl.Instance.guiCamera.enabled = true;
        foreach (TileBuilding tileBuilding in Render.Getlayer_Buildings().AllTiles)
        {
            if (tileBuilding.baloon != null)
            {
                tileBuilding.baloon.Show(true);
            }
        }
        foreach (AqHuman aqHuman in Render.Getlayer_Humans().AllTiles)
        {
            // Human balloons are rebuilt with MakeBalloon rather than shown again.
            aqHuman.MakeBalloon();
        }
        TerritoryBannerVisuals.ShowBanners(true);
        WindowsController.EnqueueWindow(Prefabs.WndSnapShot, shot, true, null, null);
    }

	protected override void Awake()
	{
		base.Awake();
		waitObject.SetActive(false);
		btnShareAndroid.SetActive(false);
		btnShareIOS.SetActive(false);
		btnShareFB.SetActive(false);
		btnShareVK.SetActive(false);
        if (btnShareWebgl != null)
        {
            btnShareWebgl.SetActive(false);
        }
		btnClose.SetActive(false);
		
		// Of the platform share buttons, only the Android one becomes btnShare and is shown.
		btnShare = btnShareAndroid;
        ALNOMEX.Log.Write("GUIWndShapShot", "btnShare==null: "+(btnShare ==null));
        if (btnShare != null)
        {
            btnShare.SetActive(true);
        }
	}

	private void SetData(Texture2D shot)
	{
		this.shot = shot;
		char[] invalidPathChars = System.IO.Path.GetInvalidFileNameChars();
		// DateTime.Now.ToString() is culture-formatted and can contain characters such as '/' or
		// ':' that are invalid in file names; each such character becomes '_'.
		string filename = DateTime.Now.ToString();
		for (int i = 0; i < invalidPathChars.Length; i++)
		{
			filename = filename.Replace(invalidPathChars[i], '_');
		}
		shotFileName = "AquaShot_" + filename + ".png";
		// The buttons start collapsed at zero scale.
		btnClose.transform.localScale = Vector2.zero;
		btnSave.transform.localScale = Vector2.zero;
        if (btnShare != null)
        {
            btnShare.transform.parent.localScale = Vector2.zero;
        }
		Camera guiCamera = SceneControl.Instance.guiCamera;
		// These are half-extents of the view: orthographicSize is half the height and times aspect
		// gives half the width. With size 5 and aspect 1.6 this is (8, 5), so close sits at the
		// top-right (8, 5) and save at (8 - btnSavePadding, -5).
		Vector2 gameSize = new Vector2(guiCamera.orthographicSize * guiCamera.aspect, guiCamera.orthographicSize);
		btnClose.transform.localPosition = new Vector3(gameSize.x, gameSize.y, -0.2f);
		btnSave.transform.localPosition = new Vector3(gameSize.x - this.btnSavePadding, -gameSize.y, -0.2f);
        if (btnShare != null)
        {
            btnShare.transform.parent.localPosition = new Vector3(gameSize.x - this.btnSharePadding, -gameSize.y, -0.2f);
        }
		// Scale is reset to measure the holder's native bounds, then set so it covers the view
		// plus 0.1. For example, (16 + 0.1) / x horizontally with the half-width of 8 above.
		shotHolder.scale = Vector3.one;
		float x = shotHolder.mRenderer.bounds.size.x;
		float y = shotHolder.mRenderer.bounds.size.y;
		shotHolder.scale = new Vector3((2f * gameSize.x + 0.1f) / x, (2f * gameSize.y + 0.1f) / y, 1f);
		shotRenderer.sprite = Sprite.Create(shot, new Rect(0f, 0f, (float)shot.width, (float)shot.height), new Vector2(0.5f, 0.5f));
		shotRenderer.transform.parent = shotHolder.transform;
		shotRenderer.transform.localPosition = new Vector3(0f, 0f, -0.1f);
		// Bounds are measured after parenting, and the shot is scaled so it spans exactly the view
		// width and height, 0.1 in front of the holder.
		x = shotRenderer.bounds.size.x;
		y = shotRenderer.bounds.size.y;
		shotRenderer.transform.localScale = new Vector3(2f * gameSize.x / x, 2f * gameSize.y / y, 1f);
		StartCoroutine(FlashEffect());
	}

	private IEnumerator FlashEffect()
	{
		flash.gameObject.SetActive(true);
		float time = FLASH_DURATION;
		// Alpha falls linearly from 1 to 0 over FLASH_DURATION seconds; after 0.25 s it is 0.75.
		// The zoom animation plays only when the flash ends.
		while (time > 0f)
		{
			flash.color = new Color(1f, 1f, 1f, time / FLASH_DURATION);
			yield return new WaitForEndOfFrame();
			time -= Time.deltaTime;
		}
		flash.gameObject.SetActive(false);
		ZoomAnimation.Play();
		yield break;
	}

	private void SaveImage()
	{
		Analytics.SnapshotSave();
		StartCoroutine(DoSaveImage());
	}

	private IEnumerator DoSaveImage()
	{
		Action onError = delegate()
		{
			WindowsController.Instance.CloseAllWindows(false);
			GUIErrorPopup.Show(Localize.Text("snapshot_save_error"), GUIWndSupport.SupportType.TECHNICAL, null, GUIErrorPopup.DecorType.none);
		};
		waitObject.SetActive(true);
		// Two end-of-frame waits let the wait indicator appear before the encoding and file
		// writing, which block.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		try
		{
			if (shot != null)
			{
				AndroidJavaClass jclass = new AndroidJavaClass("com.ixvevik.aquapolisgame.AquapolisApplication");
				string path = jclass.CallStatic<string>("GetPathToGallery", new object[] { shotFileName });
				// An existing file at the path is reused; a PNG is written only when none exists.
				// The gallery call happens in both cases.
				if (!System.IO.File.Exists(path))
				{
					byte[] bytes = shot.EncodeToPNG();
					FileStream fileStream = File.Create(path);
					fileStream.Write(bytes, 0, bytes.Length);
					fileStream.Close();
				}
				jclass.CallStatic("SaveSnapshotToGallery", new object[] { path });
				// After a save the button is switched off and its sprites turned black and white.
				btnSave.GetComponent<SpriteButton>().switchButtonOn(false);
				btnSave.GetComponentsInChildren<tk2dSprite>().ForEach(delegate(tk2dSprite s)
				{
					s.blackAndWhite = true;
				});
				GUIErrorPopup.Show(Localize.Text("snapshot_save_success"), GUIWndSupport.SupportType.NONE, null, GUIErrorPopup.DecorType.none);
			}
			else
			{
				// A missing texture and any exception both close all windows and show the save
				// error; exceptions are also reported.
				onError();
			}
		}
		catch (Exception e)
		{
			onError();
            ALNOMEX.Log.ReportException(e, false);
		}
		waitObject.SetActive(false);
		yield return new WaitForEndOfFrame();
		yield break;
	}

	private void ShareImage()
	{
        Analytics.SnapshotShare();
		StartCoroutine(DoShareImage());
	}

	private IEnumerator DoShareImage()
	{
		// With no texture the coroutine ends at once without showing the wait indicator.
		if (shot == null)
		{
			yield break;
		}
		waitObject.SetActive(true);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		try
		{
			AndroidJavaClass jclass = new AndroidJavaClass("com.ixvevik.aquapolisgame.AquapolisApplication");
			string path = jclass.CallStatic<string>("GetPathToGallery", new object[] { shotFileName });
			// Unlike saving, gallery registration and greying out the save button happen only when
			// the file is newly written. Sharing then uses that path with the user id.
			if (!System.IO.File.Exists(path))
			{
				byte[] bytes = shot.EncodeToPNG();
				FileStream fileStream = File.Create(path);
				fileStream.Write(bytes, 0, bytes.Length);
				fileStream.Close();
				jclass.CallStatic("SaveSnapshotToGallery", new object[] { path });
				btnSave.GetComponent<SpriteButton>().switchButtonOn(false);
				btnSave.GetComponentsInChildren<tk2dSprite>().ForEach(delegate(tk2dSprite s)
				{
					s.blackAndWhite = true;
				});
			}
			jclass.CallStatic("ShareImage", new object[] { path, GameInfo.UserId });
		}
		catch (Exception e)
		{
            ALNOMEX.Log.ReportException(e, false);
			WindowsController.Instance.CloseAllWindows(false);
			GUIErrorPopup.Show(Localize.Text("snapshot_share_error"), GUIWndSupport.SupportType.TECHNICAL, null, GUIErrorPopup.DecorType.none);
		}
		waitObject.SetActive(false);
		yield break;
	}
}
