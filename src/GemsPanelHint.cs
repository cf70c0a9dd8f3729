/*
 * Shows the hint for one gem slot of a building. With a gem in the slot it describes that gem and
 * offers remove or destroy; with an empty slot it browses the building's matching gems in storage,
 * one at a time, and offers to place one. SetData picks the mode and lays out the controls,
 * resetStoreHint fills the storage view, and ResetFrame sizes the frame around whichever controls
 * are shown. Placing or removing writes building.gemStones, tells the owning GemsPanel, logs
 * analytics and closes the hint.
 */
using UnityEngine;
using System;
using System.Linq;
using static Tutorials;

public class GemsPanelHint : MonoBehaviour
{
	public event Action Closed;

	public tk2dSprite arrow;
	public tk2dSlicedSprite frame;
	public tk2dSlicedSprite frameBack;

	public GameObject grpGemGroup;

	public tk2dTextMesh gemName;

	public tk2dTextMesh gemDescription;
	public tk2dSlicedSprite gemDescriptionBack;

	public SpriteButton btnRemoveGem;
	public SpriteButton btnDestroyGem;

	public SpriteButton btnPlaceGem;
	public SpriteButton btnToStore;

	public GameObject grpPlaceGem;
	public GemsPanelFilter filter;

	public tk2dSprite storageGemIcon;

	public tk2dSprite storageGemIconPrev;

	public tk2dSprite storageGemIconNext;

	public SpriteButton btnPrevStone;

	public SpriteButton btnNextStone;


	public tk2dTextMesh storageGemDescription;
	public tk2dTextMesh storageGemLifetime;
	public GameObject lifetimeTimed;
	public GameObject lifetimeImmortal;
	public GameObject maximumWarning;

	/// <summary>
	/// Set by SetData. Later handlers read it to get the target building and slot.
	/// </summary>
	TileBuilding building;
	GemStone stone; // removing/destroing
	/// <summary>
	/// Storage gem currently shown in the browser. It is null when storage has no match, and
	/// PlaceGem then does nothing.
	/// </summary>
	GemStone gemToPlace;
	int slotIndex;
	GemsPanel panel;


	/// <summary>
	/// Carousel position in the storage list. It may go out of range after Next or Prev, and
	/// resetStoreHint wraps it back.
	/// </summary>
	int storeGemIndex = 0;

	/// <summary>
	/// Layout positions read from the prefab on the first SetData only. Later calls move these
	/// buttons, so re-reading would compound the offsets.
	/// </summary>
	Vector3 placeButtonPos;
	Vector3 removeButtonPos;
	Vector3 toStoreButtonPos;
	bool buttonPosInitialized = false;


