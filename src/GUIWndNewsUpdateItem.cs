/*
 * Lays out an update announcement: a header, a two-column grid of feature lines each paired with a
 * star, and an optional preview image. Show wraps its arguments in a ShowContext, and SetData
 * builds the grid by cloning template label and star objects, then hides the templates. SetData
 * also copies the update-required flag into window.closingProhibited. A required update therefore
 * keeps the window open until Buy opens the market page and closes it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIWndNewsUpdateItem : MonoBehaviour 
{
	public GUIWndNews window;
	public Renderer preview;
	public tk2dTextMesh header;
	public tk2dTextMesh lblFeatureInstance;
	public GameObject featureStarInstance;
	/// <summary>
	/// xStep is the offset between the two columns; yStep is the downward offset between rows.
	/// </summary>
	public float      xStep;
	public float      yStep;
	
	private ShowContext showContext;
	
	private class ShowContext
	{
		public int dateTime;
		public string header;
		public string[] textClauses;
		public string imageUrl;
		public Texture2D imageTexture;
		public bool bUpdateRequired;
	}
	
	public void Show(int dateTime, string header, string[] textClauses, string imageUrl, bool bUpdateRequired, Texture2D texture = null)
	{
		var newContext = new ShowContext 
		{
			dateTime = dateTime,
			header = header,
			textClauses = textClauses == null ? new string[0] : textClauses,
			imageUrl = imageUrl,
			imageTexture = texture,
			bUpdateRequired = bUpdateRequired
		};
		SetData(newContext);
	}
	
	private void SetData(ShowContext showContext)
	{
		this.showContext = showContext;
		if (this.showContext != null)
		{
			Utilities.setText(header, this.showContext.header);
			
			// i counts only non-empty clauses, so skipped entries leave no gaps in the grid.
			int i = 0;
			foreach (var textClause in this.showContext.textClauses) {
				if (textClause.IsNullOrEmpty()) continue;
				
				var wayPoint = GameObject.Instantiate(featureStarInstance);
				var record = GameObject.Instantiate( lblFeatureInstance.gameObject ).GetComponent<tk2dTextMesh>();
				
				wayPoint.transform.parent = featureStarInstance.transform.parent;
				record.transform.parent = lblFeatureInstance.transform.parent;
				// i % 2 picks the column and i / 2 the row; for example, i = 3 lands one xStep
				// right and one yStep below the template.
				wayPoint.transform.position = featureStarInstance.transform.position + new Vector3(xStep * (i % 2), -yStep * (i / 2), 0);
				record.transform.position = lblFeatureInstance.transform.position + new Vector3(xStep * (i % 2), -yStep * (i / 2), 0);

				Utilities.setText(record, textClause);
				i++;
			}
			// The templates are hidden only after all clones have been made from them, and the
			// clones stay under the same parents.
			lblFeatureInstance.gameObject.SetActive(false);
			featureStarInstance.gameObject.SetActive(false);
			
			preview.gameObject.SetActive(false);
			// A texture passed in is shown only when imageUrl is also non-empty.
			if (preview != null && !string.IsNullOrEmpty(this.showContext.imageUrl)) {
				if (this.showContext.imageTexture != null) {
					SetImage(this.showContext.imageTexture);
				} else StartCoroutine(DownloadImage(this.showContext.imageUrl));
			}
			// When an update is required, the window cannot be closed by the usual means.
			window.closingProhibited = showContext.bUpdateRequired;
		}
	}
	public void Buy()
	{
		Core.OpenURL(GameInfo.MARKET_GAME_URL, 0.3f);
		window.CloseSelf();
	}
	
	IEnumerator DownloadImage(string url)
	{
		var www = new WWW(new Uri(url).ToString());
		yield return www;
		
		var success = true;
		if (www.error != null) {
			ALNOMEX.Log.Trace("WWW DownloadNewsImage :" + www.error);
			success = false;
		} else if (www.texture == null) {
			ALNOMEX.Log.Trace("WWW DownloadNewsImage : texture null " + url);
			success = false;
		};
		if (success) {
			SetImage(www.texture);
		}
	}
	
	private void SetImage(Texture2D tex)
	{
		// Unlike GUIWndNewsItem, this writes the texture into the shared material itself, so every
		// renderer using that material shows it.
		preview.sharedMaterial.mainTexture = tex;
		preview.sharedMaterial.mainTexture.mipMapBias = 0.0f;
		preview.gameObject.SetActive(true);
	}
}
