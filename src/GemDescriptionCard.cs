using UnityEngine;

/// <summary>
/// Fills a detail card for one gem: icon, upper-case name, description, optional property value,
/// target building type with its icon, and lifetime or an immortal marker. After filling, it
/// realigns child layouts, sets the arrows and marks the stone as seen. It then asks the enclosing
/// storage tab, if any, to redraw that entry. NextStone and PrevStone step through DataCore's gem
/// storage with wraparound and refill the card through SetData.
/// </summary>
public class GemDescriptionCard : MonoBehaviour {

    public tk2dSprite stoneIcon;
    public tk2dTextMesh lblStoneName;
    public tk2dTextMesh lblStoneDescription;
    public tk2dTextMesh lblPropertyValue;
    public tk2dTextMesh lblDestination;
    public tk2dSprite destinationIcon;
    public tk2dTextMesh lblLifetime;
    public tk2dTextMesh lblLifeImmortal;

    public GameObject objLifttime;
    public GameObject objImmortal;

    public SpriteButton btnPrev;
    public SpriteButton btnNext;

    protected GemStone stone;
    protected Price price;

    private BigStarageGemsTab storage;


    public void SetData(GemStone stone)
    {
		// Looked up on each call; stays null when the card is not under a BigStarageGemsTab, and
		// then no entry is redrawn.
		storage = GetComponentInParent<BigStarageGemsTab>();

        this.stone = stone;
        stone.SetIcon(stoneIcon, true);
        Utilities.setText(lblStoneName, stone.LocalizedName.ToUpper());
        Utilities.setText(lblStoneDescription, stone.LocalizedDescription);
        // The property row, the label's parent, is hidden when the stone has no property value.
        lblPropertyValue.transform.parent.gameObject.SetActive(!stone.PropertyValue.IsNullOrEmpty());
        Utilities.setText(lblPropertyValue, stone.PropertyValue);

        BuildingTypeEnum btype = stone.AvailableBuildingType;
        Utilities.setText(lblDestination, Localize.Text(btype.ToString()));

        // Lifetime is in hours and is converted to whole seconds for display; 1.5 hours gives
        // 5400.
        Utilities.setText(lblLifetime, Utilities.timeFromIntLetters(Mathf.RoundToInt((float)System.TimeSpan.FromHours(stone.lifetime).TotalSeconds)));
        Utilities.setText(lblLifeImmortal, Localize.Text("gem_time_immortal"));

        objLifttime.SetActive(! stone.IsImmortal);
        objImmortal.SetActive(stone.IsImmortal);
	
		string icon;
		switch (btype) {
		case BuildingTypeEnum.RESIDENCE:
			icon = "HouseIcon";
			break;
		case BuildingTypeEnum.BUSINESS:
			icon = "JoyIcon";
			break;
		case BuildingTypeEnum.PRODUCTION:
			icon = "FactoryIcon";
			break;
		case BuildingTypeEnum.DECOR:
			icon = "DecorIcon";
			break;
		default:
			destinationIcon.gameObject.SetActive(false);
			icon = string.Empty;
			break;
		}
        if (Utilities.isDevicePhone())
        {
            icon = icon + "_phone";
        }
		destinationIcon.SetSprite(icon);
	
        // Layouts are forced after the texts change so horizontal and vertical alignment match the
        // new sizes.
        foreach (var aln in gameObject.GetComponentsInChildren<AlignObjects>())
            aln.ForceAlign();
        foreach (var aln in gameObject.GetComponentsInChildren<VAlignObjects>())
            aln.ForceAlign();

        SetupArrows();

        // Viewing a stone clears its new flag before the tab redraws its entry.
        stone.isNew = false;

		if (storage != null)
		{
			storage.UpdateItem(DataCore.Instance.gemStonesStorage.IndexOf(stone));	
		}			
    }

	protected virtual void SetupArrows() 
	{
		// Arrows show only when storage holds more than one stone.
		bool vis = DataCore.Instance.gemStonesStorage.Count > 1;
		if (btnNext != null)
		{
			btnNext.gameObject.SetActive(vis);
		}
		if (btnPrev != null)
		{
			btnPrev.gameObject.SetActive(vis);
		}
	}

	protected virtual void NextStone()
	{
		int i = DataCore.Instance.gemStonesStorage.IndexOf(stone);
		int count = DataCore.Instance.gemStonesStorage.Count;
		// Wraps forward: with 3 stones, index 2 goes to 0.
		i = (i + 1) % count;
		stone = DataCore.Instance.gemStonesStorage[i];
		SetData(stone);
	}
	
	protected virtual void PrevStone()
	{
		int i = DataCore.Instance.gemStonesStorage.IndexOf(stone);
		int count = DataCore.Instance.gemStonesStorage.Count;
		// Adding count keeps the result non-negative: with 3 stones, index 0 goes to 2.
		i = (i - 1 + count) % count;
		stone = DataCore.Instance.gemStonesStorage[i];
		SetData(stone);
    }
    
    public void Close()
    {
        gameObject.SetActive(false);
    }
} // class
