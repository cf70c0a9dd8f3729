/*
 * Window that offers breakdown protection for a production building, paid either with 200 rubies
 * or with a bonus protect. SetData must run first: it stores the tile, builds an animated preview
 * of the building, and shows the free or the ruby option depending on how many bonus protects are
 * owned. Both purchase paths end in UpgradeBuild, which marks the tile protected, fixes the
 * breakdown, clears a matching friend help request and closes all windows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ALNOMEX;

public class GUIWndProductionUpgrade : GUIWindow
{
    public tk2dTextMesh lblUpgradePrice;

    public tk2dTextMesh lblCaption;

    public tk2dBaseSprite wndFrame;

    public GameObject buildingIcon;

    public tk2dBaseSprite buildingIconBack;

    public GameObject bonusProtectionIcon;

    public GameObject cardBonusProtectFree;

    public GameObject cardProtectByRubies;

    public GameObject btnBonusProtectFree;

    public GameObject btnProtectByRubies;

    private ITileBuilding mTile;

    private GameObject buildingRoot;

    private List<tkModAnimatedSprite> mAnimSpritesEx = new List<tkModAnimatedSprite>();

    private void Update()
    {
        // Drives the animated sprites manually each frame, from the last entry to the first.
        for (int i = this.mAnimSpritesEx.Count - 1; i >= 0; i--)
        {
            this.mAnimSpritesEx[i].Update();
        }
    }

    private void Buy()
    {
        // 200 is the same price SetBuildingImage writes to the price label.
        if (DataCore.UseRubies(200))
        {
            this.UpgradeBuild();

            Analytics.ManufactureUpgrade(this.mTile.Name);
            Analytics.ActionDolphinBuildingProtectUsed(this.mTile.Name);
        }
    }

    private void BuyBonusProtect()
    {
        // The bonus protect must be used locally before the server request is sent. Only a "state"
        // of "true", in any letter case, applies the upgrade.
        if (SelnoMex.Actions.UseBonusProtect())
        {
            BackEndRequest.CallWithSession(
                "promos.subscription.buildingProtect",
                new { building = this.mTile.Name },
                delegate(ALNOMEX.JsonObject x)
                {
                    if (x.Contains("state") && x.GetString("state").ToLower() == "true")
                    {
                        this.UpgradeBuild();

                        Analytics.ManufactureUpgradeByBonus(this.mTile.Name);
                    }
                },
                x =>
                {
                    // On request failure every window is closed and a loading error is shown
                    // instead of applying the upgrade.
                    WindowsController.Instance.CloseAllWindows();
                    GUIErrorPopup.ShowLoadingError();

                });
        }
    }

    public void SetData(ITileBuilding tile)
    {
        this.mTile = tile;
        this.SetBuildingImage(this.mTile);

        // With at least one bonus protect, only the free card and button show; otherwise only the
        // ruby ones show.
        var hasBonusProtect = SelnoMex.Actions.CountBonusProtectBuilding() > 0;

        this.bonusProtectionIcon.SetActive(hasBonusProtect);
        this.cardBonusProtectFree.SetActive(hasBonusProtect);
        this.cardProtectByRubies.SetActive(!hasBonusProtect);

        this.btnBonusProtectFree.SetActive(hasBonusProtect);
        this.btnProtectByRubies.SetActive(!hasBonusProtect);

        Utilities.setText(this.lblCaption, tile.BuildData.localizedName);
    }

    private void SetBuildingImage(ITileBuilding tileBuilding)
    {
        // Removes the previous preview so that calling SetData again does not stack buildings.
        if (this.buildingRoot)
        {
            UnityEngine.Object.DestroyImmediate(this.buildingRoot);
        }
        AqBuilding aqBuilding = AqBuildingsManager.Instance.SpawnBuilding(tileBuilding.Name);
        aqBuilding.RootGameObject.SetLayerRecursively(this.buildingIcon.layer);
        aqBuilding.RootGameObject.transform.parent = this.buildingIconBack.gameObject.transform;
        Bounds bounds = this.buildingIconBack.boxCollider.bounds;
        aqBuilding.EncapsulateInsideBounds(bounds, 0);
        // Moves the preview 0.1 toward the camera in z, in front of its back sprite.
        aqBuilding.RootGameObject.transform.localPosition += new Vector3(0f, 0f, -0.1f);
        aqBuilding.SetAnimatorParam(AqBuilding.AnimationParamsEnum.BreakdownProtected, 2);

        this.buildingRoot = aqBuilding.RootGameObject;

        Utilities.setText(this.lblUpgradePrice, 200);
    }

    private void UpgradeBuild()
    {
        this.mTile.BreakdownProtect = true;

        mTile.FixProductionBreakdown();

        // Protecting the building that a pending friend help request targets removes that request.
        if (mTile.id == GameFriendsManager.CurrentAskFriendData.buildGUID)
        {
            GameFriendsManager.helpFix_Remove();
        }

        WindowsController.Instance.CloseAllWindows();
    }
}
