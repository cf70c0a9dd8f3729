// The game's details panel of the production window: SetData shows the chosen product's name and cost and points the produce button at it.
using UnityEngine;

public class GUIProductionDetails : MonoBehaviour
{
	public GameObject btnProduce;
	public tk2dTextMesh lblName;
	public tk2dTextMesh lblCost;

	public void SetData(ProductData product, TileBuilding tile)
	{
		Utilities.setText(lblName, product.localizedName);
		Utilities.setText(lblCost, product.CostGameMoney.ToString());
		if (btnProduce != null)
		{
			SpriteButton button = btnProduce.GetComponent<SpriteButton>();
			if (button != null)
				button.param = product.Name;
		}
	}
}
