/*
 * Storage window with four tabs: production, tools, buildings and gems. SelectTab deactivates
 * every tab, shows only the chosen panel and icons, and hides the gems tab when gemsOFF and the
 * tools tab when breakdowns are off. It then activates the chosen tab and stores it in a static
 * field, so the next window opens on the same tab. ShowItem chooses the tab from the kind of
 * object a name resolves to. The static helpers queue the window and call ShowItem once it is
 * initialised.
 */
using System;

using UnityEngine;

public class GUIWndBigStorage : GUIWindow
{
  public enum TabType
  {
    ProductionStorage,
    ToolsStorage,
    BuildingsStorage,
    GemsStorage
  }

  /// <summary>
  /// Static, so the choice carries over to later instances of the window.
  /// </summary>
  static TabType lastOpenedTab = TabType.ProductionStorage;

  public BigStorageProductionTab productionTab;
  public BigStorageToolsTab toolsTab;
  public BigStorageBuildingsTab buildingsTab;
  public BigStarageGemsTab gemsTab;

  public static string questProductID = null;

  IStorageTab[] tabs;

  public tk2dTextMesh caption;

  public string[] captionKeysByType;

  public GameObject[] storageTabs;
  public GameObject[] tabIconsActive;
  public GameObject[] tabIconsInactive;

  public GameObject markerBuildsCount;
  GUINewMarker markerBuilds = null;
  
  public GameObject objGemsLock;
  public tk2dTextMesh textGemsLock;

  protected override void Awake()
  {
    base.Awake();

    // The order must match TabType and the storageTabs and icon arrays, since all are indexed by
    // the same integer.
    tabs = new IStorageTab[] {
			productionTab, toolsTab, buildingsTab, gemsTab
		};
  }

  protected override void Start()
  {
    base.Start();

    if(objGemsLock != null)
      objGemsLock.SetActive(DataCore.Instance.level < DataCore.Instance.gemsAvailLevel);

    if(textGemsLock != null)   
      textGemsLock.text = DataCore.Instance.gemsAvailLevel.ToString();

    // Falls back to production when the remembered tab is now disabled.
    SelectTab((DataCore.Instance.gemsOFF && lastOpenedTab == TabType.GemsStorage ||
               !UserProfile.BreakdownEnabled && lastOpenedTab == TabType.ToolsStorage)? TabType.ProductionStorage : lastOpenedTab);
    OnMouseWheel += GUIWndBigStorage_OnMouseWheel;

    CountBuildings();

    // With the tools tab hidden, the production icons take the tools tab's position.
    if(!UserProfile.BreakdownEnabled) 
    {
      tabIconsActive[0].transform.position = tabIconsActive[1].transform.position;
      tabIconsInactive[0].transform.position = tabIconsInactive[1].transform.position;
    }
  }

	public void CountBuildings()
	{
		int n = dataCore.CountNewBuildingsInStorage;
		markerBuildsCount.SetActive(n > 0);
		if (n > 0)
		{
      // The marker prefab is created once; later calls only update its count.
      if (markerBuilds == null)
      {
        UnityEngine.Object newMarkerBuildsCount = CGResourceLoader.Load("GuiMarkerNew"+(Utilities.isDevicePhone()?"_phone":string.Empty));
        GameObject markerBuildsCountObj = GameObject.Instantiate(newMarkerBuildsCount) as GameObject;
        markerBuildsCountObj.SetLayerRecursively(markerBuildsCount.layer);
        markerBuildsCountObj.transform.parent = markerBuildsCount.transform;
        markerBuildsCountObj.transform.localPosition = Vector3.zero;

        markerBuilds = markerBuildsCountObj.GetComponent<GUINewMarker>();
      }
			markerBuilds.SetData(n.ToString());
		}
	}

