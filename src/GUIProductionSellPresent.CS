using UnityEngine;

public class GUIProductionSellPresent : MonoBehaviour
{
	public void ShowArrow()
	{
		if (this.arrow != null)
		{
			this.arrow.SetActive(true);
		}
	}
	public void HideArrow()
	{
		if (this.arrow != null)
		{
			this.arrow.SetActive(false);
		}
	}
	public void SetProduct(ProductData pData, int quantity)
	{
		this.productData = pData;
		this.nProducts = quantity;
		this.lblName.updateText(this.productData.localizedName);
		Render.SwitchSprite(this.icon, this.productData.Image);
		Utilities.FixSpriteScaleBasedOnBack(this.icon, this.iconBack, 1f, 1f);
		if (quantity > 1)
		{
			Utilities.setText(this.lblQuantity, string.Empty + quantity);
		}
		else
		{
			this.lblQuantity.transform.parent.gameObject.SetActive(false);
		}
		Utilities.setText(this.lblCostMoney, string.Empty + quantity * ((pData.getSellHolidayPrice() <= 0) ? pData.getSellPrice() : pData.getSellHolidayPrice()));
		this.iconCoin.gameObject.SetActive(pData.getSellPrice() > 0);
		this.iconHoliday.gameObject.SetActive(pData.getSellHolidayPrice() > 0);
		if (pData.getSellHolidayPrice() > 0)
		{
			Utilities.AlignSpriteWithLabelOnPosition(this.iconCoin, this.lblCostMoney, true, this.iconCoin.transform.parent.position);
		}
		else
		{
			Utilities.AlignSpriteWithLabelOnPosition(this.iconHoliday, this.lblCostMoney, true, this.iconHoliday.transform.parent.position);
		}
		if (!DataCore.questCore.completeQuests.Contains("l3q6"))
		{
			return;
		}
		this.canSale.SetActive(this.productData.CanSale);
	}
	private void Buy()
	{
		this.HideArrow();
		if (this.productData != null)
		{
			this.window.ShowProductInfo(this.productData.Name);
		}
	}
	public BigStorageProductionTab window;
	public tk2dBaseSprite iconBack;
	public tk2dSprite icon;
	public tk2dBaseSprite back;
	public LocalizeTextField lblName;
	public tk2dTextMesh lblCostMoney;
	public tk2dTextMesh lblQuantity;
	public tk2dSprite iconCoin;
	public tk2dSprite iconHoliday;
	public GameObject arrow;
	public GameObject canSale;
	[HideInInspector]
	public ProductData productData;
	[HideInInspector]
	public int nProducts;
}
