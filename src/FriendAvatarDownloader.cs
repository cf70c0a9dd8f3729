/*
 * Loads a remote avatar image into a renderer's material, using a coroutine run on the owner
 * MonoBehaviour. The constructor starts the download at once, or shows a stub image when the URL
 * is null or empty. A failed request is retried every 5 seconds until it succeeds or the avatar
 * renderer is gone. If no texture arrives, the stub image is used instead. Stop cancels a download
 * that is still running.
 */
using UnityEngine;
using System;
using System.Collections;


public class FriendAvatarDownloader
{
    MonoBehaviour owner;
    public string url{get; private set;}
    Coroutine download;

    Renderer avatar;
    GameObject waitAnimation;
    UserGender gender;

	public FriendAvatarDownloader(
	                              MonoBehaviour owner, Renderer avatar, string url,
	                              GameObject waitAnimation = null, UserGender gender = UserGender.Undefined)
	{
		this.url = url;
		this.owner = owner;
		this.avatar = avatar;
		this.waitAnimation = waitAnimation;
		this.gender = gender;

		if (waitAnimation != null)
		{
			waitAnimation.SetActive(false);
		}

		if (url.IsNullOrEmpty())
		{
			SetStubImage();
		}
		else
		{ 
			download = owner.StartCoroutine(DownloadImage(url));
		}
	}
	
	void Trace(string message)
	{
	}

	void SetStubImage()
    {
		Trace("Setting stub image.");
        if (avatar != null && avatar.gameObject != null)
        {
			// A new material is made from the shared one, so only this renderer's texture changes.
			Material newMat = new Material(avatar.sharedMaterial);
			// Male maps to 1 and Female to 2; any other gender gets Random.Range(1, 4), which
			// returns 1, 2 or 3 because the upper bound is exclusive.
			int stubIndex = gender == UserGender.Male ? 1 : (gender == UserGender.Female ? 2 : UnityEngine.Random.Range(1, 4));
			newMat.mainTexture = CGResourceLoader.Load("random_avatar0"+stubIndex) as Texture;
            avatar.sharedMaterial = newMat;
            avatar.enabled = true;
            avatar.gameObject.SetActive(true);
        }
        if (waitAnimation != null)
            waitAnimation.SetActive(false);
    }

    public void Stop()
    {
        if (download != null && owner != null)
        {
            owner.StopCoroutine(download);
            download = null;
        }
    }

    IEnumerator DownloadImage(string url)
    {
        Trace("DownloadImage: "+url);
        // Unity's null check is also true for a destroyed renderer.
        if (avatar == null || avatar.gameObject == null)
        {
            Trace("Download terminated because of target Render component avatar==null");
            yield break;
        }

        // The avatar is hidden, and one frame is let through before the wait animation appears.
        avatar.gameObject.SetActive(false);
		yield return new WaitForEndOfFrame();

        if (waitAnimation != null)
            waitAnimation.SetActive(true);

        WWW www;
        while (true)
        {
            www = new WWW(new System.Uri(url).ToString());
            yield return www;

            if (avatar == null || www.error == null)
                break;
            yield return new WaitForSeconds(5);
        }

        if (waitAnimation != null)
            waitAnimation.SetActive(false);

        if (www.error == null && www.texture != null)
        {
            Material newMat = new Material(avatar.sharedMaterial);
            newMat.mainTexture = www.texture;
            avatar.sharedMaterial = newMat;

            avatar.gameObject.SetActive(true);
            avatar.enabled = true;
        }
        else
        {
            ALNOMEX.Log.Error("FriendAvatarDownloader", new object[]{ "DownloadImage: FAILED with error="+www.error });
            SetStubImage();
        }
    }
}
