/*
 * Posts a text, link and photo mediatopic. SetParameters must run first to build the media items.
 * Run posts them with no callbacks, waits one frame, then reports Finished with true whatever the
 * post's outcome.
 */
using UnityEngine;
using System.Collections;

public class OdnoklassnikiPostTask : Task
{
	public event System.Action<bool> Finished;

	private SocialPlugins.OKSdk.MediaItem[] _parameters;

	public void SetParameters(string text, string link, string picture)
	{
		_parameters = new SocialPlugins.OKSdk.MediaItem[]
		{
			new SocialPlugins.OKSdk.MediaText() { text = text },
			new SocialPlugins.OKSdk.MediaLink() { link = link },
			new SocialPlugins.OKSdk.MediaPhoto()
			{
				list = new SocialPlugins.OKSdk.MediaPhoto.Item[]
				{
					new SocialPlugins.OKSdk.MediaPhoto.Photo()
					{
						value = picture
					}
				}
			}
		};
	}

	public override IEnumerator Run()
    {
		SocialPlugins.OKSdk.PostMediatopic(_parameters, null, null);
		yield return null;
		Finished.Fire(true);
    }
}
