/*
 * Popup telling the player how much currency is missing. It starts in coin mode. The
 * NotEnoughValue overload switches the header, icon and buttons between coins and rubies, then
 * writes the amount through the int overload. Each Go method closes the popup before opening the
 * bank or storage.
 */
using UnityEngine;

public class GUIWndStoreNeedCoins : GUIWindow
{
	public tk2dTextMesh	header;
	public tk2dTextMesh lblCoinsNeed;
	public GameObject	iconCoin;
	public GameObject	iconRubie;
	public GameObject	btnsCoin;
	public GameObject	btnRubie ;
	
	protected override void Awake()
	{
		iconCoin.SetActive(true);
		iconRubie.SetActive(false);
		btnsCoin.SetActive(true);
		btnRubie.SetActive(false);
		
	}
	
	public void SetData(int coinsNeed)
	{
		Utilities.setText(lblCoinsNeed, "" + coinsNeed);
		SceneControl.Instance.menu.SortByZTkButtons();
	}
	
	public void SetData(GUIWndNotEnoughMoney.NotEnoughValue need)
	{
		// Any type other than rubies gets the coins header, but the icons and buttons are shown
		// only for an exact match.
		Utilities.setText(header, Localize.Text(need.type == MoneyType.RUBIES ? "NEED RUBIES" : "NEED COINS"));
		iconCoin.SetActive(need.type == MoneyType.COINS);
		btnsCoin.SetActive(need.type == MoneyType.COINS);
		iconRubie.SetActive(need.type == MoneyType.RUBIES);
		btnRubie.SetActive(need.type == MoneyType.RUBIES);
		SetData(need.count);
	}
	
	public void GoToBank()
	{
		CloseSelf();
		GUIWndBank.ShowBank(CurrencyType.CURRENCY_COINS, false);
	}
	
	public void GoToBankRubies()
	{
		CloseSelf();
		GUIWndBank.ShowBank(CurrencyType.CURRENCY_RUBIES, false);
	}
	
	public void GoToStorage()
	{
		CloseSelf();
		WindowsController.EnqueueWindow(Prefabs.WndBigStorage, GUIWndBigStorage.TabType.ProductionStorage, true);
	}
}
