/*
 * Displays one cell of the build-store grid, either for a concrete building or as a placeholder
 * for a building category. The building overload fills the cell in these steps: it sets the price
 * (or the stock count, with coin, ruby and discount marks) and fits the name, sizing the header to
 * the line count. It then spawns a scaled building preview as a child and greys everything out
 * when the player's level is too low. The category overload shows a localized title, hides price
 * elements and greys the cell with the soon ribbon on. Both overloads destroy the previous preview
 * first, because cells are reused. Select notifies the owning window only for building cells.
 */
using UnityEngine;

public class GUIBuildBuyPresent : MonoBehaviour
{

    public tk2dSlicedSprite headerBG;
    public GameObject greenBG;
    public Renderer scaler;
	
    public tk2dTextMesh lblName;
    public tk2dTextMesh lblPrice;

    public GameObject priceLabel;

    public int itemIndex = 0;
    [HideInInspector()]
    public GameObject levelPanel;
    public tk2dTextMesh lblLevel;

    public BuildingData buildData;
	
	public GameObject coinIcon;
	public GameObject rubyIcon;
    
    public GameObject newMark;
    public GameObject discountMark;
    public tk2dTextMesh lblDiscount;

    public GameObject soonRibbon;

	public float max_back_scale_x = 0.7f;
	public float max_back_scale_y = 0.47f;
	
	protected System.Collections.Generic.List<tk2dSprite> sprites = new System.Collections.Generic.List<tk2dSprite>();

    protected GUIWndBuildGroupSel window;
    /// <summary>
    /// Tracks whether the cell is currently greyed, so that a reused cell restores colour only when
    /// an earlier call greyed it.
    /// </summary>
    protected bool isAlreadyBlackAndWhite = false;

    /// <summary>
    /// The preview spawned by MakeBuildImage. It is kept so the next ShowBuild can destroy it, and
    /// so that greyscale also reaches the building.
    /// </summary>
    protected GameObject buildingRoot = null;
    private AqBuilding buildingRootAqBuilding = null;

