/*
 * Shows a decoration's name and ecology value with its gem panel. SetData saves the tile's
 * position and lowers its z by 0.5, and OnDestroy puts it back. Adding or removing gems refreshes
 * the ecology number.
 */
using UnityEngine;

public class GUIWndDecorationInfo : GUIWindow
{
	public tk2dTextMesh caption;
	public GameObject alignGroup;
	public tk2dTextMesh ecology;
	public GemsPanel gemsPanel;

	ITileBuilding tile = null;
	/// <summary>
	/// Holds the tile's position from before SetData shifted it, so OnDestroy can restore it.
	/// </summary>
	Vector3 tileSavePosition = Vector3.zero;
	
	protected override void Awake()
	{
		base.Awake();
		if(GetComponent<GUIAnchorLayout>() != null)
			GetComponent<GUIAnchorLayout>().InitLayout();

		gemsPanel.GemStoneAdded += (a) => UpdateEcoText();
		gemsPanel.GemStoneRemoved += (a, b) => UpdateEcoText();
	}
	
	//###### LOGIC ###### 
	void SetData(ITileSprite tileSrc)
	{
    	tile = (ITileBuilding)tileSrc;
        // The position must be saved before the shift, or OnDestroy would restore the shifted one.
        tileSavePosition = tile.Transform.position;
        tile.Transform.position = new Vector3(tileSavePosition.x, tileSavePosition.y, tileSavePosition.z - 0.5f);
		
		//fill names
        if (tile.BuildData.localizedName != null)
            Utilities.FitTextInSizeByXReturnLines(caption, tile.BuildData.localizedName, 1, 2);
		else
			Utilities.setText(caption, tile.Name);
		
		//fill ecology
		UpdateEcoText();
		
		gemsPanel.SetData(tile as TileBuilding);
		
        if (GetComponent<GUIAnchorLayout>() != null)
            GetComponent<GUIAnchorLayout>().UpdateLayout();
	}
	
	void UpdateEcoText()
	{
		// GetEcology is called without a null check, so the tile must be a TileBuilding.
		var t = tile as TileBuilding;
        int newEco = t.GetEcology();
        Utilities.setText(ecology, newEco.ToString());
	}
	
	void OnDestroy()
	{
        if(Render.Getlayer_Ground().IsLandMarksVisible)
            tile.Visible = false;
        tile.Transform.position = tileSavePosition;
    }
}
