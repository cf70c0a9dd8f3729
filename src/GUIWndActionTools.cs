/*
 * Shows a timed tools bundle offer in the roundabout. TestWndActionTools is a plain parameter
 * object; TryToReloadInfo also builds one when prices arrive empty and passes it to
 * GUIToolsActionIcon. SetData lays out one icon per tool in the crate slots and derives the
 * discount from the first integers in the full and promo price strings. It also starts a countdown
 * to one hour after startTime, which Update refreshes each frame and which closes the window when
 * it runs out. GetToolsAnimation turns each icon into a map pickup tile at short intervals and
 * then closes the window.
 */
using System;
using System.Collections;
using UnityEngine;

public class TestWndActionTools : GUIWndActionTools.IParams, IActionWndParams
{
	public DateTime startTime { get; set; }

	public CollectionData[] tools { get; set; }

	public Action onBuy { get; set; }

	public string totalPriceDisplayed { get; set; }

	public string discountPriceDisplayed { get; set; }

	public TestWndActionTools(CollectionData[] tools, DateTime startTime, Action onBuy, string totalPriceDisplayed = "&6", string discountPriceDisplayed = "$1")
	{
		this.tools = tools;
		this.startTime = startTime;
		this.onBuy = onBuy;
		this.totalPriceDisplayed = totalPriceDisplayed;
		this.discountPriceDisplayed = discountPriceDisplayed;
	}
}
public class GUIWndActionTools : ActionsRoundaboutItem
{
	public new interface IParams : IActionWndParams
	{
		CollectionData[] tools { get; }

		DateTime startTime { get; }
	}

	private const string SHORT_ACTION_TOOLS_ID = "tools";

	private BankCardData bankCard;

	private const float RUBIES_PER_DOLLAR = 20f;

	public tk2dTextMesh timer;

	public tk2dTextMesh lblBtnBuy;

	public tk2dTextMesh lblTotalRubies;

	public GameObject redLine;

	public tk2dTextMesh lblDiscount;

	public tk2dTextMesh totalPrice;

	public GameObject[] toolCrates;

	private bool timerActive;

	private Action onBuy;

	private string totalCost;

	private string discountCost;

	private GameObject[] toolIcons;

	private string[] toolNames;

	private const string ActionToolsCardID = "tools";

	/// <summary>
	/// Set in Awake. OnDestroy clears it only if it still points to this window, so a newer
	/// window's reference survives.
	/// </summary>
	public static GUIWndActionTools windowInstance = null;

	private DateTime startTime = DateTime.MinValue;

	private void Awake()
	{
		windowInstance = this;
		// Crate slots start hidden; SetData reveals one per tool.
		foreach (GameObject toolCrate in toolCrates)
		{
			toolCrate.transform.parent.gameObject.SetActive(false);
		}
		// Ten slots bound how many icons and names can be stored.
		toolIcons = new GameObject[10];
		toolNames = new string[10];
		bankCard = BankCardsInfo.Info.GetByIdShort(SHORT_ACTION_TOOLS_ID);
	}

	public override void SetData(object param)
	{
		IParams @params = param as IParams;
		// If either price is missing, the store prices are looked up again; this can leave both
		// costs empty.
		if (@params.totalPriceDisplayed.IsNullOrEmpty() || @params.discountPriceDisplayed.IsNullOrEmpty())
		{
			TryToReloadInfo(@params);
		}
		else
		{
			totalCost = GUIWndBankCard.fixupPriceString(@params.totalPriceDisplayed);
			discountCost = GUIWndBankCard.fixupPriceString(@params.discountPriceDisplayed);
		}
		startTime = @params.startTime;
		onBuy = @params.onBuy;
		int totalRubies = 0;
		// Only as many tools as there are crates are shown; extra tools are skipped and add
		// nothing to totalRubies.
		for (int i = 0; i < Mathf.Min(toolCrates.Length, @params.tools.Length); i++)
		{
			toolNames[i] = @params.tools[i].Name;
			totalRubies += @params.tools[i].CostRealMoney;
			toolCrates[i].transform.parent.gameObject.SetActive(true);
			tk2dSprite toolIcon = Render.MakeEmptySprite();
			Render.SwitchSprite(toolIcon, @params.tools[i].Image);
			toolIcon.gameObject.SetLayerRecursively(LayerMask.NameToLayer("GUI"));
			toolIcon.transform.parent = toolCrates[i].transform.parent;
			toolIcon.transform.localPosition = new Vector3(0f, 0f, -0.1f);
			// Each icon is scaled to 80% of its crate's sliced sprite in both directions.
			Utilities.FixSpriteScaleBasedOnBack(toolIcon, toolCrates[i].GetComponent<tk2dSlicedSprite>(), 0.8f, 0.8f);
			toolIcons[i] = toolIcon.gameObject;
			toolIcons[i].name = @params.tools[i].Image;
		}
		// Seconds left until startTime plus one hour.
		Utilities.setText(timer, Utilities.timeFromInt((int)(startTime.AddHours(1.0) - DateTime.Now).TotalSeconds, Utilities.TimeFormat.HH_MM_SS));
		Utilities.setText(lblTotalRubies, totalRubies);
		float fullPrice = (float)extractFirstInteger(totalCost);
		float promoPrice = extractFirstInteger(discountCost);
		// Only whole numbers are compared: "$9.99" and "$1.99" read as 9 and 1, giving (1 - 9) / 9
		// ≈ -0.89, shown as -89%. An empty or digit-free full price gives 0, so no discount is
		// shown.
		float discount = ((fullPrice > 0f) ? ((promoPrice - fullPrice) / fullPrice) : 0f);
		lblDiscount.text = discount.ToString("P0");
		// Short prices get extra spaces inside the brackets.
		Utilities.setText(totalPrice, (totalCost.Length <= 5) ? (" ( " + totalCost + " ) ") : ("(" + totalCost + ")"));
		if (discountCost.IsNullOrEmpty())
		{
			Utilities.setText(lblBtnBuy, Localize.Text("Buy"));
		}
		else
		{
			Utilities.setText(lblBtnBuy, Localize.Text("Buy for") + " " + bankCard.priceDisplayed);
		}
		timerActive = true;
		Timer.WaitForEndOfFrame(delegate
		{
			redLine.transform.localPosition = (lblTotalRubies.transform.localPosition + totalPrice.transform.localPosition) / 2f + new Vector3(0f, 0f, -0.01f);
		});
	}

