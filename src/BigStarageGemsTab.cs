/*
 * Shows the player's stored gems as cards laid out on shelves, opens a description card when one
 * is clicked, and runs a spread mode in which chosen gems are put into free gem slots of buildings
 * on the map. Awake measures the first shelf and builds the pane. RefreshGems destroys every card
 * and rebuilds it from DataCore storage; ActivateTab and the spread confirmation both call it. A
 * three-second coroutine, tracked through gemsViewedInProgress, clears the new flag of every shown
 * gem. Deactivation, destruction and spreading stop that coroutine.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Spawns all player gems
/// </summary>
public class BigStarageGemsTab : MonoBehaviour, IStorageTab
{
	/// <summary>
	/// Cards in display order; a card's index here is the index GetItemPosFromIndex places it by
	/// and UpdateItem refreshes.
	/// </summary>
	List<GuiGemStarageItem> items = new List<GuiGemStarageItem>();

	public GemDescriptionCard gemDescription;
	public GuiGemStarageItem collectionItem;
	public GameObject[] shelfs;

	public GameObject scrollDot;
	public GameObject scrollMarker;
	public Scroll scroll;
	public int COLS = 5;
	/// <summary>
	/// Set in Awake to the number of shelves, so each shelf holds one row of cards.
	/// </summary>
	int ROWS;
	public GameObject scrollContainer;

	/// <summary>
	/// Horizontal distance between card centres: the first shelf's width split into COLS equal
	/// parts.
	/// </summary>
	float stepX;
	float startX;

	float boxYOffsetFromShelf;

	public GameObject btnSpread;
	public GameObject btnConfirm;
	public tk2dBaseSprite btnConfirmSprite;
	public GameObject btnSelectAll;
	public tk2dTextMesh lblSelectAll;

	/// <summary>
	/// Cards chosen while spreadMode is on; replaced by a new list when spread mode starts or when
	/// every card is selected.
	/// </summary>
	List<GuiGemStarageItem> selectedToSpread = new List<GuiGemStarageItem>();
	private bool spreadMode = false;

	private Coroutine setAllGemsViewed;

	public void ActivateTab()
	{
		RefreshGems();
		// Starts the new-flag timer only if no handle is already stored; see gemsViewedInProgress.
		gemsViewedInProgress = true;
	}

	public void DeactivateTab()
	{
		gemDescription.Close();
		scroll.Active = false;
		gemsViewedInProgress = false;
	}

	public void ShowItem(string itemName)
	{
	}

	/// <summary>
	/// Waits three seconds, then marks every card's gem as no longer new; the handle in
	/// setAllGemsViewed is left in place when this ends.
	/// </summary>
	private System.Collections.IEnumerator SetAllGemsViewed()
	{
		yield return new WaitForSeconds(3);

		foreach (GuiGemStarageItem item in items)
			item.stone.isNew = false;
	}

	/// <summary>
	/// True while a handle to SetAllGemsViewed is stored. Setting true starts the coroutine;
	/// setting false stops it and drops the handle. Setting the current value does nothing, so
	/// after the coroutine has finished the property stays true, and a new set to true does not
	/// restart it until it has been set to false.
	/// </summary>
	private bool gemsViewedInProgress
	{
		get
		{
			return setAllGemsViewed != null;
		}
		set
		{
			if (value != gemsViewedInProgress)
			{
				if (value)
					setAllGemsViewed = StartCoroutine(SetAllGemsViewed());
				else
				{
					StopCoroutine(setAllGemsViewed);
					setAllGemsViewed = null;
				}
			}
		}
	}

	void Awake ()
	{
		collectionItem.gameObject.SetActive(false);
		ROWS = shelfs.Length;

		// Needs at least one shelf with a Renderer. Example: a shelf 5 units wide at x 0 with COLS
		// 5 gives stepX 1 and startX -2, the centre of the leftmost column.
		stepX = shelfs[0].GetComponent<Renderer>().bounds.size.x/COLS;
		startX = shelfs[0].transform.localPosition.x - shelfs[0].GetComponent<Renderer>().bounds.size.x/2 + stepX/2;

		// The template card's height above the first shelf; GetItemPosFromIndex adds it to every
		// row's shelf height.
		boxYOffsetFromShelf = collectionItem.transform.localPosition.y - shelfs[0].transform.localPosition.y;

		BuildGemsPane();

		gemsViewedInProgress = true;
	}

	void BuildGemsPane()
	{
		gemDescription.Close();

		int i = 0;
		var playerGems = DataCore.Instance.gemStonesStorage;
		// Only the first DataCore.MAX_SHOW_GEMS stored gems get a card.
		playerGems = playerGems.GetRange(0, Mathf.Min(playerGems.Count, DataCore.MAX_SHOW_GEMS)).ToList();

		foreach (GemStone stone in playerGems)
		{
			AddNewItem(stone, i);
			i++;
		}

		// One page per column of ROWS cards, rounded up: 16 gems on 3 shelves give 6 pages, each
		// one stepX wide in texels.
		scroll.pagesCount = Mathf.CeilToInt((float)i/ROWS);
		scroll.pageSize = stepX/SceneControl.texelSize;
		scroll.Commit();
		// Scrolling is on only once the shelves are full, that is at COLS*ROWS gems or more.
		scroll.Active = (i >= COLS*ROWS);
		scroll.updateArrowsVisibility();
		scroll.enableArrows = false;
		spreadMode = false;
		if (btnSpread)
			btnSpread.SetActive(items.Count > 0);
		if (btnSelectAll)
			btnSelectAll.SetActive(false);
		if (btnConfirm)
			btnConfirm.SetActive(false);
	}

	void AddNewItem(GemStone stone, int i)
	{
		// Each card is a clone of the hidden template, parented under the scrolled container and
		// given the template's layer.
		var newGO = Instantiate(collectionItem.gameObject);
		newGO.SetActive(true);
		newGO.transform.parent = scrollContainer.transform;
		newGO.layer = collectionItem.gameObject.layer;
		newGO.transform.localPosition = GetItemPosFromIndex(i);

		items.Add(newGO.GetComponent<GuiGemStarageItem>());

		if (stone != null)
			items.Last().SetItem(stone, 1);
	}

	Vector3 GetItemPosFromIndex (int index)
	{
		// The first COLS*ROWS cards fill the shelves row by row; later ones are placed column by
		// column to the right. With COLS 5 and ROWS 3, index 7 is column 2, row 1, and index 16 is
		// column 5, row 1.
		int col = index >= COLS * ROWS ?  index / ROWS : index % COLS;
		int row = index >= COLS * ROWS ?  index % ROWS : index / COLS;

		return new Vector3(stepX*col  + startX, shelfs[row].transform.localPosition.y + boxYOffsetFromShelf, -0.01f);
	}

	public void UpdateItem (int index)
	{
		items[index].SetItem(items[index].stone, 1);
	}

	public void ItemOnClick(GuiGemStarageItem item)
	{
		if (spreadMode)
		{
			if (selectedToSpread.Contains(item))
			{
				selectedToSpread.Remove(item);
				item.SetSelected(false);
			}
			else
			{
				selectedToSpread.Add(item);
				item.SetSelected(true);
			}

			// The label offers unselect only when every card is selected; the confirm sprite stays
			// grey while nothing is selected.
			Utilities.setText(lblSelectAll, selectedToSpread.Count < items.Count ? Localize.Text("select_all", null) : Localize.Text("unselect_all", null));
			btnConfirmSprite.blackAndWhite = selectedToSpread.Count <= 0;
		}
		else
		{
			// Outside spread mode a click opens the description card for that gem.
			gemDescription.gameObject.SetActive(true);
			gemDescription.SetData(item.stone);
		}
	}

	public void RefreshGems()
	{
		foreach (GuiGemStarageItem item in items)
			Destroy(item.gameObject);
		items.Clear();

		BuildGemsPane();
	}

	void OnDestroy()
	{
		gemsViewedInProgress = false;
	}

	private void SpreadGems()
	{
		// Spread mode cannot start while the description card is open.
		if (gemDescription.gameObject.activeSelf)
			return;

		spreadMode = true;
		btnSpread.SetActive(false);
		btnSelectAll.SetActive(true);
		btnConfirm.SetActive(true);

		selectedToSpread = new List<GuiGemStarageItem>();
		Utilities.setText(lblSelectAll, Localize.Text("select_all", null));

		btnConfirmSprite.blackAndWhite = true;
		foreach (GuiGemStarageItem item in items)
		{
			item.SetSelected(false);
		}
	}

	private void ConfirmSpreadGems()
	{
		if (selectedToSpread.Count > 0)
		{
			gemsViewedInProgress = false;


			// Gems still waiting for a slot; each placed gem is removed, and the number left over
			// is the failure count shown in the popup.
			var gemsLeft = new List<GemStone>(selectedToSpread.Select(i => i.stone));

			var availableTypes = new Dictionary<BuildingTypeEnum, List<TileBuilding>>()
			{
				{ BuildingTypeEnum.RESIDENCE, new List<TileBuilding>() },
				{ BuildingTypeEnum.PRODUCTION,  new List<TileBuilding>() },
				{ BuildingTypeEnum.BUSINESS, new List<TileBuilding>() },
				{ BuildingTypeEnum.DECOR, new List<TileBuilding>() }
			};

			//find all available slots
			foreach (ITileSprite tile in Render.Getlayer_Buildings().AllTiles)
			{
				var building = tile as TileBuilding;
				if (building != null)
				{
					// A building qualifies when its type is one of the four keys, it is in none of
					// the listed construction, upgrade or production states, and it has at least
					// one empty gem slot; the break adds it once however many of its slots are
					// empty.
					if (availableTypes.ContainsKey(building.BuildType) &&
						building.BuildState != BuildingState.CONSTRUCTING &&
						building.BuildState != BuildingState.CONSTRUCTING_COMPLETE &&
						building.BuildState != BuildingState.UPGRADING &&
						building.BuildState != BuildingState.UPGRADING_COMPLETE &&
						building.BuildState != BuildingState.PRODUCTION_BREAKDOWN &&
						building.BuildState != BuildingState.PRODUCTION &&
						building.BuildState != BuildingState.PRODUCTION_COMPLETE)
					{ 
						for (var j = 0; j < building.gemStones.Length; j++)
						{
							if (building.gemStones[j] == null)
							{
								availableTypes[building.BuildType].Add(building);
								break;
							}
						}
					}
				}
			}

			// Walking backwards lets RemoveAt(i) drop a placed gem without shifting gems not yet
			// visited. A gem whose building type has no listed building stays in gemsLeft.
			for (int i = gemsLeft.Count - 1; i >= 0; i--)
			{
				var gemStone = gemsLeft[i];
				var availableType = gemStone.AvailableBuildingType;
				if (availableTypes.ContainsKey(availableType))
				{
					// A randomly picked building of the gem's type receives it in its first empty
					// slot, and the gem is activated, reported and taken out of storage; when no
					// building comes back, the gem stays.
					var building = availableTypes[availableType].GetRandomElement();
					if (building != null)
						for (var j = 0; j < building.gemStones.Length; j++)
						{
							if (building.gemStones[j] == null)
							{
								building.gemStones[j] = gemStone;
								gemStone.Activate(building);
								Analytics.GemStonePlaced(gemStone.GemClass.ToString(), gemStone.FirstPropertyType.ToString(), building.Name, gemStone.lifetime);
								DataCore.Instance.TakeGemStoneFromStorage(gemStone);
								gemsLeft.RemoveAt(i);
								// The building leaves the list once none of its slots is empty.
								if (!building.gemStones.Any(g => g == null))
									availableTypes[availableType].Remove(building);
								break;
							}
						}
				}
			}

			if (gemsLeft.Count == 0)
				GUIErrorPopup.Show( Localize.Text("spread_success", null), GUIWndSupport.SupportType.NONE);
			else
				GUIErrorPopup.Show( Localize.Text("spread_unsuccess", new Dictionary<string, object>() { { "crystal_failed", gemsLeft.Count } }), GUIWndSupport.SupportType.NONE);

			// The rebuilt pane no longer holds the placed gems; the new-flag timer restarts only
			// if cards remain.
			RefreshGems();
			if (items.Count > 0)
				gemsViewedInProgress = true;

		}
	}

	private void CancelSpread()
	{
		foreach (var item in items)
		{
			item.SetSelected(true);
		}

		spreadMode = false;
		btnSpread.SetActive(true);
		btnSelectAll.SetActive(false);
		btnConfirm.SetActive(false);
	}

	private void SelectAllGems()
	{
		// The button toggles: if any card is unselected, all cards get selected; otherwise the
		// selection is cleared.
		if (selectedToSpread.Count < items.Count)
		{
			//select all
			selectedToSpread = new List<GuiGemStarageItem>(items);
		}
		else
		{
			//unselect all
			selectedToSpread.Clear();
		}

		foreach (var item in items)
		{
			item.SetSelected(selectedToSpread.Contains(item));
		}

		Utilities.setText(lblSelectAll, selectedToSpread.Count < items.Count ? Localize.Text("select_all", null) : Localize.Text("unselect_all", null));
		btnConfirmSprite.blackAndWhite = selectedToSpread.Count <= 0;
	}
}
