/*
 * Tabbed window listing buffs in a scrolling two-column grid. Start measures the hidden item
 * template and opens tab 0. SelectTab moves the tab graphics, sets the captions and calls
 * RebuildBuffList. RebuildBuffList destroys the previous GUIBuffInfoItem clones and clones the
 * template for each BuffData whose type equals the tab index, or for every buff on tab 5. It then
 * sizes the scroll to the number of rows. Activating or deactivating the window shows or hides the
 * scroll camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WndBuffList : GUIWindow
{
	public List<GameObject> tabs;

	public List<GameObject> rings;

	public GameObject buffInfoInstance;

	public Scroll scroll;

	public Camera scrollCamera;

	/// <summary>
	/// These multipliers scale the template's bounds into grid cell sizes. Awake swaps in the phone
	/// values before Start reads them.
	/// </summary>
	private float itemsSpacingX = 1.05f;

	private float itemsSpacingY = 1.25f;

	private float itemSizeY;

	private float itemSizeX;

	private List<GUIBuffInfoItem> items;

	private int currentTabSelected;

	public GameObject selectedExampleTab;

	public GameObject unselectedExampleTab;

	private Vector3 selectedPos;

	private Vector3 unselectedPos;

	public LocalizeTextField mainCaptionLocalizator;

	public tk2dTextMesh lblTabName;

	protected override void Awake()
	{
		base.Awake();
		// The two example tabs only supply the resting positions for selected and unselected tabs.
		selectedPos = selectedExampleTab.transform.localPosition;
		unselectedPos = unselectedExampleTab.transform.localPosition;
		if (Utilities.isDevicePhone())
		{
			itemsSpacingY = 1.17f;
			itemsSpacingX = 0.99f;
		}
	}

	protected override void Start()
	{
		base.Start();
		// The template is hidden and only used as a clone source; sizes are read from its renderer
		// before deactivation, since an inactive renderer's bounds are empty.
		items = new List<GUIBuffInfoItem>();
		itemSizeY = buffInfoInstance.GetComponent<Renderer>().bounds.size.y * itemsSpacingY;
		itemSizeX = buffInfoInstance.GetComponent<Renderer>().bounds.size.x * itemsSpacingX;
		buffInfoInstance.SetActive(false);
		SelectTab("0");
	}

	public void RebuildBuffList()
	{
		foreach (GUIBuffInfoItem item in items)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		items.Clear();
		// The first pass only counts matching buffs, so the row count is known before any item is
		// placed.
		int matchingCount = 0;
		foreach (KeyValuePair<string, BuffData> buff in DataCore.Instance.buffData)
		{
			if (buff.Value.type == (BuffData.eType)currentTabSelected || currentTabSelected == 5)
			{
				matchingCount++;
			}
		}
		// rowsCount is the count divided by two, rounded up. For example, 5 buffs give 2 + 1 = 3
		// rows.
		int rowsCount = matchingCount / 2 + matchingCount % 2;
		// The first row starts (rowsCount + 1) cell heights up, minus scroll.height scaled by
		// SceneControl.texelSize. For example, 3 rows of height 2 with a scaled height of 6 give 8
		// - 6 = 2.
		float posY = (float)(rowsCount + 1) * itemSizeY - scroll.height * SceneControl.texelSize;
		int itemIndex = 0;
		foreach (KeyValuePair<string, BuffData> buff in DataCore.Instance.buffData)
		{
			if (buff.Value.type != (BuffData.eType)currentTabSelected && currentTabSelected != 5)
			{
				continue;
			}
			GameObject itemObject = UnityEngine.Object.Instantiate(buffInfoInstance);
			itemObject.transform.parent = buffInfoInstance.transform.parent;
			GUIBuffInfoItem buffItem = itemObject.GetComponent<GUIBuffInfoItem>();
			itemObject.SetActive(true);
			// index % 2 puts even items at x = -0.5 * itemSizeX and odd items at +0.5 * itemSizeX.
			// z copies the template's.
			buffItem.transform.localPosition = new Vector3(((float)(itemIndex % 2) - 0.5f) * itemSizeX, posY, buffInfoInstance.transform.localPosition.z);
			buffItem.setBuffData(buff.Value);
			buffItem.window = this;
			items.Add(buffItem);
			itemIndex++;
			// posY drops by one cell after every second item, so each row holds two items.
			if (itemIndex % 2 == 0)
			{
				posY -= itemSizeY;
			}
		}
		// Each scroll page is one row, converted back out of world units by
		// SceneControl.texelSize.
		scroll.pageSize = itemSizeY / SceneControl.texelSize;
		scroll.pagesCount = rowsCount;
		scroll.Commit();
	}

	public override void WindowIsInactive()
	{
		scrollCamera.gameObject.SetActive(false);
	}

	public override void WindowIsActive()
	{
		scrollCamera.gameObject.SetActive(true);
	}

	private void SelectTab(string tabString)
	{
		// The tab index is compared directly with BuffData.eType values in RebuildBuffList. A
		// non-numeric string makes int.Parse throw.
		currentTabSelected = int.Parse(tabString);
		if (!Utilities.isDevicePhone())
		{
			// On non-phone layouts, tabs move only in y and z, and x is kept.
			for (int i = 0; i < tabs.Count; i++)
			{
				if (i != currentTabSelected)
				{
					tabs[i].transform.localPosition = new Vector3(tabs[i].transform.localPosition.x, unselectedPos.y, unselectedPos.z);
				}
				else
				{
					tabs[i].transform.localPosition = new Vector3(tabs[i].transform.localPosition.x, selectedPos.y, selectedPos.z);
				}
			}
		}
		else
		{
			// On phones, tabs move only in x, and the ring with the same index shifts to 0.13 when
			// selected or 0.08 otherwise. rings must be at least as long as tabs here.
			for (int j = 0; j < tabs.Count; j++)
			{
				if (j != currentTabSelected)
				{
					tabs[j].transform.localPosition = new Vector3(unselectedPos.x, tabs[j].transform.localPosition.y, tabs[j].transform.localPosition.z);
					rings[j].transform.localPosition = new Vector3(0.08f, 0f, -0.01f);
				}
				else
				{
					tabs[j].transform.localPosition = new Vector3(selectedPos.x, tabs[j].transform.localPosition.y, tabs[j].transform.localPosition.z);
					rings[j].transform.localPosition = new Vector3(0.13f, 0f, -0.01f);
				}
			}
		}
		string caption = Localize.Text("BUFFS");
		string tabName = string.Empty;
		// Tab indexes outside 0–5 leave the tab name empty.
		switch (currentTabSelected)
		{
		case 0:
			tabName = Localize.Text("EXPIRIENCE");
			break;
		case 1:
			tabName = Localize.Text("COINS");
			break;
		case 2:
			tabName = Localize.Text("TIME");
			break;
		case 3:
			tabName = Localize.Text("ITEMS");
			break;
		case 4:
			tabName = Localize.Text("RANDOM");
			break;
		case 5:
			tabName = Localize.Text("ALL");
			break;
		}
		// Phones append the tab name to the window caption. Other devices show it in its own
		// label.
		if (Utilities.isDevicePhone())
		{
			caption = caption + " - " + tabName;
		}
		else
		{
			Utilities.setText(lblTabName, tabName);
		}
		mainCaptionLocalizator.updateText(caption);
		RebuildBuffList();
	}
}
