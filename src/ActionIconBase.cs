/*
 * Shows an action's countdown as HH:MM:SS text and a progress bar, and passes presses on to
 * OnIconPressed subscribers.
 */
using UnityEngine;

public class ActionIconBase : MonoBehaviour, IActionIcon
{
	public tk2dTextMesh lblTime;
	public GUIProgressBar progress;

	GameObject IActionIcon.gameObject
	{
		get { return gameObject; }
	}

	private float mTimeLeft;
	private float mTimeTotal;
	
	public void UpdateIcon(float timeLeft,float timeTotal)
	{
		mTimeLeft = timeLeft>0?timeLeft:0;
		mTimeTotal = timeTotal;

		if(lblTime!=null)
			Utilities.setText(lblTime,Utilities.timeFromInt( Mathf.RoundToInt(mTimeLeft), Utilities.TimeFormat.HH_MM_SS) );
		
		if(progress!=null)
			progress.setValue(1-mTimeLeft/mTimeTotal);
	}

	public event System.Action OnIconPressed;

	private void OnPress()
	{
		if(OnIconPressed!=null) OnIconPressed.Fire();
	}
}
