// The sparkle on a promo pickup on the map: a tap picks the item up and opens the automatic promo.
using UnityEngine;

public class AutoPromoPickup : MonoBehaviour
{
	public TilePickup tile;

	void Start()
	{
		var button = GetComponent<SpriteButton>();
		if (button != null)
			button.onRelease += Collect;
	}

	public void Collect()
	{
		if (tile != null)
			tile.PickUp();
		tile = null;
		GUIWndAutoPromoAction.Show(null, true);
	}
}
