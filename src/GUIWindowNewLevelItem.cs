/*
 * Fills one card of the level-up scroll in one of three ways: setCard shows an image and a name,
 * setBuild spawns a building model and fits it into the card bounds, and setTerritory shows a
 * fixed territory card. Every setter activates the card itself. setBuild compares the building's
 * levels with the player's current level from DataCore to choose the new marker, upgrade icon,
 * count badge and background.
 */
using UnityEngine;
using System;

public class GUIWindowNewLevelItem : MonoBehaviour
{
    public tk2dTextMesh lbl_name;
    public tk2dBaseSprite icon;
    public GameObject iconGO;
    public tk2dBaseSprite iconBG;
    public GameObject iconUpgrade;
    public GameObject iconArea;
    public GameObject bgBlue, bgCyan, bgGreen;
    public GameObject bgCount;
    public tk2dTextMesh lblCount;
    public GameObject newMarker;

    public tk2dSlicedSprite buildingBounds;
    public GameObject brush;

    GameObject buildingRoot;

    void Awake()
    {
        if (brush != null)
            brush.SetActive(false);
    }

    public void setCard(string name, string image)
    {
        gameObject.SetActive(true);
        if (iconUpgrade != null)
            iconUpgrade.SetActive(false);

        if (iconArea != null)
            iconArea.SetActive(false);

        Render.SwitchSprite(icon, image);
        Utilities.FixSpriteScaleBasedOnBack(icon, iconBG, 1f);
        // The name is upper-cased with the localization culture before it is fitted into the
        // label. A null name would throw here.
        Utilities.FitTextInSizeByXReturnLines(lbl_name, name.ToUpper(Localize.GetCulture()), 0.35f, 3);
    }

    public void setBuild(BuildingData bData)
    {
        gameObject.SetActive(true);

        // A model from an earlier setBuild call on this card is destroyed first, so models do not
        // stack.
        if (buildingRoot != null)
            DestroyImmediate(buildingRoot);

        iconArea.SetActive(false);

        newMarker.SetActive(bData.MinLevel == DataCore.Instance.level);

        iconUpgrade.SetActive(bData.BuildType == BuildingTypeEnum.RESIDENCE && bData.MinLevel < DataCore.Instance.level);
        bgCount.SetActive(false);
        // With MaxCountLevels {3, 6} and values {1, 3}, level 6 gives index 1 and a badge of "+2".
        // If the level is not listed or is at index 0, the text is "+1" but the badge stays
        // hidden.
        if (bData.BuildType == BuildingTypeEnum.PRODUCTION && bData.MinLevel < DataCore.Instance.level)
        {
            int cnt = 1;
            if (bData.MaxCountLevels.Contains(DataCore.Instance.level))
            {
                var ind = bData.MaxCountLevels.IndexOf(DataCore.Instance.level);
                if (ind > 0)
                {
                    bgCount.SetActive(true);
                    cnt = bData.MaxCountLevelsValue[ind] - bData.MaxCountLevelsValue[ind - 1];
                }
            }
            Utilities.setText(lblCount, "+" + cnt);
        }

        var building = AqBuildingsManager.Instance.SpawnBuilding(bData.Name);

        building.RootGameObject.SetLayerRecursively(buildingBounds.gameObject.layer);
        building.RootGameObject.transform.parent = buildingBounds.gameObject.transform;

        // A 1x1 building is narrowed to 70% width before it is fitted into the bounds.
        if (building.Size == new Vector2dInt(1, 1))
            buildingBounds.scale = new Vector3(0.7f, 1f, 1f);

        building.EncapsulateInsideBounds(buildingBounds.boxCollider.bounds);

        // Moves the model slightly toward the camera so it draws in front of the card background.
        building.transform.localPosition += new Vector3(0f, 0f, -0.1f);

        buildingRoot = building.RootGameObject;

        Utilities.setText(lbl_name, bData.localizedName);

        // Exactly one background is active. Green is for production, cyan for a residence unlocked
        // earlier, and blue for everything else, including a residence new at this level.
        bgGreen.SetActive(bData.BuildType == BuildingTypeEnum.PRODUCTION);
        bgCyan.SetActive(bData.BuildType == BuildingTypeEnum.RESIDENCE && bData.MinLevel != DataCore.Instance.level);
        bgBlue.SetActive(bData.BuildType != BuildingTypeEnum.PRODUCTION && (bData.BuildType != BuildingTypeEnum.RESIDENCE || bData.MinLevel == DataCore.Instance.level));
    }

    public void setTerritory()
    {
        gameObject.SetActive(true);
        // A territory card never shows the new marker, the upgrade icon or the count badge, only
        // the area icon on a blue background.
        newMarker.SetActive(false);
        iconUpgrade.SetActive(false);
        bgCount.SetActive(false);
        Utilities.setText(lbl_name, Localize.Text("TERRITORY"));
        iconUpgrade.SetActive(false);
        iconArea.SetActive(true);
        bgCyan.SetActive(false);
        bgGreen.SetActive(false);
        bgBlue.SetActive(true);
    }
}
