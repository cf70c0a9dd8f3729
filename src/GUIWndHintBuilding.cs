/*
 * Attaches a small hint with an icon and a progress bar to a building. Show loads the
 * "HintBuilding" prefab, parents it to the tile's transform, places it at the balloon position and
 * resets progress to zero. SetProgress takes a fraction and passes it to AqProgress as a percent.
 * Buy opens build production only in editor mode.
 */
using UnityEngine;

public class GUIWndHintBuilding : MonoBehaviour, IBaloonProgress
{
	[SerializeField]
	tk2dSprite icon;

	[SerializeField]
	tk2dSprite mProgressFg;

    [SerializeField]
    tk2dSprite mProgressBg;

    [SerializeField]
    AqProgress mAqProgress;

	ITileBuilding mHolder;

	void Awake()
	{
        Render.SwitchSprite(mProgressFg, "progress_fg");
        Render.SwitchSprite(mProgressBg, "progress_bg");
	}

	public static GUIWndHintBuilding Show(ITileBuilding tile)
	{
		var o = Instantiate(CGResourceLoader.Load("HintBuilding")) as GameObject;
		var self = o.GetComponent<GUIWndHintBuilding>();
		self.transform.parent = tile.Transform;
		self.mHolder = tile;

		// The upgrade icon is used while upgrading, and the build icon in every other state.
		Render.SwitchSprite(self.icon, tile.BuildState == BuildingState.UPGRADING ? "button_upgrade" : "button_build");

		self.transform.localPosition = tile.baloon.position;

        self.SetProgress(0);

		return self;
	}

	public void Buy()
	{
		// Outside editor mode, a press does nothing.
		if (DataCore.Instance.currentMode != DataCore.Mode.EDITOR)
			return;

		GameStatePlay.ShowBuildProduction(this.mHolder, string.Empty);
	}

    public void SetProgress(float progress)
    {
        // Converts a fraction to a percent, e.g. 0.25 becomes 25.
        mAqProgress.Percent = progress * 100;
    }
}
