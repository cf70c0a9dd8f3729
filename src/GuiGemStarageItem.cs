/*
 * Fills one gem card in the gems storage tab from a GemStone: name, icon, size, count, destination
 * building icon and new marker, and passes clicks to the owning tab.
 */
using System;

using UnityEngine;

public class GuiGemStarageItem : MonoBehaviour
{
  public BigStarageGemsTab storage;
  public tk2dTextMesh lblName;
	public tk2dSprite icon;
  public tk2dSprite destinationIcon;
  public tk2dTextMesh lblSize;
  public tk2dTextMesh lblCount;
  public GameObject bluePanel;
  public GameObject lblNew;

  [HideInInspector]
	public GemStone stone;

  public void SetItem(GemStone stone, int count = 1)
	{
    this.stone = stone;

    // Spaces become line breaks, putting each word of the name on its own line.
    Utilities.setText(lblName, stone.LocalizedName.Replace(" ", "\n"));
		stone.SetIcon(icon, true);

    Utilities.setText(lblSize, stone.LocalizedSize);
    Utilities.setText(lblCount, count);

    // The blue count panel appears only for stacks of more than one.
    bluePanel.SetActive(count > 1);

    string iconType;
    switch (stone.AvailableBuildingType)
    {
      case BuildingTypeEnum.RESIDENCE : iconType = "HouseIcon"; break;
      case BuildingTypeEnum.BUSINESS: iconType = "JoyIcon"; break;
      case BuildingTypeEnum.PRODUCTION: iconType = "FactoryIcon"; break;
      case BuildingTypeEnum.DECOR: iconType = "DecorIcon"; break;

      // Other building types hide the icon, but the phone suffix is still added before SetSprite.
      default:
        destinationIcon.gameObject.SetActive(false);
        iconType = string.Empty; 
        break;
    }
    if (Utilities.isDevicePhone())
      iconType += "_phone";
    destinationIcon.SetSprite(iconType);

    lblNew.SetActive(stone.isNew);
	}

  void Showinfo()
  {
    storage.ItemOnClick(this);
  }

  /// <summary>
  /// Deselected cards draw every child sprite at half opacity.
  /// </summary>
  public void SetSelected(bool selected)
  {
    var sprites = GetComponentsInChildren<tk2dBaseSprite>();

    foreach (var sprite in sprites)
    {
      Color c = sprite.color;
      c.a = selected ? 1 : 0.5f;
      sprite.color = c;
    }
  }
}
