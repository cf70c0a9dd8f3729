/*
 * One visual slot of the award window, set up for a single award type, plus the static routine
 * that credits an award to the player. SetData shows the amount, or the pack's item count, and for
 * buildings, products and collections it also shows the gift's name and picture. Apply then
 * credits the stored award.
 */
using System;
using UnityEngine;

public class GUIWndAdminAwardItem : MonoBehaviour
{
	public AdminAwardTypes awardType;
	public tk2dTextMesh txtValue;
	public tk2dTextMesh txtGiftName;
	public tk2dSprite icon;
	public tk2dBaseSprite scaler;

	private AdminAwardData _data;

    public void SetData(AdminAwardData data)
    {
		_data = data;

		if (txtValue != null)
		{
			// Packs show how many items they hold instead of an amount, so packItems must be set
			// for Pack awards.
			Utilities.setText(txtValue, (data.type == AdminAwardTypes.Pack ? data.packItems.Length : data.amount).ToString());
		}

		switch (data.type)
		{
			case AdminAwardTypes.Building:
				{
					BuildingData bData = BuildingData.ObjectByName(data.giftID);
					const int level = 0;

					// A building gets a live level 0 model. The model is moved into the scaler's
					// layer and parent, fitted inside the scaler's bounds and pushed slightly
					// forward.
					var building = AqBuildingsManager.Instance.SpawnBuilding(bData.Name);
					building.SetAnimatorParam(AqBuilding.AnimationParamsEnum.Level, level);
					building.RootGameObject.SetLayerRecursively(scaler.gameObject.layer);
					building.RootGameObject.transform.parent = scaler.gameObject.transform;
					building.EncapsulateInsideBounds(scaler.GetComponent<Renderer>().bounds, level);
					building.RootGameObject.transform.localPosition += new Vector3(0, 0, -0.1f);

					Utilities.setText(txtGiftName, bData.localizedName);
				} break;
			case AdminAwardTypes.Product:
				{
					ProductData productData = ProductData.ObjectByName(data.giftID);
					Render.SwitchSprite(icon, productData.Image);
				
					Utilities.setText(txtGiftName, productData.localizedName);
				} break;
			case AdminAwardTypes.Collection:
				{
					CollectionData collectionData = CollectionData.ObjectByName(data.giftID);

					Render.SwitchSprite(icon, collectionData.Image);

					Utilities.setText(txtGiftName, collectionData.localizedName);
				} break;
		}
	}

    public void Apply()
    {
        Apply(_data);
    }

	/// <summary>
	/// Credits the award to the player. An unknown type throws.
	/// The analytics event is sent even when it throws.
	/// </summary>
	public static void Apply(AdminAwardData data)
	{
		try
		{

			switch (data.type)
			{
				case AdminAwardTypes.Coins:
					DataCore.AddCoins(data.amount);
					break;
				case AdminAwardTypes.Rubies:
					DataCore.AddRubies(data.amount);
					break;
                case AdminAwardTypes.Holiday:
                    DataCore.AddHolidayMoney(data.amount);
                    break;
				case AdminAwardTypes.Building:
					DataCore.AddBuildingToStorage(data.giftID, data.amount);
					break;
				case AdminAwardTypes.Collection:
					DataCore.AddCollectionItemToCollectionStorage(data.giftID, data.amount);
					break;
				case AdminAwardTypes.Product:
					DataCore.AddProductToStorage(data.giftID, data.amount);
					break;
				case AdminAwardTypes.Xp:
					// Experience is added straight to the stored value instead of through an Add
					// helper like the other types.
					DataCore.Instance.xp += data.amount;
					break;
                case AdminAwardTypes.WheelSpins:
                    DataCore.AddWheelSpins(data.amount);
                    break;
				case AdminAwardTypes.Pack:
                    // Packs are delivered and shown through the pack receive window rather than
                    // credited here.
                    GUIWndPackReceive.ProvideAndShow(data.packItems);
					break;
				default:
					throw new Exception("Award type is not implemented: " + data.type);
			}

		}
		finally
		{
			Analytics.AdminAward();
		}
	}
}
