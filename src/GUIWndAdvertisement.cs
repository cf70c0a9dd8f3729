/*
 * Ad window that shows a banner from a CGAdProvider video and can open its market link. Closing
 * stays blocked until ToMarket or ForceClose lifts the block.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class GUIWndAdvertisement : GUIWindow
{
	#region Fields
	public Renderer baner;
	private string banerUrl = string.Empty;
	private string marketUrl = string.Empty;
	#endregion


	#region MonoBehavior
	#endregion


	#region Public methods
	#endregion

	#region Private Methods
	private void SetData(CGAdProvider.CGAdVideo video)
	{
		closingProhibited = true;
		marketUrl = video.destination;
		banerUrl = video.baner;
		baner.enabled = false;
		// The banner stays hidden until the image callback arrives.
		video.GetImage(SetImage);
		Analytics.AdVideoWindowOpened(banerUrl, marketUrl);
	}
	
	private void ToMarket()
	{
		
		if (!marketUrl.IsNullOrEmpty())
		{
			Analytics.AdVideoToMarket(banerUrl, marketUrl);
			Core.OpenURL(marketUrl, 0.3f);
		}
		
		ForceClose();
	}
	
	private void ForceClose()
	{
		closingProhibited = false;
		CloseSelf();
	}
	
	private void SetImage(Texture2D texture)
	{
		// Unity's null comparison is true for a destroyed window, so an image arriving after close
		// is ignored. The material is copied so the texture doesn't change the shared material
		// used elsewhere.
		if (this == null) return;

		var mat = new Material(baner.sharedMaterial);
		mat.mainTexture = texture;
		mat.mainTexture.mipMapBias = 0;
		baner.sharedMaterial = mat;
		baner.enabled = true;
	}
	#endregion

	
}
