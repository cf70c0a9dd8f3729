/*
 * Build-group selection window variant that shows category tabs and slides the chosen one to a
 * "selected" offset. Start records the selected and unselected coordinates from two reference
 * objects. SelectTab maps a tab index string to a building class, stores it as the shared
 * last-opened class, and rebuilds the store. switchToPage re-syncs the tabs with currentClass when
 * page 2 opens.
 */
using UnityEngine;

public class GUIWndBuildGroupSelPad : GUIWndBuildGroupSel
{
	public GameObject[] tabs;
	public GameObject tabSelected;
	public GameObject tabUnselected;
	public bool verticalSelection = true;

	private float posSelected;
	private float posUnselected;

	/// <summary>
	/// Returns early when render is already assigned, so base setup, position capture and Init run
	/// only while it is null.
	/// </summary>
	protected override void Start()
	{
		if (render != null)
		{
			return;
		}

		base.Start();

		// Only one axis is stored: y when verticalSelection is true, else x. UpdateTabs writes
		// that axis and leaves each tab's other two coordinates unchanged.
		posSelected = verticalSelection ? tabSelected.transform.localPosition.y : tabSelected.transform.localPosition.x;
		posUnselected = verticalSelection ? tabUnselected.transform.localPosition.y : tabUnselected.transform.localPosition.x;

		Init();
	}

	/// <summary>
	/// param is the tab index as text. int.Parse throws on non-numeric input. Numbers other than 0
	/// to 3 raise no tab and fall back to PRODUCTION.
	/// </summary>
	private void SelectTab(string param)
	{
		UpdateTabs(int.Parse(param));

		switch (param)
		{
			case "0": { currentClass = BuildingTypeEnum.PRODUCTION; break; }
			case "1": { currentClass = BuildingTypeEnum.RESIDENCE; break; }
			case "2": { currentClass = BuildingTypeEnum.BUSINESS; break; }
			case "3": { currentClass = BuildingTypeEnum.DECOR; break; }
			default: { currentClass = BuildingTypeEnum.PRODUCTION; break; }
		}
		
		GUIWndBuildGroupSel.lastOpenedClass = currentClass;
		
		UpdateTitle();
		
		rebuildStore();
		
		// The warning is hidden first so one left from the previous class does not linger before
		// TestForMaxCount runs.
		maxBuildingsReachedMessage.SetActive(false);
		TestForMaxCount();
	}

	public override void Back()
	{
		CloseSelf();
	}

	/// <summary>
	/// The tab whose index equals n moves to posSelected and every other tab to posUnselected, so
	/// an index outside the array lowers all tabs.
	/// </summary>
	private void UpdateTabs(int n)
	{
		for (int i = 0; i < tabs.Length; i++)
		{
			if (i != n)
			{
				tabs[i].transform.localPosition = verticalSelection ?
					new Vector3(tabs[i].transform.localPosition.x, posUnselected, tabs[i].transform.localPosition.z) :
					new Vector3(posUnselected, tabs[i].transform.localPosition.y, tabs[i].transform.localPosition.z);
			}
			else
			{
				tabs[i].transform.localPosition = verticalSelection ?
					new Vector3(tabs[i].transform.localPosition.x, posSelected, tabs[i].transform.localPosition.z) :
					new Vector3(posSelected, tabs[i].transform.localPosition.y, tabs[i].transform.localPosition.z);
			}
		}
	}

	public override void switchToPage(int page)
	{
		// The index order here mirrors SelectTab's mapping (PRODUCTION 0, RESIDENCE 1, BUSINESS 2,
		// DECOR 3), so both must change together.
		if (page == 2)
		{
					switch (currentClass)
					{
						case BuildingTypeEnum.PRODUCTION:
						{
							UpdateTabs(0);
							break;
						}
						
						case BuildingTypeEnum.RESIDENCE:
						{
							UpdateTabs(1);
							break;
						}
			
						case BuildingTypeEnum.BUSINESS:
						{
							UpdateTabs(2);
							break;
						}
					
						case BuildingTypeEnum.DECOR:
						{
							UpdateTabs(3);
							break;
						}
						
						default:
						{
							UpdateTabs(0);
							break;
						}
					}
		}

		base.switchToPage(page);
	}
}
