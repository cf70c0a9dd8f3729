/*
 * Shows a building's production timer. SetData fills the current and next-level profit and time
 * labels; Update then refreshes the progress bar and the countdown every frame and closes the
 * window once the wait reaches zero. Update needs SetData to have set currentTile first.
 */
using UnityEngine;

public class GUIWndTurtleProgress : GUIWindow
{
	public GUIProgressBar	pBar;
	public tk2dTextMesh		lblTimeLeft;
	public tk2dTextMesh		lblProfit;
	public tk2dTextMesh		lblUpgradedProfit;
	public tk2dTextMesh		lblUpgradedOldProfit;
	public tk2dTextMesh		lblUpgradedTime;
	public tk2dTextMesh		lblUpgradedOldTime;

	public struct SetDataParam
	{
		public TileBuilding tile;
	}

	TileBuilding currentTile;
			
	void SetData( SetDataParam param )
	{
		currentTile = param.tile;
		
		Utilities.setText(lblProfit, currentTile.rubiesCount);
		Utilities.setText(lblUpgradedOldProfit, currentTile.rubiesCount);
		// The gain is shown only when positive: 10 rubies now and 15 at the next level shows +5.
		int p = currentTile.rubiesCountNextLevel - currentTile.rubiesCount;
		lblUpgradedProfit.gameObject.SetActive( p > 0 );
		if( p > 0 )
			Utilities.setText(lblUpgradedProfit, "+" + p+" " );

		Utilities.setText(lblUpgradedOldTime, Utilities.timeFromIntLetters(Mathf.FloorToInt(currentTile.TotalTime)));
		var t = currentTile.TotalTime - currentTile.totalTimeNextLevel;
		lblUpgradedTime.gameObject.SetActive( t > 0 );
		if( t > 0 )
			Utilities.setText(lblUpgradedTime, "-" + Utilities.timeFromIntLetters(Mathf.FloorToInt(t)));
	
		alignObjectGroups();
	}

	void Update()
	{
		var timeLeft = Mathf.FloorToInt(currentTile.WaitTime);
		// Fraction done: a WaitTime of 30 out of a TotalTime of 120 gives 0.75.
		pBar.setValue( 1 - currentTile.WaitTime / currentTile.TotalTime );
		Utilities.setText(lblTimeLeft, Utilities.timeFromInt(timeLeft, Utilities.TimeFormat.HH_MM_SS));
		if (timeLeft <= 0)
		{
			CloseSelf();
		}
	}
}
