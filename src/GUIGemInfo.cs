/*
 * Shows a gem's name, size, icon and an icon for the building type it belongs to, with a
 * description card opened by a button. Awake hides the card and hooks up the button once. SetData
 * must run before the button is pressed, because the card is filled from the stored stone.
 */
using UnityEngine;

public class GUIGemInfo : MonoBehaviour
{
    public bool forbidShowButton { get; set; }

    public tk2dTextMesh textName;
    public tk2dTextMesh textSize;
    public tk2dSprite iconGem;
    public tk2dSprite iconDestination;
    public GemDescriptionCard descriptionCard;
    public SpriteButton buttonShowDescrition;

    private GemStone _stone;

    public void SetData(GemStone stone)
    {
        _stone = stone;
        Utilities.setText(textName, stone.LocalizedName);
        stone.SetIcon(iconGem, true);
        Utilities.setText(textSize, stone.LocalizedSize);
    
        SetupDestinationIcon(IconIdFromBuildingType(stone.AvailableBuildingType));
    }

    private void Awake()
    {
        if (descriptionCard != null) descriptionCard.gameObject.SetActive(false);
        buttonShowDescrition.onRelease += buttonShowDescrition_onRelease;
    }

    private void buttonShowDescrition_onRelease()
    {
        // Setting forbidShowButton leaves the button hooked up, but presses then do nothing.
        if (!forbidShowButton && descriptionCard != null)
        {
            descriptionCard.gameObject.SetActive(true);
            if (descriptionCard != null) descriptionCard.SetData(_stone);
        }
    }

    private void SetupDestinationIcon(string iconID)
    {
        // An empty id, which comes from any building type without an icon, hides the destination
        // icon instead of setting a blank sprite.
        bool displaySpec = !string.IsNullOrEmpty(iconID);
        iconDestination.gameObject.SetActive(displaySpec);
        if (displaySpec)
        {
            iconDestination.SetSprite(iconID);
        }
    }

    private static string IconIdFromBuildingType(BuildingTypeEnum type)
    {
        string baseName;
        switch (type)
        {
        case BuildingTypeEnum.RESIDENCE:
            baseName = "HouseIcon";
            break;
        case BuildingTypeEnum.BUSINESS:
            baseName = "JoyIcon";
            break;
        case BuildingTypeEnum.PRODUCTION:
            baseName = "FactoryIcon";
            break;
        case BuildingTypeEnum.DECOR:
            baseName = "DecorIcon";
            break;
        default:
            return string.Empty;
        }
        // Phone builds use sprite names with a _phone suffix, so HouseIcon becomes
        // HouseIcon_phone.
        if (Utilities.isDevicePhone()) baseName += "_phone";
        return baseName;
    }
}
