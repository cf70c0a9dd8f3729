/*
 * Shows the current contract's remaining time as a progress bar and an HH:MM:SS label, refreshed
 * every frame.
 */
using UnityEngine;

public class GUIIconContract : MonoBehaviour
{
    public tk2dTextMesh lblTimeRemain;
    public GUIProgressBar pBar;

	private Contract contract;

    void Start()
    {
		contract = DataCore.Instance.Contract;
    }
	
	void Update ()
	{
		// Once SecondsLeft reaches zero, the bar and label stop updating and keep their last
		// values.
		if (contract != null && contract.SecondsLeft > 0)
		{
            pBar.setValue((float) (contract.SecondsLeft / Contract.WaitTimeSeconds));
			Utilities.setText(lblTimeRemain, Utilities.timeFromInt(Mathf.RoundToInt((float) contract.SecondsLeft),
			                                                       Utilities.TimeFormat.HH_MM_SS));
		}
	}
	
	public void ShowContract ()
	{
        WindowsController.EnqueueWindow(Prefabs.WndContract);
	}
}
