/*
 * Lays out owned collection items on a stack of shelves, with one clone of a template item for
 * each collection whose stored count is positive, in ascending Level order. Awake measures the
 * first shelf and the template to get the slot width, the leftmost slot centre and the item's
 * height above a shelf, then builds the pane. RefreshCollections destroys all clones and builds
 * again. While busy is set, BuyItem does not open the purchase window.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class BigStorageToolsTab : MonoBehaviour, IStorageTab
{
	[HideInInspector]
	public bool busy;
	
	public GUICollectionItem collectionItem;
	public GameObject[] shelfs;

	public GameObject scrollDot;
	public GameObject scrollContainer;

	public GameObject scrollMarker;
	public Scroll scroll;

	public int COLS = 5;

	float stepX;
	float startX;
	float boxYOffsetFromShelf;

	int ROWS;

	List<GUICollectionItem> items = new List<GUICollectionItem>();


	public void ActivateTab()
	{
		RefreshCollections();
	}

	public void DeactivateTab()
	{
    scroll.Active = false;
	}

  public void ShowItem(string itemName)
  {
  }

	void Awake()
	{
		collectionItem.gameObject.SetActive(false);
		busy = false;

		ROWS = shelfs.Length;

		// stepX divides the first shelf's width into COLS slots; startX is the centre of the
		// leftmost slot.
		stepX = shelfs[0].GetComponent<Renderer>().bounds.size.x / COLS;
		startX = shelfs[0].transform.localPosition.x - shelfs[0].GetComponent<Renderer>().bounds.size.x / 2.0f + stepX / 2.0f;

		boxYOffsetFromShelf = collectionItem.transform.localPosition.y - shelfs[0].transform.localPosition.y;

    BuildCollectionsPane();
	}

  void BuildCollectionsPane()
  {
    List<CollectionData> colectionsData = new List<CollectionData>(DataCore.Instance.collectionData.Values);
    // Collections with Level int.MinValue get int.MaxValue so they sort last; this changes the
    // shared CollectionData objects themselves.
    foreach (var cData in colectionsData)
      if (cData.Level == int.MinValue)
        cData.Level = int.MaxValue;
    colectionsData = colectionsData.OrderBy(t => t.Level).ToList();

    int idx = 0;
    foreach (var collectionData in colectionsData)
      if (DataCore.Instance.collectionStorage.ContainsKey(collectionData.Name) &&
        DataCore.Instance.collectionStorage[collectionData.Name] > 0)
      {
        AddNewItem(collectionData, idx);
        ++idx;
      }

    // Each scroll page is one column of ROWS items.
    scroll.pagesCount = (int)Mathf.Ceil((float)idx / (float)ROWS);
    scroll.pageSize = stepX / SceneControl.texelSize;

    scroll.Commit();
    // Scrolling is on only when the items fill every shelf slot.
    scroll.Active = idx >= COLS * ROWS;
    scroll.updateArrowsVisibility();

    scroll.enableArrows = false; // disable arrows for this object
  }


  void AddNewItem(CollectionData cItem, int i)
  {
    GameObject newObj = GameObject.Instantiate(collectionItem.gameObject);
    newObj.SetActive(true);
    newObj.transform.parent = scrollContainer.transform;
    newObj.layer = collectionItem.gameObject.layer;
    newObj.transform.localPosition = GetItemPosFromIndex(i);

    items.Add(newObj.GetComponent<GUICollectionItem>());
    if (cItem != null) items.Last().SetItem(cItem);
  }

	Vector3 GetItemPosFromIndex(int index)
	{
		// The first COLS × ROWS items fill shelves row by row; later ones go column by column.
		// With 5 columns and 3 shelves, index 16 gives x = 16 / 3 = 5 and y = 16 % 3 = 1.
		int x = (index < (COLS * ROWS)) ? index % COLS : index / ROWS;
		int y = (index < (COLS * ROWS)) ? index / COLS : index % ROWS;

		return new Vector3(stepX * x + startX, 
						   shelfs[y].transform.localPosition.y + boxYOffsetFromShelf, 
						   -0.01f);
	}

  public void BuyItem(string itemKey)
  {
    if (busy) return;

    var data = DataCore.Instance.collectionData[itemKey];
    WindowsController.EnqueueWindow(Prefabs.WndCollectionBuy, data);
  }

	public void RefreshCollections()
	{
		foreach(GUICollectionItem item in items)
		{
			Destroy(item.gameObject);
		}
		items.Clear();

    BuildCollectionsPane();
	}
}
