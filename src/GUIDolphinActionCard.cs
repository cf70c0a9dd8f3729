// The game's card of the dolphin offer window: SetData shows one offered pack (price, days, daily coins and rubies); the card in front of the carousel is the current one.
using UnityEngine;

public class GUIDolphinActionCard : MonoBehaviour
{
	public tk2dTextMesh lblTimer;
	public tk2dTextMesh lblPrice;
	public tk2dTextMesh lblDays;
	public tk2dTextMesh lblCoins;
	public tk2dTextMesh lblRubies;
	public GameObject infoPanel;

	public string productId { get; private set; }
	public bool isCurrent { get; private set; }

	int index;
	RoundaboutScroll roundabout;

	void Start()
	{
		roundabout = GetComponentInParent<RoundaboutScroll>();
		if (roundabout != null)
			roundabout.onScrollToPage += OnFront;
		if (infoPanel != null)
			infoPanel.SetActive(false);
	}

	void OnDestroy()
	{
		if (roundabout != null)
			roundabout.onScrollToPage -= OnFront;
	}

	public void SetData(ActionDolphinProposeCard card, int index, int days)
	{
		this.index = index;
		productId = card.productId;
		isCurrent = index == 0;
		Utilities.setText(lblPrice, card.cardPrice);
		Utilities.setText(lblDays, days.ToString());
		Utilities.setText(lblCoins, card.dayCoins.ToString());
		Utilities.setText(lblRubies, card.dayRubies.ToString());
	}

	// The card's place in the carousel, where it has one; else the index it was given.
	void OnFront(int page)
	{
		int place = roundabout.items.IndexOf(gameObject);
		isCurrent = (place >= 0 ? place : index) == page;
		if (!isCurrent && infoPanel != null)
			infoPanel.SetActive(false);
	}

	public void InfoShow()
	{
		if (infoPanel != null)
			infoPanel.SetActive(!infoPanel.activeSelf);
	}
}
