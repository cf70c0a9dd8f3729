using UnityEngine;

public class GUIProcessingCard : MonoBehaviour
{
	public void SetData(string productKey, GUIWndProcessing win, int cardIndex)
	{
		this.parentWindow = win;
		this.productData = DataCore.Instance.productData[productKey];
		this.techAvail = this.productData.TechAvailable();
		this.cardIndexInParentWindow = cardIndex;
		Utilities.setText(this.lblCaption, this.productData.localizedName);
		Render.SwitchSprite(this.iconProduct, this.productData.Image);
		bool canProduce = this.productData.CanProduced(false);
		this.lampGreen.SetActive(canProduce && this.techAvail);
		this.lampRed.SetActive(!canProduce && this.techAvail);
		this.newMark.SetActive(DataCore.Instance.technologyData[this.productData.Technology].level == DataCore.Instance.level && DataCore.Instance.technologies[this.productData.Technology].itemsProduced <= 0);
		Render.MakeGray(this.gameObject, !this.techAvail, null);
	}
	public void SelectProduct(bool selected)
	{
		this.selection.SetActive(selected);
		this.selectionLamp.SetActive(selected && this.techAvail);
	}
	private void Buy()
	{
		this.parentWindow.SelectProduct(this.cardIndexInParentWindow);
	}
	public tk2dTextMesh lblCaption;
	public GameObject newMark;
	public tk2dSprite iconProduct;
	public GameObject selection;
	public GameObject selectionLamp;
	public GameObject lampGreen;
	public GameObject lampRed;
	[HideInInspector]
	public ProductData productData;
	private GUIWndProcessing parentWindow;
	private int cardIndexInParentWindow;
	private bool techAvail;
}
