/*
 * Shows every collection from DataCore as an item on shelves, arranged in pages of ROWS by COLS
 * slots inside a horizontal scroll. Start measures the first shelf to derive slot width and left
 * edge, creates one item per collection, and adds page dots whose marker follows onScrollToPage.
 * Collections whose names are keys in collectionStorage are placed first, then the rest, each
 * group ordered by Level. Becoming inactive sets busy and stops scrolling; becoming active
 * destroys and rebuilds all items so the order reflects current storage.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GUIWndCollections : GUIWindow
{
    public GUICollectionItem collectionItem;

    /// <summary>
    /// Columns per shelf; raised to 6 on phones before base.Start and the layout math run.
    /// </summary>
    int COLS = 5;

    [HideInInspector]
    public bool busy = false;

    private GUICollectionItem[] items;

    public GameObject[] shelfs;
    private GameObject[] scrollDots;

    public GameObject scrollDot;
    public GameObject scrollMarker;

    public Scroll scroll;
    public GameObject scrollContainer;

    float stepX;
    float startX;
    float boxYOffsetFromShelf;
    int ROWS;

    protected override void Start()
    {
        if (Utilities.isDevicePhone())
        {
            COLS = 6;
        }
        
        base.Start();

        collectionItem.gameObject.SetActive(false);

        busy = false;

        ROWS = shelfs.Length;

        // Example: a shelf 3.0 wide with COLS 5 gives stepX 0.6 and startX = shelfX - 1.5 + 0.3,
        // the centre of the leftmost slot.
        stepX = shelfs[0].GetComponent<Renderer>().bounds.size.x / COLS;
        startX = shelfs[0].transform.localPosition.x - shelfs[0].GetComponent<Renderer>().bounds.size.x / 2 + stepX / 2;
        boxYOffsetFromShelf = collectionItem.transform.localPosition.y - shelfs[0].transform.localPosition.y;
        
	    items = new GUICollectionItem[DataCore.Instance.collectionData.Count];
        
        BuildCollectionsPane();

        // Integer division plus one: 23 collections with 2 shelves and 5 columns gives 23 / 10 + 1
        // = 3 pages.
        int pageAmount = DataCore.Instance.collectionData.Count / (ROWS * COLS) + 1;

        scroll.pagesCount = pageAmount;

        if (pageAmount > 1)
        {
            scroll.onScrollToPage += onScrollToPage;

            scrollDots = new GameObject[pageAmount];
            
            for (int i = 0; i < pageAmount; i++)
            {
                GameObject sDotGO = Instantiate(scrollDot);
                sDotGO.transform.parent = transform;
                // Dots are spaced 20 × 0.003125 apart and centred on x 0: with 3 pages they sit at
                // -0.0625, 0 and 0.0625.
                sDotGO.transform.localPosition = new Vector3(-(pageAmount - 1) * 10 * 0.003125f + 20 * i * 0.003125f, scrollDot.transform.localPosition.y, -0.01f);
                scrollDots[i] = sDotGO;
            }
        }
        else
        {
            scrollMarker.gameObject.SetActive(false);
        }
        scrollDot.gameObject.SetActive(false);

        // One page spans the full shelf width, converted from local units through
        // SceneControl.texelSize.
        scroll.pageSize = stepX * COLS / SceneControl.texelSize;
        scroll.Commit();
    }

    void BuildCollectionsPane()
    {
        List<CollectionData> collections = new System.Collections.Generic.List<CollectionData>(DataCore.Instance.collectionData.Values);
        foreach (var cData in collections)
        {
            // A Level of int.MinValue is rewritten to int.MaxValue so those entries sort last.
            // This changes the shared CollectionData objects, not only the copied list.
            if (cData.Level == int.MinValue)
            {
                cData.Level = int.MaxValue;
            }
        }
        collections = collections.OrderBy(t => t.Level).ToList();
        int index = 0;
        // Two passes over the sorted list: owned collections take the first indices, unowned ones
        // follow, and each group keeps the Level order.
        foreach (var cData in collections)
        {
            if (DataCore.Instance.collectionStorage.ContainsKey(cData.Name))
            {
                AddNewItem(cData, index);
                index++;
            }
        }
        foreach (var cData in collections)
        {
            if (!DataCore.Instance.collectionStorage.ContainsKey(cData.Name))
            {
                AddNewItem(cData, index);
                index++;
            }
        }
    }

    private void AddNewItem(CollectionData cItem, int i)
    {
        GameObject newItem = Instantiate(collectionItem.gameObject);
        newItem.SetActive(true);
        newItem.transform.parent = scrollContainer.transform;
        newItem.layer = collectionItem.gameObject.layer;
        newItem.transform.localPosition = GetItemPosFromIndex(i);
        items[i] = newItem.GetComponent<GUICollectionItem>();
        if (cItem != null)
        {
            items[i].SetItem(cItem);
        }
    }

    /// <summary>
    /// Index to slot: index / (ROWS*COLS) shifts x by whole page widths, index % COLS is the
    /// column, and (index % page size) / COLS picks the shelf. With ROWS 2 and COLS 5, index 17
    /// lands on page 1, column 2, shelf 1.
    /// </summary>
    private Vector3 GetItemPosFromIndex(int index)
    {
        return new Vector3(stepX * COLS * (index / (ROWS * COLS)) + stepX * (index % COLS) + startX, shelfs[index % (COLS * ROWS) / COLS].transform.localPosition.y + boxYOffsetFromShelf, -0.01f);
    }

    private void onScrollToPage(int Page)
    {
        scrollMarker.transform.localPosition = scrollDots[Page].transform.localPosition + new Vector3(0, 0, -0.01f);
    }

    /// <summary>
    /// Ignored while busy or when another window is active. Clicking an item whose icon is not
    /// currently rendered closes this window instead. Otherwise a purchase window is queued and
    /// filled with that collection's data.
    /// </summary>
    public void BuyItem(string itemKey)
    {
        if (busy || WindowsController.Instance.activeWindow != this)
            return;
        foreach (GUICollectionItem item in items)
        {
            if (item.itemData.Name == itemKey && !item.icon.GetComponent<Renderer>().isVisible)
            {
                CloseSelf();
                return;
            }
        }

        WindowsController.EnqueueWindow<GUIWindow>(Prefabs.WndCollectionBuy,
			delegate(GUIWindow wnd) {
				((GUICollectionItemBuy) wnd).SetData(DataCore.Instance.collectionData[itemKey]);
		}, WindowsController.QueueFlags.IgnoreGameState)
		;
    }

    public override void WindowIsInactive()
    {
        busy = true;
        scroll.Active = false;
    }

    public override void WindowIsActive()
    {
        busy = false;
        scroll.Active = true;

        RefreshCollections();
    }

    /// <summary>
    /// Destroys the items at indices 0 to collectionData.Count - 1, then rebuilds them into the
    /// same items array, which was sized from that count at Start.
    /// </summary>
    public void RefreshCollections()
    {
        for (int i = 0; i < DataCore.Instance.collectionData.Count; i++)
        {
            Destroy(items[i].gameObject);
        }
        BuildCollectionsPane();
    }
}
