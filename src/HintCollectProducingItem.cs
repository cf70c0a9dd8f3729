/*
 * Shows a clickable hint above a producing tile. Show loads the prefab, using the _phone variant
 * on phones, parents it to the tile at the balloon position, and fills in the product icon and
 * multiplier. Buy acts only in World mode: it fires the stored callback, then redraws the hint
 * from the tile's current product.
 */
using UnityEngine;

public class HintCollectProducingItem : MonoBehaviour 
{

    public TileBuilding currentTile;

    public tk2dSprite icon;
    public tk2dSprite iconBack;
    public tk2dTextMesh lblMultiplier;

    private System.Action mOnClick;


    void Awake()
    {
        Render.SwitchSprite(this.iconBack, "button_empty");
    }

    public void setData(ProductData product, int multiplier) 
    {
        Render.SwitchSprite(this.icon, product.Image);
        Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 0.65f, 0.6f);

        if (lblMultiplier != null)
        {
            // A multiplier of 1 or less hides the label, although its text is still set.
            lblMultiplier.gameObject.SetActive(multiplier > 1);
            Utilities.setText(lblMultiplier, "x" + multiplier);
        }
    }

    public static HintCollectProducingItem Show(TileBuilding tile, System.Action onClick) 
    {
        HintCollectProducingItem instance = ((GameObject)Instantiate(CGResourceLoader.Load("HintCollectProducingItem" + (Utilities.isDevicePhone() ? "_phone" : "")))).GetComponent<HintCollectProducingItem>();
        instance.transform.parent = tile.Transform;
        instance.transform.localPosition = tile.baloon.position;

        instance.setData(tile.ActiveProduct, tile.ActiveProductMultiplier);
        instance.currentTile = tile;

        instance.mOnClick = onClick;

        instance.iconBack.name = "hint_collect_production_" + tile.Name;

        return instance;
    }

    public void Buy()
    {
        if (DataCore.Instance.currentMode != DataCore.Mode.World)
            return;

        mOnClick.Fire();

        // The bare this test is Unity's destroyed-object check, so nothing is redrawn if the
        // callback has removed this hint.
        if (this && currentTile != null && currentTile.ActiveProduct != null)
        {
            setData(currentTile.ActiveProduct, currentTile.ActiveProductMultiplier);
        }
    }
}
