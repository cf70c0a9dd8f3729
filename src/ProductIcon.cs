/*
 * Fills a product cell from a quest task. It shows the task's image, the count as "N x", and the
 * sell price of the product named by destID.
 */
using UnityEngine;

public class ProductIcon : MonoBehaviour 
{
    public tk2dBaseSprite icon;
    public tk2dTextMesh productCount;
    public tk2dTextMesh price;

    public void SetData(IQuestTask data)
    {
        Render.SwitchSprite(icon, data.image);
        Utilities.setText(productCount, data.count + " x");
        Utilities.setText(price, ProductData.ObjectByName(data.destID).getSellPrice());
    }
}
