// The promos roundabout (GUIWndPromosRoundabout): the black Friday packs, one GUIWndAutoPromoAction page each, in a roundabout scroll.
using UnityEngine;

/// <summary>
/// The promos roundabout. Start makes one page per black Friday info from a hidden template, adds
/// the pages to the scroll and commits it. When no pages were made, the window closes itself.
/// </summary>
public class GUIWndPromosRoundabout : GUIWindow
{
	public RoundaboutScroll scroll;
	public GUIWndAutoPromoAction pageTemplate;

	protected override void Start()
	{
		base.Start();
		if (pageTemplate == null || scroll == null)
			return;
		pageTemplate.gameObject.SetActive(false);
		foreach (var info in DataCore.Instance.blackFridayEvent.infos)
		{
			var go = Instantiate(pageTemplate.gameObject);
			go.transform.parent = scroll.transform;
			var page = go.GetComponent<GUIWndAutoPromoAction>();
			// The page gets its roundabout before it is switched on and filled.
			page.roundabout = this;
			go.SetActive(true);
			page.SetData(this, info);
			scroll.items.Add(go);
		}
		// Commit runs once, after all pages have been added.
		scroll.Commit();
		if (scroll.items.Count == 0)
			CloseRoundabout();
	}

	public void CloseRoundabout()
	{
		// The prohibition flag is cleared first so that CloseSelf can close the window.
		closingProhibited = false;
		CloseSelf();
	}
}
