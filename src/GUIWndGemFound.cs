/*
 * Found-gem popup that blocks closing until CollectGem is called. SetData shows the gem's name,
 * size and icon, plus an icon for the building type the gem is available for. Showinfo opens the
 * description card. Close starts a fly effect from the gem icon before closing, so the effect
 * plays on every close.
 */
using UnityEngine;

public class GUIWndGemFound : GUIWindow
{
    public override string layer { get {return "messages";} }

    public tk2dTextMesh gemName;
    public tk2dTextMesh gemSize;
    public tk2dSprite gemIcon;
    public tk2dSprite gemDestIcon;
    public GemDescriptionCard descriptionCard;

    GemStone stone;

    private void SetData(GemStone stone)
    {
        this.stone = stone;
        closingProhibited = true;

        Utilities.setText(gemName, stone.LocalizedName);
        stone.SetIcon(gemIcon, true);
        Utilities.setText(gemSize, stone.LocalizedSize);

        string iconSpriteName;
        // Maps the building type to an icon sprite; any other type hides that icon.
        switch (stone.AvailableBuildingType)
        {
            case BuildingTypeEnum.RESIDENCE:
                iconSpriteName = "HouseIcon";
                break;
            case BuildingTypeEnum.BUSINESS:
                iconSpriteName = "JoyIcon";
                break;
            case BuildingTypeEnum.PRODUCTION:
                iconSpriteName = "FactoryIcon";
                break;
            case BuildingTypeEnum.DECOR:
                iconSpriteName = "DecorIcon";
                break;
            default:
                gemDestIcon.gameObject.SetActive(false);
                iconSpriteName = string.Empty;
                break;
        }
        if (Utilities.isDevicePhone())
            iconSpriteName += "_phone";
        gemDestIcon.SetSprite(iconSpriteName);
    }

    void CollectGem()
    {
        closingProhibited = false;
        CloseSelf();
    }

    void Showinfo()
    {
        descriptionCard.gameObject.SetActive(true);
        descriptionCard.SetData(stone);
    }

    public override void Close()
    {
        // The gem icon's GUI position is converted to world space so the effect starts where the
        // icon is shown.
        ResourceFlyEffect.StartEffect(Utilities.GuiToWorld(gemIcon.transform.position),
            ResourceFlyEffect.ResourceType.gem, (int) stone.GemClass, stone.Image);
        base.Close();
    }
}
