/*
 * Lays out a row of cards inside a frame sized to the card count; Start builds the layout for
 * three cards. The first card is the existing cardInstance, and the others are clones parented to
 * this object.
 */
using UnityEngine;

public class GUIWndBuildRuby : MonoBehaviour
{
	public int cardsQuantity;
	public GameObject cardInstance;
	public GameObject[] cards;
	public tk2dSlicedSprite mainFrame;
	public tk2dSlicedSprite bg1;
	public tk2dSlicedSprite bg2;
	public tk2dSlicedSprite bg3;
	public GameObject closeButton;

	/// <summary>
	/// Card width; multiplied by 0.003125 when it is turned into a local position.
	/// </summary>
	float cardSize = 140f;

	void Start ()
	{
		rebuildLayoutWith(3);
	}

	void rebuildLayoutWith(int numCards)
	{
		cardsQuantity = numCards;
		cards = new GameObject[cardsQuantity];
		
		// For 3 cards the close button sits at x = 3 * 0.5 * 140 * 0.003125 + 0.07 = 0.72625, just
		// past the right edge of the row.
		closeButton.transform.localPosition = new Vector3(cardsQuantity * 0.5f * cardSize * 0.003125f + 0.07f, closeButton.transform.localPosition.y, closeButton.transform.localPosition.z);
		// Each card adds 280 to the frame width, so 3 cards give 840; the backgrounds are narrowed
		// by 25, 10 and 15.
		mainFrame.dimensions = new Vector2(280 * cardsQuantity, 452);
		bg1.dimensions = new Vector2(280 * cardsQuantity - 25, 10);
		bg2.dimensions = new Vector2(280 * cardsQuantity - 10, 30);
		bg3.dimensions = new Vector2(280 * cardsQuantity - 15, 400);
		
		// Centres the row. For 3 cards the first card is at -0.65625 + 0.21875 = -0.4375, and each
		// further card adds 0.4375, giving -0.4375, 0 and 0.4375.
		cardInstance.transform.localPosition = new Vector3(-cardSize * cardsQuantity * 0.5f * 0.003125f + cardSize * 0.5f * 0.003125f, 0f, 0f);
		cards[0] = cardInstance;
		if(cardsQuantity > 1)
		{
			for(int c = 1; c < cardsQuantity; c++)
			{
				cards[c] = Instantiate(cardInstance);
				cards[c].transform.parent = transform;
				cards[c].transform.localPosition = new Vector3(-cardSize * cardsQuantity * 0.5f * 0.003125f + cardSize * (0.5f + c) * 0.003125f, 0, 0);
			}
		}
	}
}
