// The game's row of animated locks (or keys) of the daily bonus window: the ones before a count are gone, and the next one plays its animation.
using UnityEngine;

public class GUIWndDBAnimationTool : MonoBehaviour
{
	public Animation[] items = new Animation[0];

	// Items before count are hidden, the others shown.
	public void HideObjectsBefore(int count)
	{
		for (int i = 0; i < items.Length; i++)
			if (items[i] != null)
				items[i].gameObject.SetActive(i >= count);
	}

	// Items before count stand at the end of their animation (opened and hidden); the others wait at its start.
	public void SetAnimsToEndBefore(int count)
	{
		for (int i = 0; i < items.Length; i++)
		{
			Animation anim = items[i];
			if (anim == null)
				continue;
			anim.Stop();
			if (anim.clip != null)
			{
				AnimationState state = anim[anim.clip.name];
				if (state != null)
					state.time = i < count ? state.length : 0f;
			}
			anim.gameObject.SetActive(i >= count);
		}
	}

	public void PlayItem(int index)
	{
		if (index < 0 || index >= items.Length || items[index] == null)
			return;
		items[index].gameObject.SetActive(true);
		items[index].Play();
	}
}
