/*
 * Warns before selling a product a visible mini quest still needs, showing the owned count against
 * the task count and, for timed quests, a live countdown. The player can sell anyway, keep the
 * product, or close all windows and open the quest. When the countdown reaches zero with the
 * window open, the sale runs automatically.
 */
using UnityEngine;


public class GUIWndProductSellCaution : GUIWindow
{
    public tk2dTextMesh lblQuestTimer;
    public tk2dTextMesh lblProductCount;
    public tk2dSprite productIcon;

    private bool timerActive = false;
    private IQuest quest = null;
    private ProductData product = null;
    private int productCount = 0;
    private int sellCount = 0;

    public override string layer
    {
        get { return "messages"; }
    }

    protected override void Awake()
    {
        // The timer label stays hidden unless SetData finds a timed quest.
        lblQuestTimer.gameObject.SetActive(false);
    }

    public class Param
    {
        public IQuest quest;
        public ProductData product;
        public int productCount;
        public int sellCount;

        public Param(IQuest quest, ProductData product, int productCount, int sellCount)
        {
            this.quest = quest;
            this.product = product;
            this.productCount = productCount;
            this.sellCount = sellCount;
        }
    }

    private void SetData(Param parameters)
    {
        quest = parameters.quest;
        product = parameters.product;
        productCount = parameters.productCount;
        sellCount = parameters.sellCount;

        // A positive timer marks a timed quest; curTimer is the time left, shown as HH:MM:SS.
        if (quest.timer > 0)
        {
            timerActive = true;
            lblQuestTimer.gameObject.SetActive(true);
            Utilities.setText(lblQuestTimer, Utilities.timeFromInt(quest.curTimer, Utilities.TimeFormat.HH_MM_SS));
        }

        // The first task whose destID matches the product supplies the target; with no match the
        // count label is left unchanged.
        foreach (IQuestTask task in quest.tasks)
        {
            if (task.destID == product.Name)
            {
                Utilities.setText(lblProductCount, string.Empty + productCount + "/" + task.count);
                break;
            }
        }

        Render.SwitchSprite(productIcon, product.Image);
    }

    void Update()
    {
        if (timerActive)
        {
            Utilities.setText(lblQuestTimer, Utilities.timeFromInt(quest.curTimer, Utilities.TimeFormat.HH_MM_SS));
            // Checked every frame while the timer runs; at zero or below it sells sellCount and
            // closes.
            if (quest.curTimer <= 0)
                SellProduct();
        }
    }

    private void ShowQuest()
    {
        WindowsController.Instance.CloseAllWindows(false);
        quest.ShowDialog();
    }

    private void SellProduct()
    {
        DataCore.SellProduct(product.Name, sellCount);
        CloseSelf();
    }

    private void DontSell()
    {
        CloseSelf();
    }
}
