/*
 * Shows one product the player lacks: stock against the required count, the ruby price of the
 * shortfall, and a model of the first building type that makes it. Buying spends rubies on the
 * missing amount, then either closes itself or, when hosted inside the two-ingredient window, lets
 * that parent recheck or close. busy stays true until SetData finishes and is set again on
 * purchase, which blocks buying before data exists and repeated presses.
 */
using System;
using UnityEngine;

public class GUIWndProcessingResourceNeed : GUIWindow 
{
    public tk2dSprite icon;
    public tk2dBaseSprite iconBack;
    public GameObject buildingIcon;
    string buildId;

    public tk2dBaseSprite redBluePanel;
	public tk2dBaseSprite buildingIconBack;

	public LocalizeTextField lbl_productName;
    public tk2dTextMesh lbl_price;
    public tk2dTextMesh lbl_count;
    public LocalizeTextField lbl_buildingName;

    public GameObject buyButton;

    ProductData currentProduct;
    int neededCount;

    GUIWndProcessing2ResourceNeed possibleParent = null;

    GameObject buildingRoot = null;

    bool busy = true;

    public void SetData(string productName, int count)
    {
        // A parent is found only when this card sits inside the combined window; a standalone
        // window keeps null.
        if (transform.parent)
            possibleParent = transform.parent.GetComponent<GUIWndProcessing2ResourceNeed>();
        // The old model is destroyed first, so repeated SetData calls from the parent do not stack
        // models.
        if (buildingRoot != null)
            GameObject.DestroyImmediate(buildingRoot);

        currentProduct = DataCore.Instance.productData[productName];
        int prodInStorage = (DataCore.Instance.productStorage.ContainsKey(productName)) ? DataCore.Instance.productStorage[productName] : 0;

        // E.g. count 10 with 4 stored gives needed 6, label "4 / 10" and price 6 times the
        // purchase price; zero or less turns the panel blue and hides the buy button.
        neededCount = count - prodInStorage;
        Utilities.setText(lbl_count, prodInStorage + " / " + count);
        neededCount = count - prodInStorage;

        if (neededCount > 0)
        {
            redBluePanel.color = new Color(1f, 0, 0, 1);
            Utilities.setText(lbl_price, string.Empty + currentProduct.getPurchasePrice() * neededCount);
        } else
            redBluePanel.color = new Color(0, 179f / 255f, 225f / 255f, 1);

        if (buyButton != null)
            buyButton.SetActive(neededCount > 0);

        lbl_productName.updateText(currentProduct.localizedName.ToUpper(Localize.GetCulture()));
        Render.SwitchSprite(icon, currentProduct.Image);
        Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 0.9f, 0.9f);

        // Uses the first building data whose Productions list has this product; a special building
        // is spawned by its tile building name instead. The model goes on the icon back's layer,
        // is fitted into its collider bounds, and its key is kept for FindBuild.
        foreach (var kvp in DataCore.Instance.buildData)
        {
            if (kvp.Value.Productions.Contains(currentProduct.Name))
            {
                lbl_buildingName.updateText( kvp.Value.localizedName );

                var specialBuilding = TileSpecialBuilding.FindByProduction(kvp.Value.Name);
                var building = AqBuildingsManager.Instance.SpawnBuilding(specialBuilding != null
                                                                             ? specialBuilding.TileBuildingName
                                                                             : kvp.Value.Name);

                UnityExtension.SetLayerRecursively(building.RootGameObject, buildingIconBack.gameObject.layer);
                building.RootGameObject.transform.parent = buildingIconBack.gameObject.transform;
                building.EncapsulateInsideBounds(buildingIconBack.boxCollider.bounds, 0);
                buildingRoot = building.RootGameObject;
                buildId = kvp.Key;
                break;
            }
        }
        alignObjectGroups();
        busy = false;
    }

    private void FindBuild()
    {
        Utilities.findAndMarkTileWithId(buildId, currentProduct);
    }

    private void Buy()
    {
        if (busy) return;
        busy = true;
        // When the charge fails inside the combined window, the parent closes and nothing more
        // runs; a standalone window falls through and closes itself. busy stays true either way.
        if (DataCore.UseRubies(currentProduct.getPurchasePrice() * neededCount, true))
        {
            DataCore.Instance.productStorage.Add(currentProduct.Name, neededCount);
            Analytics.ProductBuy(currentProduct.Name, neededCount);
        }
        else if (possibleParent)
        {
            possibleParent.CloseSelf();
            return;
        }
        

        if (!possibleParent)
            CloseSelf();
        else
        {
            possibleParent.TestForSourceProductsEnoughAndCloseSelf();
        }
    }
}
