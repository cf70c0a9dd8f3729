/*
 * Fills a protection-offer window from the params passed to SetData. It spawns the target building
 * as a GUI-layer preview under buildPositor, shows the discounted and full prices with their
 * percent difference, and keeps the buy callback for Buy to fire. Closing the window also sends an
 * analytics event.
 */
using System;
using UnityEngine;

public class GUIWndActionProtect : ActionsRoundaboutItem
{
    public interface IParams : IActionWndParams
    {
        string targetBuildingName { get; }
    }

    public tk2dTextMesh lblPrice;
    public GameObject redLine;
    public tk2dTextMesh lblBuyBtn;
    public GameObject buildPositor;
    public tk2dTextMesh lblDiscount;
    Action onBuy;

    public override void SetData(object param)
    {
        var gParams = param as IParams;

        isMomental = true;

        MakeBuildImage(gParams.targetBuildingName);
        // Handlers are added, not replaced, so each SetData call adds one more for Buy to fire.
        onBuy += gParams.onBuy;

        Utilities.setText(lblBuyBtn, Localize.Text("Protect for") + " " + GUIWndBankCard.fixupPriceString(gParams.discountPriceDisplayed));

        string fullPrice = GUIWndBankCard.fixupPriceString(gParams.totalPriceDisplayed);
        if (fullPrice.Length <= 5)
            Utilities.setText(lblPrice, " ( " + fullPrice + " )");
        else
            Utilities.setText(lblPrice, "(" + fullPrice + ")");

        float fullPriceValue = GetPriceValue(gParams.totalPriceDisplayed);
        float promoPriceValue = GetPriceValue(gParams.discountPriceDisplayed);
        // Relative change from the full price to the promo price: full 10 and promo 7 give
        // (7-10)/10 = -0.3, which P0 shows as about -30 %.
        Utilities.setText(lblDiscount, ((promoPriceValue-fullPriceValue) / fullPriceValue).ToString("P0"));

        // Deferred to the end of the frame so the label's renderer bounds match the new text; the
        // red line then starts half the label's width to its left and sits slightly in front.
        Timer.WaitForEndOfFrame(() =>
        {
            redLine.transform.localPosition = lblPrice.transform.localPosition + new Vector3(-lblPrice.GetComponent<Renderer>().bounds.size.x/2, 0, -0.01f);
        });
    }

    private void MakeBuildImage(string buildName)
    {
        var building = AqBuildingsManager.Instance.SpawnBuilding(buildName);

        building.RootGameObject.transform.parent = buildPositor.transform;
        building.EncapsulateInsideBounds(building.transform.parent.parent.GetComponent<Renderer>().bounds);
        building.SetAnimatorParam(AqBuilding.AnimationParamsEnum.BreakdownProtected, 2);

        UnityExtension.SetLayerRecursively(building.RootGameObject, LayerMask.NameToLayer("GUI"));
    }

    void Buy()
    {
        onBuy.Fire();
    }

    protected override void MomentalActionClosed()
    {
        base.MomentalActionClosed();

        Analytics.ActionProtectClosed();
    }
}
