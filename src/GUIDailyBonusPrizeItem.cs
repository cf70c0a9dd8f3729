/*
 * Shows one chest reward and grants it to the player. SetData picks the icon by the item's type
 * and name, credits the product, collection item, coins or rubies straight away, and writes the
 * "x" count label. AnimateOut maps the icon's position from the GUI camera into the main camera's
 * world space and hands it to ResourceFlyEffect, then destroys the item. SetData must run before
 * AnimateOut, which reads the stored item.
 */
using UnityEngine;

public class GUIDailyBonusPrizeItem : MonoBehaviour, iAnimatedPrizeItem
{
    public GameObject icon;
    public tk2dTextMesh lbl_count;
    public GameObject iconCoins;
    public GameObject iconRubies;
    public tk2dBaseSprite iconBack;

    /// <summary>
    /// This item never takes the puzzle path, so SetDataForPuzzlePart is left empty.
    /// </summary>
    public bool isPuzzle { get { return false; } }

    public const float PUZZLE_ANIM_DELAY = 2f;
    private const float ICON_SCALE_FACTOR = 0.65f; 
    private const float TIME_TO_OUT = 2f;

    private DailyBonusChestContentItem item;


    public void SetData( DailyBonusChestContentItem _item )
    {
        this.item = _item;

        tk2dBaseSprite sprite = this.icon.GetComponent<tk2dBaseSprite>();

        switch (item.type)
        {
            case "product":
                // The reward is credited here, when the item is shown, not when it animates out;
                // item.name must be a key of productData.
                Render.SwitchSprite(sprite, DataCore.Instance.productData[item.name].Image);
                Utilities.FitSpriteScaleToBack(sprite, iconBack, ICON_SCALE_FACTOR, ICON_SCALE_FACTOR);
                DataCore.AddProductToStorage( item.name, item.count );
                break;
            case "inventory":
                // item.name must be a key of collectionData.
                Render.SwitchSprite(sprite, DataCore.Instance.collectionData[item.name].Image);
                Utilities.FitSpriteScaleToBack(sprite, iconBack, ICON_SCALE_FACTOR, ICON_SCALE_FACTOR);
                DataCore.AddCollectionItemToCollectionStorage( item.name, item.count );
                break;
            case "resource":
                // For resources the icon field is swapped to the coin or ruby object, so
                // AnimateOut and DestroySelf act on it. Names other than "money" and "rubies" keep
                // the default icon and grant nothing. A type outside the three cases also grants
                // nothing, but still gets a label.
                if (item.name == "money")
                {
                    this.iconCoins.SetActive(true);
                    this.icon.gameObject.SetActive(false);
                    this.icon = this.iconCoins;
                    DataCore.AddCoins(item.count);
                }
                if (item.name == "rubies")
                {
                    this.iconRubies.SetActive(true);
                    this.icon.gameObject.SetActive(false);
                    this.icon = this.iconRubies;
                    DataCore.AddRubies(item.count);
                }
                break;
        }
        Utilities.setText(lbl_count, "x"+item.count);
    }

    public void SetDataForPuzzlePart( int puzzleIndex, Vector3 puzzleTarget )
    {
    }

    // PUBLIC METHODS

    public void AnimateOut( float delay )
    {
        switch (item.type)
        {
            case "product":
                // The icon's screen point under the GUI camera is turned back into world space
                // through Camera.main, so the effect starts where the icon appears.
                Vector3? coords = Camera.main.ScreenToWorldPoint(SceneControl.Instance.guiCamera.WorldToScreenPoint(icon.transform.position));
                ResourceFlyEffect.ResourceType type = ResourceFlyEffect.ResourceType.product;
                string image = DataCore.Instance.productData[item.name].Image;
                ResourceFlyEffect.StartEffect(coords, type, 1, image);
                break;
            case "inventory":
                coords = Camera.main.ScreenToWorldPoint(SceneControl.Instance.guiCamera.WorldToScreenPoint(icon.transform.position));
                type = ResourceFlyEffect.ResourceType.tool;
                image = DataCore.Instance.collectionData[item.name].Image;
                ResourceFlyEffect.StartEffect(coords, type, 1, image);
                break;
            case "resource":
                if (item.name == "money")
                {
                    // No effect is started for coins or rubies; only their start point in
                    // ResourceFlyEffect.startCoords is set.
                    ResourceFlyEffect.startCoords[ResourceFlyEffect.ResourceType.coin] = Camera.main.ScreenToWorldPoint(SceneControl.Instance.guiCamera.WorldToScreenPoint(icon.transform.position));
                }
                if (item.name == "rubies")
                {
                    ResourceFlyEffect.startCoords[ResourceFlyEffect.ResourceType.rubie] = Camera.main.ScreenToWorldPoint(SceneControl.Instance.guiCamera.WorldToScreenPoint(icon.transform.position)); ;
                }
                break;
                
        }
        // The delay argument is not used, and the item is destroyed at once.
        DestroySelf();
    }
    

    private void DestroySelf()
    {
        GameObject.Destroy(this.gameObject);
        // Also destroys the object held in icon, which after a resource swap is iconCoins or
        // iconRubies.
        GameObject.Destroy(this.icon.gameObject);
    }

  
}