	/// <summary>
	/// Returns the first run of digits as an int, so "US$12.50" gives 12. A string with no digits,
	/// including an empty one, gives 0.
	/// </summary>
	private static int extractFirstInteger(string text)
	{
		for (int i = 0; i < text.Length; i++)
		{
			if (char.IsNumber(text[i]))
			{
				int num = i + 1;
				while (num < text.Length && char.IsNumber(text[num]))
				{
					num++;
				}
				return int.Parse(text.Substring(i, num - i));
			}
		}
		return 0;
	}

	private void Update()
	{
		if (timerActive)
		{
			Utilities.setText(timer, Utilities.timeFromInt((int)(startTime.AddHours(1.0) - DateTime.Now).TotalSeconds, Utilities.TimeFormat.MM_SS));
			// Once the hour has passed, the window closes itself through the close button handler.
			if (startTime.AddHours(1.0) < DateTime.Now)
			{
				OnCloseBtn();
			}
		}
	}

	private void Buy()
	{
		onBuy.Fire();
	}

	/// <summary>
	/// Adds up the tools' real-money cost, then picks the full price from the store cards whose id
	/// contains "rubies" and the promo price from the "tools" card. The loop reads at most 10
	/// tools.
	/// </summary>
	private void TryToReloadInfo(IParams parameters)
	{
		int toolsRubies = 0;
		for (int i = 0; i < Mathf.Min(10, parameters.tools.Length); i++)
		{
			toolsRubies += parameters.tools[i].CostRealMoney;
		}
		try
		{
			BankCardData toolsCard = null;
			BankCardData rubiesCard = null;
			foreach (BankCardData card in StoreKit.cards)
			{
				// The first rubies card is always taken. After that, a card replaces it only if
				// its value exceeds the tools' ruby total and is below the current pick's value.
				if (card.productIDShort.Contains("rubies"))
				{
					if (rubiesCard == null || (card.totalValue > toolsRubies && card.totalValue < rubiesCard.totalValue))
					{
						rubiesCard = card;
					}
				}
				else if (card.productIDShort == SHORT_ACTION_TOOLS_ID)
				{
					toolsCard = card;
				}
			}
			// If no rubies or tools card was found, this line throws and the catch leaves both
			// costs empty. SetData then shows no discount and a plain "Buy" label.
			totalCost = rubiesCard.priceDisplayed;
			discountCost = toolsCard.priceDisplayed;
			TestWndActionTools reloadedParams = new TestWndActionTools(parameters.tools, parameters.startTime, parameters.onBuy, totalCost, discountCost);
			// The prices found are passed to GUIToolsActionIcon in a new parameter object.
			GUIToolsActionIcon.SetData(reloadedParams);
		}
		catch (Exception ex)
		{
			ALNOMEX.Log.Error("GUIWNdActionTools.TryToReloadInfo:" + ex);
			totalCost = string.Empty;
			discountCost = string.Empty;
		}
	}

	public void GetToolsAnimation()
	{
		// Only the tile-based routine is started.
		StartCoroutine(GetToolsRoutine1());
	}

	private IEnumerator GetToolsRoutine()
	{
		float flightTime = 0.25f;
		Animation income = SceneControl.Instance.mainUIController.animCollectionsIncome;
		Vector3 targetPosition = income.transform.position;
		for (int i = 0; i < toolIcons.Length; i++)
		{
			iTween.MoveTo(toolIcons[i], iTween.Hash("position", new Vector3(targetPosition.x, targetPosition.y, toolIcons[i].transform.position.z), "time", flightTime, "easetype", "linear"));
			yield return new WaitForSeconds(flightTime);
			toolIcons[i].SetActive(value: false);
			income.Stop();
			income.Play();
		}
		yield return new WaitForSeconds(flightTime);
		OnCloseBtn();
	}

	private IEnumerator GetToolsRoutine1()
	{
		float delay = 0.1f;
		// Stops at the first empty slot, since only the slots for shown tools were filled.
		for (int i = 0; i < toolIcons.Length && toolIcons[i] != null; i++)
		{
			Vector2 startPosition = AqGameMap.WorldToGameMap(toolIcons[i].transform.position);
			// Each icon is replaced by a collection pickup at its map position, created from the
			// tool's name and its image name.
			TilePickup tile = TilePickup.Factory.Create(toolNames[i], toolIcons[i].name, startPosition, TilePickup.eItemType.COLLECTION, 0, "GUI", true, null);
			Render.Getlayer_Pickups().AddTile(tile);
			toolIcons[i].SetActive(value: false);
			yield return new WaitForSeconds(delay);
		}
		OnCloseBtn();
	}

	private void OnDestroy()
	{
		if (windowInstance == this)
		{
			windowInstance = null;
		}
	}
}
