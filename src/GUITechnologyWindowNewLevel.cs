/*
 * Shows a popup announcing that a technology reached a new level. SetData centres the window and
 * fills in the icon, the ruby reward, the description and up to three stars. The OK button clears
 * closingProhibited and closes the window. Close saves the scene state first, and
 * technology.GetRewardForNextLevel is only called when the object is destroyed.
 */
using UnityEngine;

public class GUITechnologyWindowNewLevel : GUIWindow
{ 
    public tk2dTextMesh lblDescription;
    public Renderer descriptionLabelWidthMarker;
    public tk2dTextMesh lblRubiesProfit;
    public LocalizeTextField lbl_labelOnOkButton;
    public tk2dSprite technologyIcon;
    public tk2dSprite technologyIconBack;
    public GameObject[] stars;

    private Technology technology;
    private void SetData(Technology tech)
    {
        technology = tech;

        transform.position = new Vector3(0.0f, 0.0f, transform.position.z);
        Render.SwitchSprite(technologyIcon, technology.data.image);
        Utilities.FixSpriteScaleBasedOnBack(technologyIcon, technologyIconBack, 0.5f, 0.5f);
        Utilities.setText(lblRubiesProfit, "" + technology.RubiesReward());
        Utilities.setText(lblDescription, Localize.Text("NEW LEVEL TECHNONOLOGY") + " " + technology.data.localizedName);
        // The first star is always shown, the second from level 2 and the third from level 3 up,
        // so level 2 shows two stars.
        stars[0].SetActive(true);
        stars[1].SetActive(technology.level > 1);
        stars[2].SetActive(technology.level > 2);
        if (lbl_labelOnOkButton != null)
            lbl_labelOnOkButton.updateText(Localize.Text("CLOSE"));

    }


    public void OnOkButtonPressed()
    {

        closingProhibited = false;
        CloseSelf();

    }

    /// <summary>
    /// Runs whenever the window object is destroyed, so the reward call follows the close however
    /// it was triggered.
    /// </summary>
    private void OnDestroy()
    {
        technology.GetRewardForNextLevel();
    }
    public override void Close()
    {
        SceneControl.Instance.SaveState();

        base.Close();
    }
	

}
