/*
 * Builds the production window for one building tile, laying out up to six product entries in a
 * three-column grid. SetTileSprite uses the scene's productInfo entry as slot 0 and as the
 * template, clones it for slots 1 to 5, and gives each entry this window so its Buy can call back
 * into StartProduction. WindowIsActive refreshes the upgrade button and every entry;
 * StartProduction forwards to the tile and closes the window.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIWndProduction : GUIWindow
{
  public GUIProductionBuyPresent productInfo;
  public LocalizeTextField lblCaption;

  public GameObject btnUpgrade;

  // ---------------------------

  List<GUIProductionBuyPresent> productsInfo;
  ITileBuilding tileSprite;
    
  float spaceHorizontal = 1.248f;

  // ---------------------------

  public ITileBuilding TileSprite
  {
    get { return this.tileSprite; }
  }

  public void SetTileSprite(ITileSprite tile, string productName = null)
  {
    // Once set for a phone, the tighter spacing stays on the field for later calls.
    if (Utilities.isDevicePhone())
      spaceHorizontal = 1.06f;

    this.tileSprite = (ITileBuilding)tile;

    lblCaption.updateText(this.tileSprite.BuildData.localizedName.ToUpper());

    btnUpgrade.SetActive(!tileSprite.BreakdownProtect);

    int column = 3;

    productsInfo = new List<GUIProductionBuyPresent>();
    productsInfo.Add(productInfo);

    int idx = 0;

    Bounds b = productsInfo[0].back.renderer.bounds;

    foreach (string strProduct in tile.BuildData.Productions)
    {
      if (idx > 0 && idx < 6)
      {
        GameObject instance = Instantiate(productsInfo[0].gameObject);
        productsInfo.Add(instance.GetComponent<GUIProductionBuyPresent>());
                            
        instance.transform.parent = productsInfo[0].transform.parent;
        instance.transform.position = productsInfo[0].transform.position;
        //on X
        instance.transform.Translate(idx % column * b.size.x * this.spaceHorizontal, -idx / column * b.size.y * 1.11f, 0f);
      }

      ProductData productData = DataCore.Instance.productData[strProduct];

      if (productsInfo[idx] == null || productData == null)
        ALNOMEX.Log.Inline("Log", "Fail productsInfo[i]");

      productsInfo[idx].window = this;
      productsInfo[idx].SetProduct(DataCore.Instance.productData[strProduct]);
      productsInfo[idx].arrow.SetActive(productName == strProduct && DataCore.tutorialFinished);
      idx++;

      if (idx > 5)
        break;
    }
  }

  public override void WindowIsActive()
  {
    base.WindowIsActive();
    this.btnUpgrade.SetActive(!tileSprite.BreakdownProtect);
    foreach (GUIProductionBuyPresent productInfo in productsInfo)
      productInfo.UpdateState();
  }

  public void StartProduction(string pName)
  {
    tileSprite.StartProduction(pName);
    CloseSelf();
  }

  void Upgrade()
  {
    WindowsController.EnqueueWindow(Prefabs.WndProductBuildingUpgrade, this.TileSprite);
  }
}
