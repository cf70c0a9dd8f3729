/*
 * Update-notice window. Show packages the announcement into a ShowContext and queues the window
 * only once the tutorial is finished, and the window receives the context through SetData. Start
 * lists each text clause as a star-and-label row, picks the required or optional update layout,
 * and blocks closing when the update is required. It also downloads the preview image in a
 * coroutine that reveals the preview when done.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIWndUpdate : GUIWindow
{
	public Renderer preview;
	public GameObject updateNowContainer;
	public GameObject updateContainer;
    public GameObject charContainer;
	
	public tk2dTextMesh lblFeatureInstance;
	public GameObject featureStarInstance;

	class ShowContext
	{
		public int dateTime;
		public string header;
		public string[] textClauses;
		public string imageUrl;
		public bool bUpdateRequired;
	}

	ShowContext showContext;

	public static void Show(int dateTime, string header, string[] textClauses, string imageUrl, bool bUpdateRequired)
	{
		// Null clauses become an empty array so Start can iterate without a check.
		var ctx = new ShowContext
		{
			dateTime = dateTime,
			header = header,
			textClauses = textClauses != null ? textClauses : new string[]{},
			imageUrl = imageUrl,
			bUpdateRequired = bUpdateRequired,
		};
		
        if (DataCore.tutorialFinished)
        {
            WindowsController.EnqueueWindow(Prefabs.WndUpdateGame, ctx);
        }
	}
	
	private void SetData(ShowContext showContext)
	{
		this.showContext = showContext;
	}

	protected override void Start()
	{
		// With no context set, Start leaves all templates and containers as authored.
		if (showContext != null) {
			float curAddChildLocPosY = featureStarInstance.transform.localPosition.y;
			float curAddChildLabelPosY = lblFeatureInstance.transform.localPosition.y;
		
			foreach (string s in showContext.textClauses)
			{
				GameObject sign = Instantiate(featureStarInstance);
				tk2dTextMesh label = Instantiate(lblFeatureInstance.gameObject).GetComponent<tk2dTextMesh>();
				sign.transform.parent = featureStarInstance.transform.parent;
				label.transform.parent = lblFeatureInstance.transform.parent;
				sign.transform.localPosition = new Vector3(featureStarInstance.transform.localPosition.x, curAddChildLocPosY,
						                                   featureStarInstance.transform.localPosition.z);
				label.transform.localPosition = new Vector3(lblFeatureInstance.transform.localPosition.x, curAddChildLabelPosY,
						                                    lblFeatureInstance.transform.localPosition.z);
				Utilities.setText(label, s);
			
				// Rows step down by 0.13 each, so the third clause sits 0.26 below the template.
				float rowStep = 0.13f;
				curAddChildLabelPosY -= rowStep;
				curAddChildLocPosY -= rowStep;
			}
			lblFeatureInstance.gameObject.SetActive(false);
			featureStarInstance.gameObject.SetActive(false);
			
			updateNowContainer.SetActive(showContext.bUpdateRequired);
			updateContainer.SetActive(!showContext.bUpdateRequired);

            if (charContainer != null)
            {
            	CharacterData.BuildCharacterAbout(charContainer, "fish_04_phone", CharacterData.charPresentType.CHARACTER_QUEST);
            }

			if (showContext.bUpdateRequired)
			{
				WindowsController.EnqueueWindow(Prefabs.WndUpdateGame, showContext);
			}
			
			//// Hide image until it is retrieved
			preview.gameObject.SetActive(false);
			
			if (preview != null
	        && !string.IsNullOrEmpty(showContext.imageUrl))
	        {
	    		StartCoroutine(DownloadImage(showContext.imageUrl));
	        }
			
			//// Based on Update Request
			closingProhibited = showContext.bUpdateRequired;
		}
	}
	
	public void Buy()
	{
		Core.OpenURL("https://play.google.com/store/apps/details?id=com.ixvevik.aquapolisgame", 0.3f);
		CloseSelf();
	}
	
	IEnumerator DownloadImage(string url)
	{
	    // The string is round-tripped through Uri; new Uri throws on a malformed url before any
	    // request starts.
	    var www = new WWW(new Uri(url).ToString());
	    yield return www;

	    bool success = true;
	    
	    // check for errors
	    if (www.error != null)
	    {
			ALNOMEX.Log.Trace("WWW DownloadNewsImage :" + www.error);
	        success = false;
	    }
	    else if (www.texture == null)
	    {
	        ALNOMEX.Log.Trace("WWW DownloadNewsImage : texture null " + url);
	        success = false;
	    }
	    
	    // On failure the material keeps its previous texture, and the preview is still shown
	    // below.
	    if (success)
	    {
	        // sharedMaterial is the material asset used by every renderer that shares it, so the
	        // new texture appears on all of them.
	        preview.sharedMaterial.mainTexture = www.texture;
	        preview.sharedMaterial.mainTexture.mipMapBias = 0.0f;
	    }
	    
	    preview.gameObject.SetActive(true);
	}
}
