/*
 * Builds a horizontally paged news window by cloning a template item: an optional update entry
 * takes the first page, then each news entry takes the next. A required update locks the window
 * without scrolling or a close button and skips the news. Closing tells the backend the news was
 * viewed and logs the reply.
 */
using System.Collections.Generic;
using UnityEngine;

using ALNOMEX;

public class GUIWndNews : GUIWindow
{
	public struct Data
	{
		public List<NewsItem> news;
		public NewsProcessor.UpdateNewsEntry update;

		public Data(List<NewsItem> news, NewsProcessor.UpdateNewsEntry update)
		{

			this.update = update;
			this.news = news;
		}

	}

	private const float dotSpacing = 0.1f;
	public tk2dTextMesh mainLabel;
	public GameObject closeBtn;
	public Scroll scroll;
	public GameObject itemInstance;
	private float itemSize;
	private float itemSpacing;
	private List<GUIWndNewsItem> items = new List<GUIWndNewsItem>();

	public void SetData(Data data)
	{
		itemInstance.SetActive(true);
		var news = data.news;
		var update = data.update;
		itemSize = itemInstance.GetComponent<Renderer>().bounds.size.x;
		// Ratio of viewport width to item width, so itemSpacing * itemSize is one viewport width
		// per page.
		itemSpacing = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.x / itemSize;
		var offset = 0;
		if (update != null)
		{
			offset = 1;
			var updateObject = Instantiate(itemInstance);
			updateObject.transform.parent = itemInstance.transform.parent;
			updateObject.transform.localPosition = Vector3.zero;
			var updateItem = updateObject.GetComponent<GUIWndNewsItem>();
			updateItem.Init(this, update);
			items.Add(updateItem);
			if (update.update_required)
			{
				closingProhibited = true;
				itemInstance.SetActive(false);
				scroll.Active = false;
				closeBtn.SetActive(false);
				// Returns before the news are built and the scroll is committed, so only the
				// update item shows.
				return;
			}
		}
		for (var i = 0; i < news.Count; i++)
		{
			var inst = Instantiate(itemInstance);
			inst.transform.parent = itemInstance.transform.parent;
			// With a viewport width of 4 and offset 1, news item 0 sits at x = 4.
			inst.transform.localPosition = new Vector3(itemSpacing * itemSize * (i + offset), 0, 0);
			var item = inst.GetComponent<GUIWndNewsItem>();
			item.Init(this, news[i]);
			items.Add(item);
		}
		itemInstance.SetActive(false);
		scroll.onScrollToPage += onScrollToPage;
		scroll.pagesCount = news.Count + offset;
		// Page size is the viewport width in texels.
		scroll.pageSize = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.x / SceneControl.texelSize;
		scroll.Commit();
	}

	public override void Close()
	{
		base.Close();
		BackEndRequest.CallWithSession("news.viewed", null, delegate(JsonObject json) { ALNOMEX.Log.Write("GUIWndNews", "news.viewed responce: " + json);}, delegate(BackEndResult result) { ALNOMEX.Log.Write("GUIWndNews", "news.viewed FAILED: " + result.fatalError);});
	}

	void onScrollToPage(int page)
	{
	}
}
