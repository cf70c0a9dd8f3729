/*
 * Lets the player choose how many of a stored product to sell with a slider, showing the price for
 * that amount and what the product is used for. sliderValueUpdate reads productData, so SetData
 * must run before Start's first call, which opens at the full amount. Sell looks for a visible,
 * uncanceled mini quest with a task on this product and, if selling would leave less than it
 * needs, switches to the caution window instead. The slider is registered with the scene menu in
 * Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIWndProductionSell : GUIWindow
{

    private ProductData productData;

    public tk2dBaseSprite iconBack;
    public tk2dSprite icon;
    public tk2dTextMesh lblName;
    public tk2dSlicedSprite NameBackSprite;

    public tk2dTextMesh lblCostMoney;
    public tk2dSprite iconCoin;
    public tk2dSprite iconHoliday;

    public tk2dTextMesh lblCostMoneyLeftPanel;
    public tk2dSprite iconCoinLeft;
    public tk2dSprite iconHolidayLeft;
    public tk2dTextMesh lblProductQuantityLeftPanel;

    public LocalizeTextField lblSellFor;

    private SceneControl sceneControl;

    /// <summary>
    /// Amount owned; the slider spans 1 to this value.
    /// </summary>
    int productQuantity = 1;

    int currentSellQuantity = 1;

    tk2dSlider slider;
    public tk2dSlicedSprite sliderBackground;
    public tk2dSprite sliderHead;
    public tk2dTextMesh lbl2Sell;
    public tk2dTextMesh lblProductionQuantity;
    public tk2dTextMesh lblProductionQuantityPanel;
    public GameObject sliderPack;
    public GameObject buttonPack;

    public GameObject usedForBlock;
    public GameObject usedForIcon;

    private float btnPosY;

    public override string layer
    {
        get { return "messages"; }
    }

    protected override void Awake()
    {
        base.Awake();
        sceneControl = SceneControl.Instance;

        // Built from the background and head sprites; value changes reach sliderValueUpdate by
        // method name.
        slider = new tk2dSlider(sliderBackground.gameObject, sliderHead, 0);
        slider.isGUI = true;
        sceneControl.menu.AddTkSlider(slider);

        slider.updateEveryFrame = true;
        slider.setOnValueChange(gameObject, "sliderValueUpdate");
    }

    protected override void Start()
    {
        base.Start();
        sliderValueUpdate(1f);
    }

    public void sliderValueUpdate(float v)
    {
        // Maps v in 0..1 to 1..productQuantity, e.g. v 0.5 with 9 owned gives 1 + round(4) = 5.
        // The price is the larger of the holiday and normal sell prices times that amount, and the
        // holiday icon is used whenever a holiday price exists.
        currentSellQuantity = (1 + Mathf.RoundToInt(v * (productQuantity - 1)));
        Utilities.setText(lbl2Sell, currentSellQuantity.ToString());
        Utilities.setText(lblCostMoney, string.Empty + Mathf.Max(productData.getSellHolidayPrice(), productData.getSellPrice()) * currentSellQuantity);
        lblSellFor.updateText(Localize.Text("Sell", null) + " " + currentSellQuantity + " " + Localize.Text("for", null));
        Utilities.AlignSpriteWithLabelOnPosition((productData.getSellHolidayPrice() > 0) ? iconHoliday : iconCoin, lblCostMoney, true, iconCoin.transform.parent.position);
        // When not dragged, the head snaps to the rounded amount, e.g. 5 of 9 gives 0.5; with a
        // single item it is pinned to 1 so no division by zero occurs.
        if (!slider.selected && productQuantity > 1)
            slider.setValue((float)(currentSellQuantity - 1) / (float)(productQuantity - 1));
        else if (!slider.selected && productQuantity == 1)
            slider.setValue(1f);
        alignObjectGroups();
    }

    public struct DataParam
    {
        public ProductData data;
        public int productCount;

        public DataParam(ProductData data, int productCount)
        {
            this.data = data;
            this.productCount = productCount;
        }
    }
    public void SetData(DataParam param)
    {
        productData = param.data;
        productQuantity = param.productCount;

        // Without a slider the buttons sit at the right frame's vertical center; with one they
        // move down by half its height, to the frame's bottom edge.
        btnPosY = transform.Find("frame_right").GetComponent<Renderer>().bounds.center.y;

        if (productQuantity == 1)
        {
            slider.Active = false;
            sliderPack.SetActive(false);
        }
        else
        {
            sliderPack.SetActive(true);
            slider.Active = true;
            btnPosY -= transform.Find("frame_right").GetComponent<Renderer>().bounds.size.y / 2;
        }

        buttonPack.transform.localPosition = new Vector3(buttonPack.transform.localPosition.x, btnPosY, buttonPack.transform.localPosition.z);

        Utilities.FitTextInSizeByXReturnLines(lblName, productData.localizedName, 0.325f, 2);

        Utilities.setText(lblProductionQuantity, productQuantity + "");
        Utilities.setText(lblProductionQuantityPanel, productQuantity + "");

        iconCoinLeft.gameObject.SetActive(productData.getSellPrice() > 0);
        iconHolidayLeft.gameObject.SetActive(productData.getSellHolidayPrice() > 0);
        Utilities.setText(lblCostMoneyLeftPanel, string.Empty + productQuantity * Mathf.Max(productData.getSellHolidayPrice(), productData.getSellPrice()));
        // The left price pairs its icon at the grandparent's x and the parent's y.
        Vector3 currentPos = iconCoinLeft.transform.parent.position;
        currentPos.x = iconCoinLeft.transform.parent.parent.position.x;
        Utilities.AlignSpriteWithLabelOnPosition((productData.getSellHolidayPrice() > 0) ? iconHolidayLeft : iconCoinLeft,
            lblCostMoneyLeftPanel, true, currentPos);

        Utilities.setText(lblProductQuantityLeftPanel, string.Empty + productQuantity);

        iconCoin.gameObject.SetActive(productData.getSellPrice() > 0);
        iconHoliday.gameObject.SetActive(productData.getSellHolidayPrice() > 0);
        Utilities.setText(lblCostMoney, string.Empty + Mathf.Max(productData.getSellHolidayPrice(), productData.getSellPrice()) * currentSellQuantity);

        Render.SwitchSprite(icon, productData.Image);

        // Shrinks the icon so neither side exceeds 30% of the back, never enlarging it; e.g. back
        // 100 wide and icon 60 wide gives 0.5.
        float scale = Mathf.Min(1f, Mathf.Min((iconBack.GetComponent<Renderer>().bounds.size.x * 0.3f) / icon.GetComponent<Renderer>().bounds.size.x,
                                             (iconBack.GetComponent<Renderer>().bounds.size.y * 0.3f) / icon.GetComponent<Renderer>().bounds.size.y));
        icon.scale = new Vector3(scale, scale, 1);

        int valid_usedFor_count = 0;
        // One clone per UsedFor entry, skipping holiday entries unless HolidayEvent.FilterByName
        // passes. Clones are laid left to right at template width times the count of shown
        // entries, so skipped ones leave no gaps; the template is hidden and the block shows only
        // if any were added.
        foreach (var p in productData.UsedFor)
        {
            if (!string.IsNullOrEmpty(p.HolidayName) && !HolidayEvent.FilterByName(p.HolidayName))
                continue;
            
            var useItem = UnityEngine.GameObject.Instantiate(usedForIcon);
            useItem.transform.parent = usedForIcon.transform.parent;
            useItem.transform.localPosition = usedForIcon.transform.localPosition +
                                              new Vector3(usedForIcon.GetComponent<Renderer>().bounds.size.x * valid_usedFor_count, 0f, 0f);
            tk2dSprite useProductSprite = useItem.transform.GetChild(0).GetComponent<tk2dSprite>();
            Render.SwitchSprite(useProductSprite, p.Image);
            Utilities.FitSpriteScaleToBack(useProductSprite, useItem.GetComponent<tk2dSprite>(), 0.5f, 0.5f);
            valid_usedFor_count++;
        }
        usedForIcon.SetActive(false);

        usedForBlock.transform.localPosition = new Vector3(usedForBlock.transform.localPosition.x,
                    usedForBlock.transform.localPosition.y, 0f);

        usedForBlock.SetActive(valid_usedFor_count > 0);
    }

    private void Sell()
    {
        // Quest that need to sell product
        IQuest questTargetForSell = null;
        int questTargetCount = 0;

        // Only the first visible mini quest with a matching task is used, its matching task counts
        // summed. E.g. owning 10 and selling 8 leaves 2, so a quest needing 5 triggers the
        // caution.
        List<IQuest> miniQuestsVisible = DataCore.questCore.quests.FindAll(q => q.isMiniQuest && (!q.IsCancelable() || !q.cancelable.Canceled) && q.visible);
        foreach (IQuest q in miniQuestsVisible)
        {
            foreach (IQuestTask t in q.tasks)
            {
                if (t.destID == productData.Name)
                {
                    questTargetCount += t.count;
                    if (questTargetForSell == null)
                        questTargetForSell = q;
                }
            }
            if (questTargetForSell != null)
                break;
        }

        if (questTargetForSell != null && productQuantity - currentSellQuantity < questTargetCount)
        {
            // The caution window receives the owned count and chosen amount and performs the sale
            // itself if confirmed.
            WindowsController.EnqueueWindow(Prefabs.WndProductSellCaution, new GUIWndProductSellCaution.Param(questTargetForSell, productData, productQuantity, currentSellQuantity), true);
            CloseSelf();
        }
        else
        {
            DoSell();
        }
    }

    /// <summary>
    /// Plays the coin sound, sells the chosen amount and closes.
    /// </summary>
    void DoSell()
    {
        AudioManager.PlaySound(AudioManager.SoundID.COIN_DROP, 1f);
        DataCore.SellProduct(productData.Name, currentSellQuantity);
        CloseSelf();
    }

    void OnDestroy()
    {
        // Removes the slider registered in Awake from the scene menu.
        sceneControl.menu.RemoveTkSlider(slider);
    }
}
