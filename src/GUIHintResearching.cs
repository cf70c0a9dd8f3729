/*
 * Places a researching hint over a tile building, with an icon and a progress bar. Show loads the
 * prefab and parents it to the tile at the tile's balloon position. It then remembers the tile for
 * Buy. SetProgress maps a 0–1 fraction onto the bar.
 */
using UnityEngine;

public class GUIHintResearching : MonoBehaviour, IBaloonProgress
{
    [SerializeField]
    protected tk2dSprite icon;

    [SerializeField]
    protected tk2dSprite mProgressFg;

    [SerializeField]
    protected tk2dSprite mProgressBg;

    [SerializeField]
    protected AqProgress mAqProgress;

    private ITileBuilding mHolder;

    private void Awake()
    {
        Render.SwitchSprite(this.mProgressFg, "progress_fg");
        Render.SwitchSprite(this.mProgressBg, "progress_bg");
        Render.SwitchSprite(this.icon, "button_researching");
    }
    public static GUIHintResearching Show(ITileBuilding tile)
    {
        // Each call creates a new instance from the "HintResearching" resource. The caller owns
        // the returned object and must remove it.
        GUIHintResearching component = ((GameObject)UnityEngine.Object.Instantiate(CGResourceLoader.Load("HintResearching"))).GetComponent<GUIHintResearching>();
        component.transform.parent = tile.Transform;
        component.mHolder = tile;
        // localPosition is set after parenting, so the balloon offset is relative to the tile.
        component.transform.localPosition = tile.baloon.position;
        component.SetProgress(0f);
        return component;
    }

    public void Buy()
    {
        // Taps do nothing outside NORMAL mode.
        if (DataCore.Instance.currentMode == DataCore.eModes.NORMAL)
            this.mHolder.ShowQuestBuildingInfo();
    }

    public void SetProgress(float progress)
    {
        // Input is a fraction: 0.4 becomes Percent 40.
        this.mAqProgress.Percent = progress * 100f;
    }
}
