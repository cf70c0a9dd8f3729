using UnityEngine;

public class GUIWndBuildingBroken : GUIWndShareable
{
	protected override void Awake()
	{
		base.Awake();
		this.friendsHelp.AskedOrReminded += delegate
		{
		};
	}
	public void SetData(GUIWndBuildParam param)
	{
		TileBuilding tileBuilding = param.tile as TileBuilding;
		bool highlightFinishButton = param.highlightFinishButton;
		this.tileBuilding = tileBuilding;
		this.breakdownData = tileBuilding.ActiveBreakdown;
		if (this.icon)
		{
			Render.SwitchSprite(this.frameIcon, "breakdown_frame");
			Render.SwitchSprite(this.icon, tileBuilding.BreakdownImage);
		}
		this.lblCaption.updateText(tileBuilding.BreakdownName.ToUpper(Localize.GetCulture()));
		int count = this.breakdownData.ItemsToRepair.Count;
		this.items = new GUIWndBuildingBrokenElement[this.breakdownData.ItemsToRepair.Count];
		float itemSpacing = this.colectionDataInstance.iconBack.GetComponent<Renderer>().bounds.size.x * (float)((!Utilities.isDevicePhone()) ? 1.1 : 1.0);
		float itemPosX = this.colectionDataInstance.transform.localPosition.x - itemSpacing * ((float)count - 1f) / 2f;
		int insufficientItemsCostRealMoney = this.tileBuilding.ActiveBreakdown.InsufficientItemsCostRealMoney;
		this.btnBuyRepair.gameObject.SetActive(insufficientItemsCostRealMoney > 0);
		this.btnRepair.gameObject.SetActive(insufficientItemsCostRealMoney <= 0);
		Utilities.setText(this.lblBuyRepairCost, insufficientItemsCostRealMoney.ToString());
		GUIWndBuildingBrokenElement element = null;
		for (int i = 0; i < count; i++)
		{
			if (i == 0)
			{
				element = this.colectionDataInstance;
			}
			else
			{
				element = UnityEngine.Object.Instantiate(this.colectionDataInstance.gameObject).GetComponent<GUIWndBuildingBrokenElement>();
				element.transform.parent = this.colectionDataInstance.transform.parent;
				element.transform.localPosition = this.colectionDataInstance.transform.localPosition;
			}
			this.items[i] = element;
			element.gameObject.transform.Translate(itemPosX - element.gameObject.transform.localPosition.x, 0f, 0f);
			itemPosX += itemSpacing;
		}
		Utilities.setText(this.description, tileBuilding.BreakdownDescription);
		this.UpdateData();
		this.SetBuildingImage(tileBuilding);
		this.iconBuildingShield.scale = new Vector3(0.47f, 0.47f, 0.47f);
		this.iconBuildingShield.transform.localPosition = new Vector3(0f, 0.06f, -0.05f);
		if (highlightFinishButton)
		{
			if (insufficientItemsCostRealMoney <= 0)
			{
				Render.MakeArrowForSprite(this.btnRepair.gameObject, Render.ArrowType.left);
			}
			else
			{
				Render.MakeArrowForSprite(this.btnBuyRepair.gameObject, Render.ArrowType.left);
			}
		}
		this.friendsHelp.SetBuilding(tileBuilding);
		if (tileBuilding.Name == "quest_house23")
		{
			foreach (tk2dBaseSprite sprite in this.upgradePanel.GetComponentsInChildren<tk2dBaseSprite>())
			{
				sprite.blackAndWhite = true;
			}
			if (this.dataCore.questManager.quests.Exists((IQuest q) => q.name == "l5q7"))
			{
				SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.WndBrokenWOF);
			}
		}
		foreach (tk2dBaseSprite icon in this.socialButtonIcons)
		{
			GUIWndShareable.SetupSocialButtonIcon(icon, null);
		}
	}
	private void SetBuildingImage(TileBuilding tileBuilding)
	{
		if (this.buildingRoot)
		{
			UnityEngine.Object.DestroyImmediate(this.buildingRoot);
		}
		AqBuilding aqBuilding = AqBuildingsManager.Instance.SpawnBuilding(this.tileBuilding.Name);
		this.iconBuildingShield.gameObject.SetActive(false);
		aqBuilding.RootGameObject.SetLayerRecursively(this.iconBuilding.layer);
		aqBuilding.RootGameObject.transform.parent = this.iconBuilding.gameObject.transform;
		Bounds bounds = this.iconBuilding.GetComponent<tk2dSlicedSprite>().boxCollider.bounds;
		aqBuilding.EncapsulateInsideBounds(bounds, 0);
		aqBuilding.RootGameObject.transform.localPosition += new Vector3(0f, 0f, -0.1f);
		aqBuilding.SetAnimatorParam(AqBuilding.AnimationParamsEnum.BreakdownProtected, 2);
		this.buildingRoot = aqBuilding.RootGameObject;
	}
	public void UpdateData()
	{
		if (this.tileBuilding.BreakdownProtect && Mathf.RoundToInt(this.tileBuilding.GetGemEffectValue(GemsData.PropertyType.Protection)) <= 0)
		{
			this.tileBuilding.BreakdownProtect = true;
			this.CloseSelf();
		}
		else
		{
			int i = 0;
			int count = this.breakdownData.ItemsToRepair.Count;
			while (i < count)
			{
				this.items[i].SetData(this.breakdownData.ItemsToRepair[i].RepairItem, this.breakdownData.ItemsToRepair[i].Count, this);
				i++;
			}
			int insufficientItemsCostRealMoney = this.tileBuilding.ActiveBreakdown.InsufficientItemsCostRealMoney;
			this.btnBuyRepair.gameObject.SetActive(insufficientItemsCostRealMoney > 0);
			this.btnRepair.gameObject.SetActive(insufficientItemsCostRealMoney <= 0);
			Utilities.setText(this.lblBuyRepairCost, insufficientItemsCostRealMoney.ToString());
		}
	}
	public override void WindowIsActive()
	{
		this.UpdateData();
	}
	private void Upgrade()
	{
		if (this.tileBuilding.Name == "quest_house23")
		{
			return;
		}
		WindowsController.EnqueueWindow(Prefabs.WndProductBuildingUpgrade, this.tileBuilding, true, null, null);
	}
	private void Repair()
	{
		BreakdownData activeBreakdown = this.tileBuilding.ActiveBreakdown;
		if (activeBreakdown.CanFixBrokenProduction || activeBreakdown.ExchangeRubiesToInsufficientItems())
		{
			this.tileBuilding.FixProductionBreakdown(true);
			if (this.tileBuilding.id == GameFriendsManager.CurrentAskFriendData.buildGUID)
			{
				GameFriendsManager.helpFix_Remove();
			}
			PlayerPrefs.SetInt("BreakdownCountToShowWndBotAsk", PlayerPrefs.GetInt("BreakdownCountToShowWndBotAsk", 1) + 1);
			this.buildingRepaired = true;
			this.CloseSelf();
		}
	}
	public override void Close()
	{
		base.Close();
		if (this.buildingRepaired || this.tileBuilding.ActiveBreakdown == null)
		{
			return;
		}
		if (!this.tileBuilding.ActiveBreakdown.CanFixBrokenProduction)
		{
			DataCore.questCore.TryStartFriendsQuest();
		}
		if (DataCore.Instance.BreakdownCounter == PlayerPrefs.GetInt("BreakdownCountToShowWndBotAsk", 1))
		{
			PlayerPrefs.SetInt("BreakdownCountToShowWndBotAsk", 0);
			GUIWndBotAsk.TryShow(this.tileBuilding);
		}
		else
		{
			DataCore.Instance.promos.CheckActions(PromoActions.CheckActionReason.BreakDown, this.tileBuilding);
		}
	}
	public tk2dSprite icon;
	public tk2dSprite frameIcon;
	public GUIWndBuildingBrokenElement colectionDataInstance;
	public LocalizeTextField lblCaption;
	public tk2dTextMesh description;
	public SpriteButton btnUpgrade;
	public SpriteButton btnRepair;
	public SpriteButton btnBuyRepair;
	public tk2dTextMesh lblBuyRepairCost;
	public BuildingBrokenFriendsHelp friendsHelp;
	public GameObject upgradePanel;
	public tk2dBaseSprite iconBuildingBg;
	public GameObject iconBuilding;
	public tk2dBaseSprite iconBuildingShield;
	public tk2dBaseSprite[] socialButtonIcons;
	private GameObject buildingRoot;
	private TileBuilding tileBuilding;
	private GUIWndBuildingBrokenElement[] items;
	private BreakdownData breakdownData;
	private bool buildingRepaired;
}
