// The game's HUD icon of the dolphin offer: online says whether the offer's data is valid, ready whether its reward is waiting; each shows its own mark.
using UnityEngine;

public class GUIActionDolphinIcon : ActionIconBase
{
	public GameObject offlineMark;
	public GameObject readyMark;

	bool isOnline = true;
	bool isReady;

	public bool online
	{
		get { return isOnline; }
		set
		{
			isOnline = value;
			if (offlineMark != null)
				offlineMark.SetActive(!value);
		}
	}

	public bool ready
	{
		get { return isReady; }
		set
		{
			isReady = value;
			if (readyMark != null)
				readyMark.SetActive(value);
		}
	}
}
