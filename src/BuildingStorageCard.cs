/*
 * Shows one stored building on a card. ShowBuild destroys any model spawned earlier and sizes the
 * header to the number of name lines. It then spawns a new model fitted inside the scaler bounds
 * and shows the stock count. CardItem groups one or more BuildingData entries under a card slot
 * and can clear their new status. setGrayScaleRecursively switches the card's hierarchy and model
 * to black and white or back, and Select passes the card's itemIndex to the owning tab.
 */
using System.Collections.Generic;

using UnityEngine;

internal class CardItem
{
  /// <summary>
  /// The constructor sets indexOfCardOnTab; it does not set uniqueIndex.
  /// </summary>
  public int indexOfCardOnTab, uniqueIndex;
  public string groupName;

  public WndStoreCard card;

  public List<BuildingData> dataList;

  public CardItem(BuildingData data, int cardIndex, string group = null)
  {
    dataList = new List<BuildingData>();
    dataList.Add(data);

    indexOfCardOnTab = cardIndex;
    groupName = group;
    card = null;
  }

  /// <summary>
  /// Matches by Name across every grouped entry.
  /// </summary>
  public bool IsContains(string name)
  {
    return dataList.FindIndex(x => x.Name == name) >= 0;
  }

  public void ResetNewStatus()
  {
    foreach (var bData in dataList)
      DataCore.TestAndRemoveBuildingFromNewList(bData.Name);
  }
}

public class BuildingStorageCard : MonoBehaviour
{
  public float max_back_scale_x = 0.7f;
  public float max_back_scale_y = 0.47f;

  public tk2dSlicedSprite headerBG;
  public GameObject greenBG;

  public Renderer scaler;

  public tk2dTextMesh lblName;
  public tk2dTextMesh lblCount;

  public int itemIndex;
  public GameObject lblNew;

  public GameObject levelPanel;
  public tk2dTextMesh lblLevel;

  public BuildingData buildData;

  protected BigStorageBuildingsTab parent;
  protected bool isAlreadyBlackAndWhite = false;
  protected List<tk2dSprite> sprites = new List<tk2dSprite>();
  protected GameObject buildingRoot = null;

  private AqBuilding buildingRootAqBuilding = null;

  public void ShowBuild(BuildingData bData, int count, BigStorageBuildingsTab par, bool isNew = false)
  {
    // A reused card destroys its old model first, so it holds only one.
    if (buildingRoot != null)
    {
      buildingRootAqBuilding = null;
      Destroy(buildingRoot);
    }

    lblNew.SetActive(isNew);
    gameObject.SetActive(true);

    parent = par;
    buildData = bData;

    int lines = 1;
    if (buildData.localizedName != null)
      lines = Utilities.FitTextInSizeByXReturnLines(lblName, buildData.localizedName.ToUpper(Localize.GetCulture()), 0.35f, 4);
    else
      Utilities.setText(lblName, buildData.Name);
    // Header height is 10 plus 15 per line, doubled off phones: 2 lines give 40 on a phone and 80
    // elsewhere.
    headerBG.dimensions = new Vector2(headerBG.dimensions.x, (10 + 15 * lines) * (Utilities.isDevicePhone() ? 1 : 2));

    MakeBuildImage(new Vector2(max_back_scale_x, max_back_scale_y), true);

    Utilities.setText(lblCount, Localize.Text("InStock") + " " + count);
    lblCount.gameObject.SetActive(true);
    greenBG.SetActive(true);

    // Colour is restored only when an earlier call left the card in grayscale.
    if (isAlreadyBlackAndWhite)
    {
      setGrayScaleRecursively(transform.gameObject, false);
      isAlreadyBlackAndWhite = false;
    }

    levelPanel.SetActive(false);
    lblLevel.gameObject.SetActive(false);
  }

  protected void MakeBuildImage(Vector2 maxBackSizeScale, bool custom)
  {
    AqBuilding buildInstance = AqBuildingsManager.Instance.SpawnBuilding(buildData.Name);
    if (buildInstance == null)
    {
      // When the building cannot be spawned, the error is logged and buildingRoot stays null.
      LogMonitor.ReportError(string.Format("Building {0} not found", buildData.Name));
      return;
    }

    buildInstance.RootGameObject.SetLayerRecursively(LayerMask.NameToLayer("maskedContent"));
    buildInstance.RootGameObject.transform.parent = transform;

    buildInstance.EncapsulateInsideBounds(scaler.bounds, 0);
    buildingRoot = buildInstance.RootGameObject;
    buildingRootAqBuilding = buildInstance;

    if (buildInstance.NewScafolding) buildInstance.SetAnimatorParamAndOff(AqBuilding.AnimationParamsEnum.Scaffolding, 0);
  }

  private void setGrayScaleRecursively(GameObject gameObject2bw, bool blackdAndWhite)
  {
    // The level panel and all its children keep their colours.
    if (gameObject2bw == levelPanel)
      return;

    var sprite = gameObject2bw.GetComponent<tk2dBaseSprite>();
    if ((bool)sprite)
    {
      // Inactive sprites and labels are left unchanged.
      if (sprite.gameObject.activeInHierarchy)
        sprite.blackAndWhite = blackdAndWhite;
    }
    else
    {
      var label = gameObject2bw.GetComponent<tk2dTextMesh>();
      if ((bool)label && label.gameObject.activeInHierarchy)
        label.blackAndWhite = blackdAndWhite;
    }
    foreach (Transform child in gameObject2bw.transform)
    {
      setGrayScaleRecursively(child.gameObject, blackdAndWhite);
    }

    // Runs at every level of the recursion, so the model's grayscale flag follows the last call.
    if (buildingRootAqBuilding != null)
    {
      buildingRootAqBuilding.GetComponent<AqBuilding>().GrayscaleRendering = blackdAndWhite;
    }
  }

  private void Select()
  {
    // A card with no building data ignores selection.
    if (buildData == null)
      return;

    parent.SelectBuilding(itemIndex);
  }
}