  void GUIWndBigStorage_OnMouseWheel(float deltaWheel)
  {
    // The gems tab has no case here, so the wheel does nothing on it.
    switch (lastOpenedTab)
    {
      case TabType.ProductionStorage:
        productionTab.scroll.EmulateDragScrollDelta((deltaWheel > 0) ? -1 : 1);
        break;
      case TabType.ToolsStorage:
        toolsTab.scroll.EmulateDragScrollDelta((deltaWheel > 0) ? -1 : 1);
        break;
      case TabType.BuildingsStorage:
        buildingsTab.scroll.EmulateDragScrollDelta((deltaWheel > 0) ? -1 : 1);
        break;
    }
  }

  void SetData(string itemName = "")
  {
    if (!itemName.IsNullOrEmpty())
    {
      ShowItem(itemName);
    }
  }

  void SetData(TabType tab)
  {
    SelectTab(tab);
  }

  /// <summary>
  /// Text that is not an integer is ignored, as is index 3 (gems) below gemsAvailLevel.
  /// </summary>
  void SelectTab(string index)
  {
    int i;
    if (int.TryParse(index, out i))
    {
      if (i != 3 || DataCore.Instance.level >= DataCore.Instance.gemsAvailLevel)
        SelectTab(i);
    }
  }
  void SelectTab(TabType type)
  {
    SelectTab((int)type);
  }

  void SelectTab(int typeIndex)
  {
    Utilities.setText(caption, Localize.Text(captionKeysByType[typeIndex]));

    for (int i = 0; i < storageTabs.Length; i++)
    {
      storageTabs[i].SetActive(typeIndex == i);
      tabIconsActive[i].SetActive(typeIndex == i);
      tabIconsInactive[i].SetActive(typeIndex != i);

      // Every tab is deactivated, including the one activated just below.
      tabs[i].DeactivateTab();
    }

    if (DataCore.Instance.gemsOFF)
    {
      storageTabs[3].SetActive(false);
      tabIconsActive[3].SetActive(false);
      tabIconsInactive[3].SetActive(false);
    }

    if (!UserProfile.BreakdownEnabled)
    {
      storageTabs[1].SetActive(false);
      tabIconsActive[1].SetActive(false);
      tabIconsInactive[1].SetActive(false);
    }

    tabs[typeIndex].ActivateTab();
    lastOpenedTab = (TabType)typeIndex;

    alignObjectGroups();
  }
  
  void ShowItem(string itemName)
  {
    if (ProductData.ObjectByName(itemName) != null)
    {
      SelectTab(TabType.ProductionStorage);
      productionTab.ShowItem(itemName);
    }
    else if (CollectionData.ObjectByName(itemName) != null)
    {
      SelectTab(TabType.ToolsStorage);
    }
    else if(BuildingData.ObjectByName(itemName) != null)
    {
			SelectTab(TabType.BuildingsStorage);
    } 
    else
    {
      // An unrecognised name reselects the last tab, which refreshes it.
      SelectTab(lastOpenedTab);
    }
  }

	public static void ShowProductWnd(string productName)
	{
		WindowsController.EnqueueWithInitHandler<GUIWindow>(Prefabs.WndBigStorage, wnd => {
      (wnd as GUIWndBigStorage).ShowItem(productName);
		});
	}  

  public static void ShowProductWndQuest()
  {
    // Without a quest product the window opens with no item to show.
    if (!string.IsNullOrEmpty(questProductID))
      WindowsController.EnqueueWithInitHandler<GUIWindow>(Prefabs.WndBigStorage, wnd =>
      {
        (wnd as GUIWndBigStorage).ShowItem(questProductID);
      });
    else
      WindowsController.EnqueueWindow(Prefabs.WndBigStorage, null, false);
  }

  public override void WindowIsActive()
  {
    // Only the production tab reacts when the window gains or loses focus.
    if (lastOpenedTab == TabType.ProductionStorage)
      tabs[(int)lastOpenedTab].ActivateTab();
  }

  public override void WindowIsInactive()
  {
    if (lastOpenedTab == TabType.ProductionStorage)
      tabs[(int)lastOpenedTab].DeactivateTab();
  }
}
