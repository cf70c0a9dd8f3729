using UnityEngine;

public class GUIWndBuildingBrokenElement : MonoBehaviour
{
	public void SetData(CollectionData cData, int count, GUIWndBuildingBroken parentWindow)
	{
		this.window = parentWindow;
		this.needCount = count;
		this.collectionData = cData;
		Render.SwitchSprite(this.icon, this.collectionData.Image);
		Utilities.FixSpriteScaleBasedOnBack(this.icon, this.iconBack, 0.8f, 0.6f);
		if (this.lbl_name != null)
		{
			this.lbl_name.updateText(this.collectionData.localizedName);
		}
		int inStorage = (!DataCore.Instance.collectionStorage.ContainsKey(this.collectionData.Name)) ? 0 : DataCore.Instance.collectionStorage[this.collectionData.Name];
		Utilities.setText(this.lbl_count, inStorage + "/" + count);
		this.enough.SetActive(inStorage >= count);
		this.notEnough.SetActive(inStorage < count);
		if (inStorage >= count)
		{
			this.panel.color = new Color(0.043137256f, 0.46666667f, 0.6f);
			this.icon.color = new Color(1f, 1f, 1f, 1f);
			this.iconBack.color = new Color(1f, 1f, 1f, 1f);
		}
		else
		{
			this.panel.color = new Color(0.8352941f, 0.09411765f, 0.09411765f);
			this.icon.color = new Color(1f, 1f, 1f, 0.5f);
			this.iconBack.color = new Color(1f, 1f, 1f, 0.5f);
			this.neededRubies = this.collectionData.CostRealMoney * (this.needCount - inStorage);
			Utilities.setText(this.lblNotEnough, this.neededRubies.ToString());
		}
		if (ABTester.GetValue("breakdown_window").ToLower().Equals("b"))
		{
			this.abTestInfoBtn.SetActive(inStorage < count);
			this.abTestBoxBtn.selector = "ShowInfoABTest";
		}
	}
	public void Buy()
	{
		if (DataCore.UseRubies(this.neededRubies, true))
		{
			int missing = this.needCount - DataCore.CountCollectionItemInStorage(this.collectionData.Name);
			DataCore.AddCollectionItemToCollectionStorage(this.collectionData.Name, missing);
			Analytics.InventoryItemBuy(this.collectionData.Name, 1);
		}
		this.SetData(this.collectionData, this.needCount, this.window);
		this.window.UpdateData();
	}
	private void ShowDetails()
	{
		Analytics.ShowBreakdownTooltip();
		WindowsController.EnqueueWindow(Prefabs.WndCollectionBuy, this.collectionData, true, null, null);
	}
	private void ShowInfoABTest()
	{
		WindowsController.EnqueueWindow(Prefabs.wndCollectionBuy_A_B, this.collectionData, true, null, null);
	}
	public tk2dSprite icon;
	public tk2dBaseSprite iconBack;
	public LocalizeTextField lbl_name;
	public tk2dTextMesh lbl_count;
	public tk2dBaseSprite panel;
	public GameObject enough;
	public GameObject notEnough;
	public tk2dTextMesh lblNotEnough;
	public GameObject abTestInfoBtn;
	public SpriteButton abTestBoxBtn;
	private int neededRubies;
	private CollectionData collectionData;
	private int needCount;
	private GUIWndBuildingBroken window;
}