	public void SetData(TileBuilding building, GemStone stone, int slotIndex)
	{
		panel = GetComponentInParent<GemsPanel>();
		gameObject.SetActive(true);

		this.building = building;
		this.stone = stone;
		this.slotIndex = slotIndex;

		grpGemGroup.SetActive(stone != null);

		// ResetFrame needs the x, z and original remove-button y from this cache, so the cache
		// must be filled before the first layout pass.
		if (!buttonPosInitialized)
		{
			placeButtonPos  = btnPlaceGem.transform.localPosition;
			removeButtonPos = btnRemoveGem.transform.localPosition;
			toStoreButtonPos = btnToStore.transform.localPosition;
			buttonPosInitialized = true;
		}

		if (stone != null)
		{
			gemDescription.gameObject.SetActive(stone != null);

			Utilities.setText(gemName, stone.LocalizedName);
			Utilities.setText(gemDescription, stone.LocalizedDescription + " " + stone.PropertyValue);

			// Description text height is divided by texel size to get sliced-sprite units. It
			// never drops below the top plus bottom border, so a short text can't collapse the
			// sliced sprite.
			gemDescriptionBack.dimensions = new Vector2
				(gemDescriptionBack.dimensions.x, 
				Mathf.Max(gemDescription.GetEstimatedMeshBoundsForString(stone.LocalizedDescription + " " + stone.PropertyValue).size.y / gemDescriptionBack.CurrentSprite.texelSize.y,
				Utilities.SlicedSpriteBorderTopDimension(gemDescriptionBack) + Utilities.SlicedSpriteBorderBottomDimension(gemDescriptionBack)));
			gemDescription.transform.localPosition = new Vector3(0, -gemDescriptionBack.GetBounds().size.y / 2f, -0.1f);

			// Immortal gems can be removed. Mortal gems can only be destroyed, and only once the
			// tutorial allows it.
			btnRemoveGem.gameObject.SetActive(stone.IsImmortal);
			btnDestroyGem.gameObject.SetActive(!stone.IsImmortal && DataCore.tutorials.GetTutor<GemsTutorial>().canDestructStones);

			// Puts both stone buttons one button height below the description background, raised
			// by one line spacing.
			var stoneControlY = gemDescriptionBack.transform.localPosition.y - gemDescriptionBack.GetBounds().size.y
				+ gemDescription.LineSpacing - btnRemoveGem.GetComponent<tk2dBaseSprite>().GetBounds().size.y;
			btnRemoveGem.transform.localPosition = new Vector3(btnRemoveGem.transform.localPosition.x, stoneControlY, btnRemoveGem.transform.localPosition.z);
			btnDestroyGem.transform.localPosition = new Vector3(btnDestroyGem.transform.localPosition.x, stoneControlY, btnDestroyGem.transform.localPosition.z);
			
			ResetFrame(stone != null);
		}


		grpPlaceGem.SetActive(stone == null);
		if (stone == null)
		{
			if (filter)
			{
				filter.SetBuilding(building);
				// Assigned with = so repeated SetData calls replace the handler instead of
				// stacking duplicates.
				filter.onFilterChanged = ()=>{resetStoreHint();};
			}
			resetStoreHint();
		}

		// Runs after resetStoreHint, so it overrides any layout that showed the store button while
		// the tutorial is unfinished.
		if (DataCore.tutorials.GetTutor<GemsTutorial>().activityState != ActivityStates.Finished)
		{
			btnToStore.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the first storage gem matching the condition. If none matches, it falls back to the
	/// carousel index.
	/// </summary>
	public void ShowPrefered(Func<GemStone, bool> preferedCondition)
	{
		resetStoreHint(preferedCondition);
	}

	void ResetFrame(bool hasStone)
	{
		// The warning pushes the place and store buttons down by its height, but only in the
		// empty-slot view. This offset is added to the y that resetStoreHint just set.
		var maximumWarningSprite = maximumWarning.GetComponentInChildren<tk2dSprite>();
		var warningHeight        = maximumWarning.activeSelf && (!hasStone) ? maximumWarningSprite.GetBounds().size.y : 0f;
		btnPlaceGem.transform.localPosition = new Vector3(placeButtonPos.x,
		                                                  btnPlaceGem.transform.localPosition.y-warningHeight,
		                                                  placeButtonPos.z);

		btnToStore.transform.localPosition = new Vector3(toStoreButtonPos.x,
		                                                 btnToStore.transform.localPosition.y-warningHeight,
		                                                 toStoreButtonPos.z);

		// The controls span from the frame top down to the lowest button. With a stone, the cached
		// original remove-button y is used.
		float controlH = hasStone ? -removeButtonPos.y : -btnPlaceGem.transform.localPosition.y;
		
		float sizeRescale = frame.CurrentSprite.texelSize.y;

		// Clamps the frame between controlH − orthographicSize and orthographicSize. Example: size
		// 5, controlH 3, arrow y 4.5 gives 6, which is clamped to 5.
		frame.transform.position = new Vector3(frame.transform.position.x, Mathf.Clamp(arrow.transform.position.y + controlH * 0.5f,
		                                                                               controlH - SceneControl.Instance.guiCamera.orthographicSize, SceneControl.Instance.guiCamera.orthographicSize),
		                                       frame.transform.position.z);
		frame.dimensions = new Vector2(frame.dimensions.x, controlH/sizeRescale);
		frameBack.dimensions = new Vector2(frameBack.dimensions.x, controlH/sizeRescale - 15f);

		// Places the warning above the place button, separated by half the warning height, one
		// button height and 5 texels.
		if (maximumWarning.activeSelf)
		{
			var mwpos = maximumWarning.transform.position;
			var btnHeight     = btnPlaceGem.GetComponent<tk2dBaseSprite>().GetBounds().size.y;
			var offset        = sizeRescale * 5f;
			mwpos.y           = btnPlaceGem.transform.position.y +
				                warningHeight*0.5f
								+ offset + btnHeight;
			maximumWarning.transform.position = mwpos;
		}
	}

	void resetStoreHint(Func<GemStone, bool> preferedCondition = null)
	{
		// Rebuilt on every call, so filter changes and storage changes show up immediately.
		var gemList = DataCore.Instance.MatchGemsFromStorage(building).ToList();

		if (filter)
		{
			filter.GetFilteredGems(gemList);
		}

		btnPlaceGem.gameObject.SetActive(gemList.Count > 0);
		storageGemIcon.gameObject.SetActive(gemList.Count > 0);
		if (gemList.Count > 0)
		{
			gemToPlace = null;
			if (preferedCondition != null)
			{
				gemToPlace = gemList.FirstOrDefault(preferedCondition);
			}

			if (gemToPlace == null)
			{
				// Wraps the index into [0, Count). With Count 3, −1 becomes 2 and 3 becomes 0.
				storeGemIndex = (storeGemIndex + gemList.Count) % gemList.Count;
				// The neighbour icons and arrows appear only when a neighbour exists, so the
				// buttons never step past either end of the list.
				storageGemIconPrev.gameObject.SetActive(storeGemIndex > 0);
				btnPrevStone.gameObject.SetActive(storeGemIndex > 0);
				if (storeGemIndex > 0)
				{
					gemList[storeGemIndex - 1].SetIcon(storageGemIconPrev, true);
				}

				storageGemIconNext.gameObject.SetActive(storeGemIndex < gemList.Count - 1);
				btnNextStone.gameObject.SetActive(storeGemIndex < gemList.Count - 1);
				if (storeGemIndex < gemList.Count - 1)
				{
					gemList[storeGemIndex + 1].SetIcon(storageGemIconNext, true);
				}
				
				gemToPlace = gemList[storeGemIndex];
			}
			gemToPlace.SetIcon(storageGemIcon, true);
			
			if (lifetimeTimed != null)
			{
				lifetimeTimed.SetActive(!gemToPlace.IsImmortal);
			}
			if (lifetimeImmortal != null)
			{
				lifetimeImmortal.SetActive(gemToPlace.IsImmortal);
			}
			// Points storageGemLifetime at the text mesh of the visible group. If both groups are
			// unset, the inspector value is kept.
			GameObject lifetimeGroup = gemToPlace.IsImmortal? lifetimeImmortal:lifetimeTimed;
			if (lifetimeGroup != null)
			{
				storageGemLifetime = lifetimeGroup.GetComponentInChildren<tk2dTextMesh>();
			}
			storageGemLifetime.gameObject.SetActive(true);
			
			Utilities.setText(gemName, gemToPlace.LocalizedName);
			Utilities.setText(storageGemDescription, gemToPlace.LocalizedDescription + " " + gemToPlace.PropertyValue);
			Utilities.setText(storageGemLifetime, gemToPlace.LifeTimeString);
			if (maximumWarning != null)
			{
				maximumWarning.SetActive(building.IsMaximumGemEffectValue(gemToPlace.FirstPropertyType));
			}
		}
		else
		{
			gemToPlace = null;
			storageGemIconPrev.gameObject.SetActive(false);
			storageGemIconNext.gameObject.SetActive(false);
			btnPrevStone.gameObject.SetActive(false);
			btnNextStone.gameObject.SetActive(false);
			if (lifetimeTimed != null)
			{
				lifetimeTimed.gameObject.SetActive(false);
			}
			if (lifetimeImmortal != null)
			{
				lifetimeImmortal.gameObject.SetActive(false);
			}
			Utilities.setText(gemName, Localize.Text("gems_name"));
			Utilities.setText(storageGemDescription, Localize.Text("gem_store_empty"));
		}

		// Reserves at least two lines of height, so the button doesn't jump up for a one-line
		// description.
		var maxTextHeight = Mathf.Max(storageGemDescription.GetEstimatedMeshBoundsForString("a\na").size.y,
		                              storageGemDescription.GetEstimatedMeshBoundsForString(storageGemDescription.text).size.y);
		var buttonPosY = 
			storageGemDescription.transform.localPosition.y - maxTextHeight + storageGemDescription.LineSpacing
			- btnPlaceGem.GetComponent<tk2dBaseSprite>().GetBounds().size.y;
		btnPlaceGem.transform.localPosition = new Vector3(btnPlaceGem.transform.localPosition.x, buttonPosY, btnPlaceGem.transform.localPosition.z);
		
		// Half of the combined world width of both buttons. The store button's width counts only
		// when a gem is shown.
		var halfWidth = (btnPlaceGem.GetComponent<tk2dSlicedSprite>().dimensions.x * btnPlaceGem.GetComponent<tk2dSlicedSprite>().CurrentSprite.texelSize.x
		                 + (gemToPlace != null? btnToStore.GetComponent<tk2dSlicedSprite>().dimensions.x * btnToStore.GetComponent<tk2dSlicedSprite>().CurrentSprite.texelSize.x : 0f)) / 2f;
		
		btnToStore.transform.localPosition = new Vector3(btnPlaceGem.transform.localPosition.x + halfWidth, buttonPosY, btnToStore.transform.localPosition.z);
		
		if (gemToPlace != null)
		{
			foreach (var alignObjects in GetComponentsInChildren<AlignObjects>())
			{
				alignObjects.ForceAlign();
			}
		}

		// Always lays out for the empty-slot view, because this method only runs in that view.
		ResetFrame(false);
	}

	void NextStone()
	{
		++storeGemIndex;
		resetStoreHint();
	}

	void PrevStone()
	{
		--storeGemIndex;
		resetStoreHint();
	}

	/// <summary>
	/// Tells the panel that no slot is selected, then raises Closed.
	/// </summary>
	void Close()
	{
		gameObject.SetActive(false);
		panel.SlotClicked(null, null);
		Closed.Fire();
	}

	void AddGem()
	{
		AddGem(stone);
	}

	/// <summary>
	/// Writes the slot before Activate and the panel update, so both see the gem already in place.
	/// </summary>
	void AddGem(GemStone stone)
	{
		building.gemStones[slotIndex] = stone;
		stone.Activate(building);
		panel.AddGem(slotIndex);

		Analytics.GemStonePlaced(
			stone.GemClass.ToString(),
			stone.FirstPropertyType.ToString(),
			building.Name,
			stone.lifetime
		);

		Close();
	}

	void RemoveGem() 
	{
		RemoveGem(stone);
	}

	void RemoveGem(GemStone stone)
	{
		// If the slot no longer holds this stone, nothing changes and the hint stays open.
		if (building.gemStones[slotIndex] == stone)
		{
			building.gemStones[slotIndex] = null;
			stone.Deactivate(building);
			panel.RemoveGem(slotIndex, stone);

			Analytics.GemStoneRemoved(
				stone.GemClass.ToString(),
				stone.FirstPropertyType.ToString(),
				building.Name
			);

			Close();
		}
	}

	void BuyGem()
	{
		WindowsController.Instance.CloseActiveWindow();
		GUIWndGemStore.ShowWindow(building);
	}

	void PlaceGem()
	{
		// The gem is placed only after storage confirms it was taken, so a failed take leaves the
		// slot empty.
		if (gemToPlace != null)
		{
			if (DataCore.Instance.TakeGemStoneFromStorage(gemToPlace))
			{
				AddGem(gemToPlace);
			}
		}
	}
}