    public void ShowBuild(BuildingData bData, GUIWndBuildGroupSel wnd)
    {
        if (buildingRoot != null)
        {
            buildingRootAqBuilding = null;
            Destroy(buildingRoot);
        }

        gameObject.SetActive(true);
        soonRibbon.SetActive(false);
		
        window = wnd;
        buildData = bData;
       
        // The new mark shows only for buildings in the new list that the player's level has
        // already unlocked.
        newMark.SetActive(DataCore.Instance.newBuildingsKeys.Contains(buildData.Name) && DataCore.Instance.level >= bData.MinLevel);

        float discount;
        // Buildings the player holds in storage show the stock count instead of a price, with no
        // currency icon or discount mark.
        if (!DataCore.Instance.buildingStorage.ContainsKey(buildData.Name))
        {
			// IsDiscounted supplies the discount as a fraction, and P0 shows it as a whole
			// percentage, so 0.25 appears as 25 percent.
			discountMark.SetActive(DataCore.Instance.IsDiscounted(buildData.Name, out discount));
            Utilities.setText(lblDiscount, discount.ToString("P0"));
            // The ruby icon is used only for buildings that cost real money and no game money.
            // Every other case, including a free building, shows the coin price.
            if(buildData.CostGameMoney == 0 && buildData.CostRealMoney >0)
            {
                coinIcon.SetActive(false);
                rubyIcon.SetActive(true);
                
                Utilities.setText(lblPrice, string.Empty + buildData.CostRealMoney);
               Utilities.AlignSpriteWithLabelOnPosition(rubyIcon.GetComponent<tk2dSprite>(), lblPrice, true, coinIcon.transform.parent.position);
               
            }
            else
            {
                coinIcon.SetActive(true);
                rubyIcon.SetActive(false);
                
                Utilities.setText(lblPrice, string.Empty + buildData.CostGameMoney);
                Utilities.AlignSpriteWithLabelOnPosition(coinIcon.GetComponent<tk2dSprite>(), lblPrice, true, coinIcon.transform.parent.position);
            }

        }
        else
        {
            discountMark.SetActive(false);
            coinIcon.SetActive(false);
            rubyIcon.SetActive(false);
            // The label is moved back to the cell's local origin here, because no icon is aligned
            // next to it.
            Utilities.setText(lblPrice, Localize.Text("InStock") + " " + DataCore.Instance.buildingStorage[buildData.Name]);
            lblPrice.transform.localPosition = Vector3.zero;
        }

        // fit label
        int lbl_text_lines = 1;
        if (buildData.localizedName != null)
        {
			// The returned line count drives the header height below. A building without a
			// localized name shows its raw Name on a single line.
			lbl_text_lines = Utilities.FitTextInSizeByXReturnLines(lblName, buildData.localizedName.ToUpper(), 0.35f, 4);
        }
        else
        {
            Utilities.setText(lblName, buildData.Name);
        }
        // Header height is 10 plus 15 per text line, doubled off phones. For example, two lines
        // give 40 on a phone and 80 elsewhere.
        headerBG.dimensions = new Vector2(headerBG.dimensions.x, ( 10 + (15 * lbl_text_lines))*(Utilities.isDevicePhone()?1:2));

        // The preview is spawned before greyscale is applied, so the recursive pass also reaches
        // the preview's child objects.
        MakeBuildImage(new Vector2(max_back_scale_x, max_back_scale_y), true);
		
        // A locked building hides the price and shows the required level. Those elements are
        // toggled before greying, because setGrayScaleRecursively changes only objects that are
        // active in the hierarchy.
        if (buildData.MinLevel > DataCore.Instance.level)
        {
            rubyIcon.SetActive(false);
            coinIcon.SetActive(false);
            greenBG.SetActive(false);
            priceLabel.SetActive(false);
            levelPanel.SetActive(true);
            lblLevel.gameObject.SetActive(true);
            
            Utilities.setText(lblLevel, buildData.MinLevel + string.Empty);
            setGrayScaleRecursively(transform.gameObject, true);
            isAlreadyBlackAndWhite = true;
        }
        else
        {
            greenBG.SetActive(true);
            priceLabel.SetActive(true);
            if (isAlreadyBlackAndWhite)
            {
                setGrayScaleRecursively(transform.gameObject, false);
                isAlreadyBlackAndWhite = false;
            }
            levelPanel.SetActive(false);
            lblLevel.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Category cells have no buildData, so Select ignores them. Only the four listed categories
    /// are accepted, and any other value throws ArgumentException.
    /// </summary>
    public void ShowBuild(BuildingTypeEnum bType, GUIWndBuildGroupSel wnd)
    {
        buildData = null;
        if (buildingRoot != null)
        {
            buildingRootAqBuilding = null;
            Destroy(buildingRoot);
        }
        
        gameObject.SetActive(true);
        
        window = wnd;

        // fit label
        int lbl_text_lines = 1;
        switch (bType)
        {
            case BuildingTypeEnum.PRODUCTION:
                lbl_text_lines = Utilities.FitTextInSizeByXReturnLines(lblName, Localize.Text("store_new_production").ToUpper(), 0.35f, 4);
                break;
            case BuildingTypeEnum.RESIDENCE:
                lbl_text_lines = Utilities.FitTextInSizeByXReturnLines(lblName, Localize.Text("store_new_residence").ToUpper(), 0.35f, 4);
                break;
            case BuildingTypeEnum.BUSINESS:
                lbl_text_lines = Utilities.FitTextInSizeByXReturnLines(lblName, Localize.Text("store_new_business").ToUpper(), 0.35f, 4);
                break;
            case BuildingTypeEnum.DECOR:
                lbl_text_lines = Utilities.FitTextInSizeByXReturnLines(lblName, Localize.Text("store_new_decor").ToUpper(), 0.35f, 4);
                break;
            default:
                throw new System.ArgumentException();
        }

        headerBG.dimensions = new Vector2(headerBG.dimensions.x, (10 + (15 * lbl_text_lines)) * (Utilities.isDevicePhone()?1:2));
		
        soonRibbon.SetActive(false);
		
        levelPanel.SetActive(false);
		rubyIcon.SetActive(false);
		coinIcon.SetActive(false);
		
        greenBG.SetActive(false);
        newMark.SetActive(false);
        priceLabel.SetActive(false);
        discountMark.SetActive(false);
        
		// buildingRootAqBuilding was cleared above, so only the cell's own sprites and labels turn
		// grey here.
		setGrayScaleRecursively(transform.gameObject, true);
		isAlreadyBlackAndWhite = true;
        
		soonRibbon.SetActive(true);
    }
    
	/// <summary>
	/// Parents the building to the cell on the maskedContent layer. The scaler is narrowed to 0.7
	/// for 1x1 footprints, and the building is fitted inside the scaler's bounds. The two
	/// parameters are not read in the method body.
	/// </summary>
	protected void MakeBuildImage(Vector2 maxBackSizeScale, bool custom)
	{
	    var aqBuilding = AqBuildingsManager.Instance.SpawnBuilding(buildData.Name);
        aqBuilding.RootGameObject.SetLayerRecursively(LayerMask.NameToLayer("maskedContent"));    
        
        aqBuilding.RootGameObject.transform.parent = transform;

		scaler.transform.localScale = aqBuilding.Size == new Vector2dInt(1, 1) ? new Vector3(0.7f, 1f, 1f) : Vector3.one;
        
		aqBuilding.EncapsulateInsideBounds(scaler.bounds);
		
        buildingRoot = aqBuilding.RootGameObject;
	    buildingRootAqBuilding = aqBuilding;

	    if (aqBuilding.NewScafolding)
	        aqBuilding.SetAnimatorParamAndOff(AqBuilding.AnimationParamsEnum.Scaffolding, 0);
	}

    /// <summary>
    /// Walks the whole hierarchy depth-first. On each object, a sprite takes precedence over a text
    /// mesh, and inactive objects keep their previous state.
    /// </summary>
    void setGrayScaleRecursively(GameObject gameObject2bw, bool blackdAndWhite)
    {
        
        // The level panel subtree is skipped, so the required-level display keeps its colour.
        if (gameObject2bw == levelPanel)
        { 
            return; 
        }
        tk2dBaseSprite spriteGO = gameObject2bw.GetComponent<tk2dBaseSprite>();
        if (spriteGO)
        {
            if (spriteGO.gameObject.activeInHierarchy)
            {
                spriteGO.blackAndWhite = blackdAndWhite;
            }
        }
        else
        { 
            tk2dTextMesh textMeshGO = gameObject2bw.GetComponent<tk2dTextMesh>();            
            if (textMeshGO && textMeshGO.gameObject.activeInHierarchy)
            {
                textMeshGO.blackAndWhite = blackdAndWhite;
            }
        }

        foreach (Transform go in gameObject2bw.transform)
        {
            setGrayScaleRecursively(go.gameObject, blackdAndWhite);
        }

        // change building grayscale
        if(buildingRootAqBuilding != null)
        {
            // This runs on every recursive call, so the preview's flag is set again once per
            // visited object.
            buildingRootAqBuilding.GetComponent<AqBuilding>().GrayscaleRendering = blackdAndWhite;
        }
    }

    private void Select()
    {
        // Returns early for category placeholder cells, which have no building data to select.
        if (buildData == null)
        {
            return;
        }

        DataCore.TestAndRemoveBuildingFromNewList(buildData.Name);
        // The new mark stays visible while the building is discounted, even after the building
        // leaves the new list.
        if (!DataCore.Instance.IsDiscounted(buildData.Name))
        {
            newMark.SetActive(false);
        }
        window.selectItem(itemIndex);
    }


}
