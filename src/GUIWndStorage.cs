/*
 * Storage window that shows the products in dataCore.productStorage as a grid of cards cloned from
 * a template card, and sells storage expansions. refreshStorage rebuilds the grid from scratch: it
 * destroys old cards, removes empty entries from storage and sorts by total sell value. It places
 * non-ingredients before ingredients, sets the scroll length and updates the cell labels and
 * expand button. It runs in Awake, on each activation and after a paid expansion. ExpandStorage
 * uses nStorageUpgradeItem, which refreshStorage sets.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
 
public class GUIWndStorage : GUIWindow
{
	public GUIProductionSellPresent productInfo;
	public Scroll scroll;
	public GameObject scrollCamera;
	
	public tk2dTextMesh lblFreeCells;
	public tk2dTextMesh lblTotalCells;
	
	public GameObject btnExpand;
	public tk2dTextMesh lblExpandCost;
	public tk2dTextMesh lblExpandDescr;
	public GameObject rubyOnButton;
	public GameObject coinOnButton;

	private List<GUIProductionSellPresent> productsInfo;
	private Bounds cardBounds;
	private int COLS = 4;
	private int CELLS_ON_PAGE = 8;
	private float CELLS_SPACING_X = 1.06f;
	private float CELLS_SPACING_Y = 1.06f;

    protected override void Awake()
    {
        base.Awake();

		// Phones get five columns and ten cells per first page, i.e. still two rows.
		if (Utilities.isDevicePhone())
		{
			CELLS_SPACING_X = 1.06f;
			CELLS_SPACING_Y = 1.01f;
			COLS = 5;
			CELLS_ON_PAGE = 10;
		}
	
		productsInfo = new List<GUIProductionSellPresent>();
		cardBounds = productInfo.back.GetComponent<Renderer>().bounds;
		refreshStorage();
    }

	private void refreshStorage()
	{
		
		// Only clones are in productsInfo; the template productInfo is kept and hidden later.
		while (productsInfo.Count > 0)
		{
			Destroy(productsInfo[0].gameObject);
			productsInfo.RemoveAt(0);
		}	
		
		int nNumCell = 0;
		int nCount = 0;
		
		// удаляем бренды которые кончились
		List<string> emptyProducts = dataCore.productStorage.Where(pair => pair.Value <= 0).Select(pair=>pair.Key).ToList();
		foreach (var productName in emptyProducts)
			dataCore.productStorage.Remove(productName);
		// сортируем по деньгам
		List<KeyValuePair<string, int>> nProducts = dataCore.productStorage.ToList(); 
		
		// Descending by sell price times count, so 3 units at 10 (30) come before 1 unit at 20
		// (20).
		nProducts.Sort((x, y) => -((dataCore.productData[x.Key].getSellPrice()*x.Value).CompareTo(dataCore.productData[y.Key].getSellPrice()*y.Value)));
		
		// A scroll page is one card column wide in texels, so pagesCount below counts columns.
		scroll.pageSize = cardBounds.size.x * CELLS_SPACING_X / SceneControl.texelSize;
		
		// не ингридиенты
		foreach (var p in (nProducts.FindAll(p=> !ProductData.ObjectByName(p.Key).IsIngridient)))
		{
			int nProdNumber = p.Value;
			if (nProdNumber > 0)
			{
				nCount += nProdNumber;
				// Products past availibleStorageCells still advance nNumCell and nCount but get no
				// card. nCount sums units, not cards, so free cells are total cells minus held
				// units.
				if (nNumCell < dataCore.availibleStorageCells)
					AddCell(nNumCell, p.Key, nProdNumber);
				nNumCell++;
			}
		}
		// ингридиенты
		foreach (var p in (nProducts.FindAll(p => ProductData.ObjectByName(p.Key).IsIngridient)))
		{
			int nProdNumber = p.Value;
			if (nProdNumber > 0)
			{
				nCount += nProdNumber;
				if (nNumCell < dataCore.availibleStorageCells)
					AddCell(nNumCell, p.Key, nProdNumber);
				nNumCell++;
			}
		}
		
		productInfo.gameObject.SetActive(false);
		
		nStorageUpgradeItem = dataCore.CurrentStorageUpgradeItemIndex();
		if (nStorageUpgradeItem != -1)
		{
			Utilities.setText(lblExpandDescr, Localize.Text("Buy", null) + " " + 
				dataCore.storageUpgradeItems[nStorageUpgradeItem].nCells + " " + Localize.Text(Utilities.GetYacheykiStringRus(dataCore.storageUpgradeItems[nStorageUpgradeItem].nCells), null) + " " +
				Localize.Text("for", null) + " ");
			Utilities.setText(lblExpandCost, dataCore.storageUpgradeItems[nStorageUpgradeItem].nPrice + "");
			rubyOnButton.SetActive(dataCore.storageUpgradeItems[nStorageUpgradeItem].isPriceInRubies);
			coinOnButton.SetActive(!dataCore.storageUpgradeItems[nStorageUpgradeItem].isPriceInRubies);
			
			
			btnExpand.SetActive(true);
			alignObjectGroups();
		}
		else
			btnExpand.SetActive(false);

		// Fewer entries than a first page fills gives COLS columns. Otherwise each extra column
		// holds CELLS_ON_PAGE / COLS entries. Tablet example with 11 entries: 4 + (11 - 8 + 1) / 2
		// = 6.
		if (dataCore.productStorage.Count < CELLS_ON_PAGE)
		{
			scroll.pagesCount = COLS;
		}
		else
		{
			scroll.pagesCount = COLS + (dataCore.productStorage.Count - CELLS_ON_PAGE + 1) / (CELLS_ON_PAGE / COLS);
		}

		scroll.Commit();

		Utilities.setText(lblFreeCells, Mathf.Max(0, (int) dataCore.availibleStorageCells - nCount) + "");
		Utilities.setText(lblTotalCells, dataCore.availibleStorageCells + "");
		// The expand button stays only while free space is 20% or less; 10 free of 40 is 0.25, so
		// it is hidden.
		if ((dataCore.availibleStorageCells - nCount) / (float)dataCore.availibleStorageCells > 0.2f)
			btnExpand.SetActive(false);

		alignObjectGroups();
	}
	
	/// <summary>
	/// First-page cells fill row by row; later cells fill top to bottom, continuing the column
	/// count. Tablet example: cell 5 is x 1, y 1; cell 8 is x 4, y 0; cell 9 is x 4, y 1.
	/// </summary>
	float getXForCell(int n)
	{
		return n >= CELLS_ON_PAGE ? Mathf.Floor(n / (CELLS_ON_PAGE / COLS)) : n % COLS;
	}

	float getYForCell(int n)
	{
		return n >= CELLS_ON_PAGE ? n % (CELLS_ON_PAGE / COLS) : Mathf.Floor(n / COLS);
	}
	

	public static void ShowProductWnd(string productName)
	{
		// Opens the storage window through the queue, then marks the named product's card with an
		// arrow.
		WindowsController.EnqueueWindow<GUIWindow>(Prefabs.WndStorage, wnd => ((GUIWndStorage) wnd).ShowProductArrow(productName));
	}

	public void ShowProductArrow(string productName)
	{
		
		GUIProductionSellPresent present = productsInfo.Find(t => t.productData.Name == productName);
		if (present != null && present.productData != null)
			if (present.productData.Name == productName)
			{
				present.ShowArrow();
			}
	}	
	
	
	public void ShowProductInfo(string productName)
	{
		foreach (var productInfo in productsInfo)
			if (productInfo.productData != null)
				if (productInfo.productData.Name == productName)
				{
					WindowsController.EnqueueWindow(
						Prefabs.WndProductSell,
						new GUIWndProductionSell.DataParam(productInfo.productData, productInfo.nProducts),
						WindowsController.QueueFlags.IgnoreGameState
						);
					break;
				}

	}
	
	
	void AddCell(int num, string pName, int nProducts = 0)
	{
		GameObject go = Instantiate(productInfo.gameObject);
		productsInfo.Add(go.GetComponent<GUIProductionSellPresent>());

		go.transform.parent = productInfo.transform.parent;

		// The scroll.width terms cancel, leaving minus half the first page's width plus half a
		// card step. This centres the first page's columns on the parent, as the row term below
		// centres the rows.
		float xSnap = (scroll.width - scroll.pageSize * COLS - scroll.width) * 0.5f * SceneControl.texelSize + cardBounds.size.x * CELLS_SPACING_X * 0.5f;
	
		go.transform.localPosition = new Vector3(getXForCell(num) * cardBounds.size.x * CELLS_SPACING_X + xSnap, -getYForCell(num) * cardBounds.size.y*CELLS_SPACING_Y + (CELLS_ON_PAGE / COLS - 1) * cardBounds.size.y*CELLS_SPACING_Y * 0.5f, 0);
		// Index num is the card just added only because cards are added from 0 without gaps after
		// the list is cleared.
		productsInfo[num].SetProduct(dataCore.productData[pName], nProducts);
		go.SetActive(true);
	}

	public override void WindowIsInactive()
	{
		scroll.Active = false;
	}

	public override void WindowIsActive()
	{
		scroll.Active = true;
		refreshStorage();
	}

	private int nStorageUpgradeItem = -1;

	#region Expand storage
	/// <summary>
	/// Charges the current upgrade item in rubies or coins, and cells are added only when the
	/// charge succeeds. The analytics call sits in finally, so it runs even if payment fails or
	/// throws.
	/// </summary>
	public void ExpandStorage()
	{
		try
		{
			int nCost;

			var item = dataCore.storageUpgradeItems[nStorageUpgradeItem];
			nCost = item.nPrice;
			var upgradeItem = dataCore.storageUpgradeItems[nStorageUpgradeItem];
			if (upgradeItem.isPriceInRubies) // upgrade cost is ruby
			{
				if (DataCore.UseRubies(nCost))
				{
					AddNewStorageCell();
				}
			}
			else if (DataCore.UseCoins(dataCore.storageUpgradeItems[nStorageUpgradeItem].nPrice))
			{
				AddNewStorageCell();
			}
		}
		finally
		{
			Analytics.StorageBuy();
		}
	}

	void AddNewStorageCell()
	{
		// The refresh picks the next upgrade item and recounts free cells.
		dataCore.availibleStorageCells += dataCore.storageUpgradeItems[nStorageUpgradeItem].nCells;
		refreshStorage();
	}
	#endregion Expand storage

	public override void Close()
	{
		SceneControl.Instance.mainUIController.HideGameParamsAboutShadow();
		base.Close();
	}

}
