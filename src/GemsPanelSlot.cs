/*
 * Shows one gem slot: the gem's icon, a countdown for mortal gems, or a plus sign when the slot is
 * empty. Clicks are passed to the owning GemsPanel. Once a mortal gem's time runs out, the active
 * window is asked to reload its data for the owner's building.
 */
using UnityEngine;
using System.Collections;
using System;

public class GemsPanelSlot : MonoBehaviour
{
	public tk2dSprite icon;
	public GameObject plus;
	public tk2dTextMesh timerValue;

	GemsPanel owner;
	public GemStone stone { get; private set; }

	public void SetData(GemsPanel owner, GemStone stone, bool animAttention)
	{
		// Stops earlier coroutines so repeated SetData calls don't stack attention animations.
		StopAllCoroutines();

		this.owner = owner;
		this.stone = stone;

		icon.gameObject.SetActive(stone != null);
		if (stone != null)
		{
			stone.SetIcon(icon, true);
		}

		timerValue.gameObject.SetActive((stone != null) && !stone.IsImmortal);
		plus.SetActive(stone == null);

		if (animAttention)
		{
			StartCoroutine(AnimAttention());
		}
	}

	void OnClick()
	{
		owner.SlotClicked(this, stone);
	}

	void Update()
	{
		if (stone != null && !stone.IsImmortal)
		{
			// After the gem expires, the active window gets SetData with the building so it
			// rebuilds its slots.
			if (stone.timeToDeath < TimeSpan.Zero)
			{
				WindowsController.Instance.activeWindow.gameObject.SendMessage("SetData", owner.building, 
				                                                               SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				Utilities.setText(timerValue, Utilities.timeFromInt((int)stone.timeToDeath.TotalSeconds, Utilities.TimeFormat.HH_MM_SS | Utilities.TimeFormat.Days_Hours));
			}
		}
	}

	/// <summary>
	/// Every 3 seconds the plus sign pulses twice to 1.15 scale, in four 0.1-second steps lasting
	/// 0.4 seconds in total.
	/// </summary>
	IEnumerator AnimAttention()
	{
		while (true)
		{
			yield return new WaitForSeconds(3);

			iTween.ScaleTo(plus, iTween.Hash("islocal",true, "scale", Vector3.one * 1.15f, "time", 0.1f, "easetype", "linear", "delay", 0.0f));
			iTween.ScaleTo(plus, iTween.Hash("islocal",true, "scale", Vector3.one, "time", 0.1f, "easetype", "linear", "delay", 0.1f));
			iTween.ScaleTo(plus, iTween.Hash("islocal",true, "scale", Vector3.one * 1.15f, "time", 0.1f, "easetype", "linear", "delay", 0.2f));
			iTween.ScaleTo(plus, iTween.Hash("islocal",true, "scale", Vector3.one, "time", 0.1f, "easetype", "linear", "delay", 0.3f));
		}
	}
}
