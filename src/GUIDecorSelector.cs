/*
 * Shows one randomly chosen sprite from its list and hides the rest; a master also chooses a
 * different index for its linked selector.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIDecorSelector : MonoBehaviour
{
	public bool master;
	public GUIDecorSelector secondDecor;
	public List<tk2dSprite> decorSprites;

	private void Start () 
	{
		int randomIndex = Mathf.FloorToInt(Random.value*decorSprites.Count);
		
		if (master && secondDecor != null)
		{
			int newRandomIndex = randomIndex;
			// Retries at most 10 times, so the second index can still match the first; with a
			// single sprite it is always 0.
			for (int i = 0; i < 10 && newRandomIndex == randomIndex; ++i)
				newRandomIndex = Mathf.FloorToInt(Random.value*decorSprites.Count);

			secondDecor.setSpriteTo(newRandomIndex);
		}

		setSpriteTo(randomIndex);
	}

	public void setSpriteTo(int n)
	{
		for(int i = 0; i<decorSprites.Count ; i++)
		{
			// An index outside the list hides every sprite.
			if(i!=n)
				decorSprites[i].gameObject.SetActive(false);
			else
				decorSprites[i].gameObject.SetActive(true);
		}
	}
}
