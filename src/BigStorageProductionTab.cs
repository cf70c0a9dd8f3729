/*
 * Builds the production storage tab as a grid of product cards cloned from a template card, with
 * the most valuable sellable stacks first. Activating the tab or expanding storage calls
 * refreshStorage. It destroys the old cards, drops empty entries from productStorage and creates
 * one card per stack up to availibleStorageCells. It then sizes the scroll and updates the free
 * and total labels and the expand button. The scroll page and selected product are kept across a
 * refresh, so ShowItem only records a name that the next refresh highlights with an arrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class BigStorageProductionTab : MonoBehaviour, IStorageTab
{
  public int COLS = 4;
  public int CELLS_ON_PAGE = 8;
  public float CELLS_SPACING_X = 1.06f;
  public float CELLS_SPACING_Y = 1.06f;

  public GUIProductionSellPresent productInfo;

  public Scroll scroll;
  public GameObject scrollCamera;

  public tk2dTextMesh lblFreeCells, lblTotalCells, lblExpandCost, lblExpandDescr;

  public GameObject btnExpand, rubyOnButton, coinOnButton;

  /// <summary>
  /// Index into storageUpgradeItems of the current upgrade offer, or -1 when
  /// CurrentStorageUpgradeItemIndex reports none; ExpandStorage reads it.
  /// </summary>
  int nStorageUpgradeItem = -1;

  List<GUIProductionSellPresent> productsInfo;
  Bounds cardBounds;
  DataCore dataCore;
  /// <summary>
  /// Horizontal offset added to every card's x so the grid is centred; refreshStorage computes it
  /// before any AddCell call.
  /// </summary>
  float dx;

  string selectedProduct = null;

  /// <summary>
  /// Last page reported by the scroll's onScrollToPage event; refreshStorage reapplies it after
  /// rebuilding so the view returns to the same page.
  /// </summary>
  int scrollPage = -1;

  void Awake()
  {
    dataCore = DataCore.Instance;

    productsInfo = new List<GUIProductionSellPresent>();

    // The template card's bounds set the cell size for all spacing and the scroll page width, so
    // they must be read before refreshStorage runs.
    cardBounds = productInfo.back.GetComponent<Renderer>().bounds;

    refreshStorage();

    scroll.onScrollToPage += (i) => scrollPage = i;
    scroll.enableArrows = false;
  }
  public void ActivateTab()
  {
    refreshStorage();
  }
  public void DeactivateTab()
  {
    scroll.Active = false;
  }

  void refreshStorage()
  {
    int posToScroll = scrollPage;

    // Removing from the front until empty leaves productsInfo clear, so the index of each new card
    // again equals its cell number, which AddCell and ShowProductArrow rely on.
    while (productsInfo.Count > 0)
    {
      Destroy(productsInfo[0].gameObject);
      productsInfo.RemoveAt(0);
    }

    int cellsUsed = 0;
    int productsCount = 0;

    // Empty keys are collected first because removing from productStorage while enumerating it
    // would break the enumeration.
    var nullCells = dataCore.productStorage.Where(pair => pair.Value <= 0).Select(pair => pair.Key).ToList();
    foreach (var productName in nullCells)
    {
      dataCore.productStorage.Remove(productName, 1);
    }

    // Replaces each count with the stack's total sell value. Non-sellable products also get
    // int.MinValue / 2, which sorts them after every sellable one; halving keeps the sum from
    // overflowing. Example: price 5 × 10 items gives 50 for a sellable product.
    Func<KeyValuePair<string, int>, KeyValuePair<string, int>> func =
      x => new KeyValuePair<string, int>(x.Key,
      dataCore.productData[x.Key].getSellPrice() * x.Value + (ProductData.ObjectByName(x.Key).CanSale ? 0 : int.MinValue / 2));

    var list = dataCore.productStorage.ToList();
    for (int i = 0; i < list.Count; i++)
    {
      list[i] = func(list[i]);
    }
    // The negated comparison sorts from highest to lowest value.
    list.Sort((x, y) => -x.Value.CompareTo(y.Value));

    scroll.pageSize = cardBounds.size.x * CELLS_SPACING_X / SceneControl.texelSize;
    dx = -scroll.pageSize * COLS * 0.5f * SceneControl.texelSize;
    if (!Utilities.isDevicePhone())
      dx += cardBounds.size.x * CELLS_SPACING_X * 0.5f;

    for (int i = 0; i < list.Count; i++)
    {
      var pair = list[i];
      // The count is read again from storage because the list values now hold sell values, not
      // counts.
      int productCount = dataCore.productStorage[pair.Key];
      if (productCount > 0)
      {
        productsCount += productCount;
        // Stacks beyond the available cells get no card but still raise cellsUsed, so the page
        // count includes them.
        if (cellsUsed < (int)dataCore.availibleStorageCells)
          AddCell(cellsUsed, pair.Key, productCount);
        cellsUsed++;
      }
    }

    // Hides the template so only the clones are shown.
    productInfo.gameObject.SetActive(false);

    nStorageUpgradeItem = dataCore.CurrentStorageUpgradeItemIndex();
    if (nStorageUpgradeItem != -1)
    {
      Utilities.setText(lblExpandDescr, Localize.Text("Buy") + " " + dataCore.storageUpgradeItems[nStorageUpgradeItem].nCells +
        " " + Localize.Text(Utilities.GetYacheykiStringRus(dataCore.storageUpgradeItems[nStorageUpgradeItem].nCells)) + " " + Localize.Text("for") + " ");
      Utilities.setText(lblExpandCost, "" + dataCore.storageUpgradeItems[nStorageUpgradeItem].nPrice);

      rubyOnButton.SetActive(dataCore.storageUpgradeItems[nStorageUpgradeItem].isPriceInRubies);
      coinOnButton.SetActive(!dataCore.storageUpgradeItems[nStorageUpgradeItem].isPriceInRubies);
      btnExpand.SetActive(true);
    }
    else
    {
      btnExpand.SetActive(false);
    }

    // Each scroll page is one column. With CELLS_ON_PAGE 8 and COLS 4 a column holds 2 cells, so 9
    // used cells give ceil(9 / 2) = 5 pages.
    scroll.pagesCount = Mathf.CeilToInt((float)cellsUsed / ((float)CELLS_ON_PAGE / (float)COLS));
    scroll.Active = cellsUsed >= CELLS_ON_PAGE;
    scroll.Commit();

    if (posToScroll > 0)
    {
      scroll.setToPage(posToScroll);
    }

    scroll.updateArrowsVisibility();

    // productsCount sums unit counts, not stacks, so free cells can go negative; the label clamps
    // them at 0.
    Utilities.setText(lblFreeCells, Mathf.Max(0, ((int)dataCore.availibleStorageCells - productsCount)) + "");
    Utilities.setText(lblTotalCells, dataCore.availibleStorageCells + "");
    // Hides the expand button while more than 20% of cells are free. Example: 100 cells holding 75
    // units gives 0.25.
    if (((int)dataCore.availibleStorageCells - productsCount) / (float)((int)dataCore.availibleStorageCells) > 0.2f) btnExpand.SetActive(false);

    if (selectedProduct != null)
    {
      ShowProductArrow(selectedProduct);
    }
  }

  /// <summary>
  /// The first page fills row by row. After it, cells continue one column at a time: with 2 cells
  /// per column, n = 9 gives x = floor(9 / 2) = 4.
  /// </summary>
  float getXForCell(int n)
  {
    return n < CELLS_ON_PAGE ? n % (COLS) : Mathf.Floor(n / ((float)CELLS_ON_PAGE / (float)COLS));
  }

  float getYForCell(int n)
  {
    // The row is n / COLS on the first page and n modulo cells per column after it, e.g. n = 9
    // gives row 1.
    return n < CELLS_ON_PAGE ? Mathf.Floor(n / (COLS)) : n % (CELLS_ON_PAGE / COLS);
  }

  public void ShowItem(string itemName)
  {
    selectedProduct = itemName;
  }

  public void ShowProductArrow(string productName)
  {
    var productInfo = productsInfo.Find(t => t.productData.Name == productName);
    if (productInfo != null && productInfo.productData != null && productInfo.productData.Name == productName)
    {
      if (scroll.Active)
        scroll.setToPage(productsInfo.IndexOf(productInfo) / (CELLS_ON_PAGE / COLS));

      productInfo.ShowArrow();
    }
  }

  public void ShowProductInfo(string productName)
  {
    foreach (var pInfo in productsInfo)
    {
      if (pInfo.productData != null && pInfo.productData.Name == productName)
      {
        WindowsController.EnqueueWindow(Prefabs.WndProductSell, new GUIWndProductionSell.DataParam(pInfo.productData, pInfo.nProducts));
        break;
      }
    }
  }

  void AddCell(int num, string pName, int nProducts = 0)
  {
    GameObject newCell = GameObject.Instantiate(productInfo.gameObject);
    productsInfo.Add(newCell.GetComponent<GUIProductionSellPresent>());
    newCell.transform.parent = productInfo.transform.parent;
    // Rows are counted downward and shifted up by half the column height, which centres them
    // vertically.
    newCell.transform.localPosition = new Vector3(
      getXForCell(num) * cardBounds.size.x * CELLS_SPACING_X + dx,
      -getYForCell(num) * cardBounds.size.y * CELLS_SPACING_Y + (CELLS_ON_PAGE / COLS - 1) * cardBounds.size.y * CELLS_SPACING_Y * 0.5f,
      0
    );

    // num indexes productsInfo because cards are appended in cell order to a list emptied at the
    // start of refreshStorage.
    productsInfo[num].SetProduct(dataCore.productData[pName], nProducts);
    newCell.SetActive(true);
  }

  // get NEW STORAGE CELLS
  public void ExpandStorage()
  {
    // Analytics.StorageBuy sits in finally, so it runs whether or not the payment succeeds or the
    // upgrade lookup throws.
    try
    {
      int nPrice = dataCore.storageUpgradeItems[nStorageUpgradeItem].nPrice;

      if (dataCore.storageUpgradeItems[nStorageUpgradeItem].isPriceInRubies)
      {
        if (DataCore.UseRubies(nPrice))
          AddNewStorageCell();
      }
      else
      {
        if (DataCore.UseCoins(dataCore.storageUpgradeItems[nStorageUpgradeItem].nPrice))
          AddNewStorageCell();
      }
    }
    finally
    {
      Analytics.StorageBuy();
    }
  }

  private void AddNewStorageCell()
  {
    dataCore.availibleStorageCells = (EncodedInt32)((int)dataCore.availibleStorageCells + dataCore.storageUpgradeItems[nStorageUpgradeItem].nCells);
    refreshStorage();

    // After an expansion the storage-full promo counter starts again from zero.
    dataCore.promos.storage.isFullShownTimes = 0;
  }
}
