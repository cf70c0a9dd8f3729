/*
 * Shows the progress of a building's current production, with the remaining time, a progress bar
 * and the ruby cost to finish at once. SetData fills it once, and Update refreshes the time and
 * cost every frame until the wait runs out.
 */
using UnityEngine;

public class GUIWndProductionInfo : GUIWindow
{
	public class SetDataParam
	{
		public ITileSprite tileSrc;
		public bool highlightFinishButton;
	}

    public tk2dTextMesh caption;
	public tk2dSlicedSprite headerBg;
    public tk2dTextMesh productionDescription;
    public tk2dTextMesh lblTimeLeft;
    public tk2dTextMesh lblFinishCost;

    public GUIProgressBar progressBarScript;

    public tk2dSprite icon;
    public tk2dSprite iconBack;
	public GameObject btnFinishNow;

	public tk2dTextMesh lblMultiplier;

    private int finishCost = 0;
	private int prevFinishCost = 0;

    private TileBuilding tile;

    /// <summary>
    /// tileSrc must be a TileBuilding, or the cast throws. The caption is fitted to 90% of the
    /// width over at most two lines, and the header grows by 30 units per line on phones or 45
    /// otherwise.
    /// </summary>
    public void SetData(SetDataParam param)
    {
        tile = (TileBuilding)param.tileSrc;
		bool highlightFinishButton = param.highlightFinishButton;

		finishCost = tile.ActiveProduct.AccelerationRealMoneyCost(tile.WaitTime);
		prevFinishCost = finishCost;

		if (tile.BuildData.localizedName != null)
		{
			int lines = Utilities.FitTextInSizeByXReturnLines(caption, tile.BuildData.localizedName.ToUpper(Localize.GetCulture()), 0.9f, 2);
			headerBg.dimensions = new Vector2(headerBg.dimensions.x, (Utilities.isDevicePhone() ? 30 : 45) * lines);
		}
		else
		{
			Utilities.setText(caption, tile.Name);
		}

        Utilities.setText(productionDescription, Localize.Text("Producing") + " " + tile.ActiveProduct.localizedName);
		Utilities.setText(lblFinishCost, string.Empty + finishCost);

        Render.SwitchSprite(icon, tile.ActiveProduct.Image);
        // Scale is reset before measuring so the icon fits within 65% of its backing in both axes
        // and is never enlarged; a 200x100 icon on a 100x100 backing gets 0.325.
        icon.scale = new Vector3(1, 1, 1);
        float t = Mathf.Min(1f, Mathf.Min(iconBack.GetComponent<Renderer>().bounds.size.x*0.65f / icon.GetComponent<Renderer>().bounds.size.x, iconBack.GetComponent<Renderer>().bounds.size.y*0.65f / icon.GetComponent<Renderer>().bounds.size.y));
        icon.scale = new Vector3(t, t, 1);

        alignObjectGroups();

		if (highlightFinishButton)
		{
			Render.MakeArrowForSprite(btnFinishNow.gameObject, 0, new Vector2(0f, 0.2f));
		}

		if (lblMultiplier != null)
		{
			lblMultiplier.gameObject.SetActive(tile.ActiveProductMultiplier > 1);
			Utilities.setText(lblMultiplier, "x" + tile.ActiveProductMultiplier);
		}
    }

    /// <summary>
    /// The cost label is rewritten only when the cost changes. Progress is the elapsed share, so 30
    /// s left of 120 gives 0.75. The window closes once the floored time reaches zero.
    /// </summary>
    private void UpdateTime()
    {
		finishCost = tile.ActiveProduct.AccelerationRealMoneyCost(tile.WaitTime);
		if (prevFinishCost != finishCost)
		{
			Utilities.setText(lblFinishCost, string.Empty + finishCost);
			prevFinishCost = finishCost;
		}

		int time = Mathf.FloorToInt(tile.WaitTime);

        progressBarScript.setValue(1 - (float)tile.WaitTime / (float)tile.TotalTime);
        Utilities.setText(lblTimeLeft, Utilities.timeFromInt(time, Utilities.TimeFormat.HH_MM_SS));

		if (time <= 0)
		{
			CloseSelf();
		}
    }

    void Update()
    {
        if (tile != null)
        {
            UpdateTime();
        }
    }

    /// <summary>
    /// Charges the cost last computed by SetData or UpdateTime; when UseRubies fails, nothing
    /// changes and the window stays open.
    /// </summary>
    void FinishNow()
    {
        if ((DataCore.UseRubies(finishCost)))
        {
            tile.WaitTime = -1;
            AudioManager.PlaySound(AudioManager.SoundID.ACTION_FINISH_NOW);
            Analytics.ProductSpeedUp(tile.ActiveProduct.Name, tile.Name);

			CloseSelf();
        }
    }
}
