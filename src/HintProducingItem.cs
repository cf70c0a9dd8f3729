/*
 * Shows a progress balloon over a tile that is producing. Show places it at the tile's balloon
 * position, draws the active product and multiplier, and starts the bar at 0. Callers then feed
 * progress through IBaloonProgress.SetProgress. Buy, in World mode only, opens the production view
 * for the holding tile.
 */
using UnityEngine;

public class HintProducingItem : MonoBehaviour, IBaloonProgress
{
    [SerializeField]    tk2dSprite icon;
    [SerializeField]    tk2dSprite iconBack;
    [SerializeField]    tk2dSprite mProgressFg;
    [SerializeField]    tk2dSprite mProgressBg;
    [SerializeField]    AqProgress mAqProgress;

    [SerializeField]    tk2dTextMesh lblMultiplier;

    TileBuilding mHolder;

    void Awake()
    {
        Render.SwitchSprite(iconBack, "button_progress");
        Render.SwitchSprite(mProgressFg, "progress_fg");
        Render.SwitchSprite(mProgressBg, "progress_bg");
    }
    public void setData(ProductData product, int multiplier)
    {
        Render.SwitchSprite(icon, product.Image);
        Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 0.65f, 0.6f);

        if (lblMultiplier != null)
        {
            // The label is visible only for multipliers above 1.
            lblMultiplier.gameObject.SetActive(multiplier > 1);
            Utilities.setText(lblMultiplier, "x" + multiplier);
        }
    }

    public static HintProducingItem Show(TileBuilding tile)
    {
        HintProducingItem instance = ((GameObject)Instantiate(CGResourceLoader.Load("HintProducingItem"))).GetComponent<HintProducingItem>();
        instance.transform.parent = tile.Transform;
        instance.transform.localPosition = tile.baloon.position;
        instance.setData(tile.ActiveProduct, tile.ActiveProductMultiplier);
        instance.mHolder = tile;
        // Including the tile name gives each tile's hint its own object name.
        instance.iconBack.name = "production_hint_" + tile.Name;

        instance.SetProgress(0);

        return instance;
    }

    public void Buy()
    {
        if (DataCore.Instance.currentMode != DataCore.Mode.World)
            return;

        GameStatePlay.ShowBuildProduction(mHolder, string.Empty);
    }

    /// <summary>
    /// Takes a fraction, not a percent: 0.4 becomes 40 on the bar.
    /// </summary>
    public void SetProgress(float progress)
    {
        mAqProgress.Percent = progress * 100;
    }
}
