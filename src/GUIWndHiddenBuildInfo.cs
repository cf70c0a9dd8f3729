/*
 * Shows the research window for a hidden building. SetData asks hiddenBuildingsTextObserver for a
 * WindowContext that supplies the header, description and button texts and decides which parts are
 * visible. With no context, the window closes. While the tile is in RESEARCH, a finish button
 * shows the ruby price, and Update keeps the progress, price and time current. The
 * researchComplete flag lets Update close the window once, when research that it saw running has
 * ended. FindAndShowHiddenTile is a static entry point that locates a tile by quest key and opens
 * its info.
 */
using UnityEngine;

public class GUIWndHiddenBuildInfo : GUIWindow
{
	public GUIProgressBar researchProgress;
	public tk2dTextMesh labelProgress;
	public tk2dBaseSprite spriteBack;
	public tk2dTextMesh lblInfo;
	public LocalizeTextField lblCaption;
    public GameObject btnResearch;
    public GameObject btnFinish;
	public tk2dTextMesh lblPriceToSpeedUp;
	public LocalizeTextField lblResearch;

	private ITileBuilding tileBuilding;
	/// <summary>
	/// Replaced by CalcResearchHiddenBuildingCost whenever the tile is researching.
	/// </summary>
	private int rubiesCostSpeedUp = 10;
	/// <summary>
	/// Starts true so that a tile whose wait is already over does not close the window; it becomes
	/// false once research is seen running.
	/// </summary>
	private bool researchComplete = true;

	private void SetData(ITileBuilding tile)
	{
		// Missing arguments or inspector references throw instead of leaving the window half
		// filled.
		if(tile == null)
			throw new System.ArgumentNullException("tile");
		tileBuilding = tile;

		if(lblCaption == null)
			throw new System.InvalidOperationException("lblCaption");
		// Set to the building's name first; a found context overrides it with its own header.
		lblCaption.updateText(tileBuilding.BuildData.localizedName);

		WindowContext context = null;
		if(dataCore != null && dataCore.hiddenBuildingsTextObserver != null && dataCore.hiddenBuildingsTextObserver.GetTextForHiddenBuilding(tileBuilding, out context))
		{
			if(lblResearch == null)
				throw new System.InvalidOperationException("lblResearch");
			if(btnFinish == null)
				throw new System.InvalidOperationException("btnFinish");


			lblResearch.updateText(Localize.Text(context.textButton));
			Utilities.setText(lblInfo, Localize.Text(context.textDescription, DataCore.Instance.hiddenBuildingLocaleParams));
			lblCaption.updateText(Localize.Text(context.textHeader));
			researchProgress.gameObject.SetActive(context.visibleProgress);
			btnResearch.SetActive(context.visibleButton);
			lblInfo.gameObject.SetActive(context.visibleDescription);
		}
		else
		{
			// Without a context there is nothing to show, so the window closes and the rest is
			// skipped.
			CloseSelf ();
			return;
		}

		if(tileBuilding.BuildState == BuildingState.RESEARCH)
		{
			btnFinish.SetActive(true);
			rubiesCostSpeedUp = tileBuilding.BuildData.CalcResearchHiddenBuildingCost(tileBuilding.WaitTime);
			Utilities.setText(lblPriceToSpeedUp, rubiesCostSpeedUp.ToString());
		}
		else
		{
			btnFinish.SetActive(false);
		}
		alignObjectGroups();
	}

	private void FinishNow()
	{
		// Nothing to buy when the wait has already run out.
		if(tileBuilding.WaitTime <= 0)
			return;

		if(DataCore.UseRubies(rubiesCostSpeedUp, true))
		{
			// Analytics: FinishNow
			Analytics.ResearchSpeedup(tileBuilding.Name);
			tileBuilding.WaitTime = -1;
			AudioManager.PlaySound(AudioManager.SoundID.ACTION_FINISH_NOW);
			CloseSelf();
		}
	}

	void Update()
	{
		if(tileBuilding != null)
		{
			if(tileBuilding.BuildState == BuildingState.RESEARCH)
			{
				if(tileBuilding.WaitTime > 0)
				{
					researchComplete = false;
					researchProgress.setValue(1- (tileBuilding.WaitTime / tileBuilding.TotalTime));

					rubiesCostSpeedUp = tileBuilding.BuildData.CalcResearchHiddenBuildingCost(tileBuilding.WaitTime);
					Utilities.setText(lblPriceToSpeedUp, "" + rubiesCostSpeedUp);
					// The cast truncates the wait time, e.g. 59.9 is shown as 59 seconds.
					Utilities.setText(labelProgress, Utilities.timeFromInt((int)tileBuilding.WaitTime, Utilities.TimeFormat.HH_MM_SS));

					alignObjectGroups();
				}
			}
			else if(tileBuilding.WaitTime <= 0)
			{
				if(!researchComplete)
				{
					researchComplete = true;
					WindowsController.Instance.CloseActiveWindow();
				}
			}
		}
	}



	/// <summary>
	/// Uses the first tile whose quest key matches. If its balloon is showing, the balloon is
	/// clicked; otherwise the quest building info is opened. If no tile matches, nothing happens.
	/// </summary>
	public static void FindAndShowHiddenTile(string key)
	{
		// Find first tile by quest data key and show its info
		var tileBuilding = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>((t) => (t.QuestBuildingDataKey == key));
		if(tileBuilding == null)
			return;
		if (tileBuilding.baloon.isVisible) {
			tileBuilding.baloon.Click();
		} else {
			tileBuilding.ShowQuestBuildingInfo ();
		}
		    
	}

	void Research()
	{
		tileBuilding.StartResearch();
		researchComplete = false;
	    CloseSelf();
	}

	/// <summary>
	/// Filled by the text observer. The text fields are keys passed to Localize.Text, and the flags
	/// switch the button, the progress bar and the description on or off.
	/// </summary>
	public class WindowContext
	{
		public string textHeader;
		public string textDescription;
		public string textButton;

		public bool visibleButton;
		public bool visibleProgress;
		public bool visibleDescription;
	}
}
