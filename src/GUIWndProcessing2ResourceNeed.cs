/*
 * Shows two ingredient shortfalls side by side, passing each name and required count to a child
 * resource card, and keeps the values so it can recheck stock after a purchase.
 */
using UnityEngine;

public class GUIWndProcessing2ResourceNeed : GUIWindow
{
    public GUIWndProcessingResourceNeed card1;
    public GUIWndProcessingResourceNeed card2;

    int prod1Count = 0;
    int prod2Count = 0;
    string prod1Name;
    string prod2Name;


    public void SetData(string productName1, int count1, string productName2, int count2)
    {
        prod1Count = count1;
        prod2Count = count2;

        prod1Name = productName1;
        prod2Name = productName2;

        card1.SetData(productName1, count1);
        card2.SetData(productName2, count2);
        alignObjectGroups();
    }

    public void TestForSourceProductsEnoughAndCloseSelf()
    {
        // A product missing from storage counts as short.
        bool src1IsEnough = DataCore.Instance.productStorage.ContainsKey(prod1Name) && (DataCore.Instance.productStorage[prod1Name] >= prod1Count);
        bool src2IsEnough = DataCore.Instance.productStorage.ContainsKey(prod2Name) && (DataCore.Instance.productStorage[prod2Name] >= prod2Count);

        SetData(prod1Name, prod1Count, prod2Name, prod2Count);

        // Closes only when both required counts are covered; otherwise both cards are redrawn with
        // current stock.
        if (src1IsEnough && src2IsEnough)
        {
            CloseSelf();
        }
        else
        {
            SetData(prod1Name, prod1Count, prod2Name, prod2Count);
        }
    }
}
