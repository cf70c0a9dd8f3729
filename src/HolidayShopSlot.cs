/*
 * Shows one holiday shop item. Awake puts the slot into a loading state, and SetData then fills
 * the caption, the holiday-money price, the ecology bonus and the stat group matching the building
 * type, plus a real-money price from the matching store card when one is named. The picture comes
 * from a per-building PNG cached in persistent storage; failing that, it is downloaded and then
 * cached. Buy actions forward the index given to SetData to the owning window.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HolidayShopSlot : MonoBehaviour
{
    public GUIWndHolidayShop window;
    public tk2dTextMesh slotCaption;
    public tk2dBaseSprite btnBuyForHolidayMoney;
    public tk2dTextMesh lblHolidayMoneyPrice;
	public tk2dTextMesh lblRealMoneyPrice;

	public GameObject ecoBonusObj;
	public tk2dTextMesh ecoBonus;

    public GameObject happynessGroupObj;
    public tk2dTextMesh happyBonus;
    public tk2dTextMesh happyCollectTime;
    public tk2dTextMesh happyRadius;

    public GameObject residentialGroupObj;
    public tk2dTextMesh rentValue;
    public tk2dTextMesh rentCollectTime;

    public GameObject productionalGroupObj;

    public GameObject bonusTerritory;

    public GameObject loading;
    public Renderer  picture;
    
    BuildingData bData;
    /// <summary>
    /// Stays at -1 until SetData runs, so a buy action before then passes -1 to the window.
    /// </summary>
    int index = -1;

    /// <summary>
    /// Sets placeholder state until SetData: the spinner is on, the picture and caption are hidden
    /// and the price texts are blank; lblRealMoneyPrice may be unassigned, hence its null check.
    /// </summary>
    void Awake()
    {
        loading.SetActive(true);
        picture.enabled = false;
        slotCaption.gameObject.SetActive(false);
        Utilities.setText(lblHolidayMoneyPrice, string.Empty);
		if (lblRealMoneyPrice != null)
			Utilities.setText(lblRealMoneyPrice, string.Empty);
		Utilities.setText(ecoBonus, string.Empty);
    }

    public void SetData(GUIWndHolidayShop.SlotData data, int index)
    {
        this.index = index;

        slotCaption.gameObject.SetActive(true);
        lblHolidayMoneyPrice.gameObject.SetActive(true);


        // bData is used without a null check here and in DownloadImage, so the decor name must
        // resolve to a building.
        bData = BuildingData.ObjectByName(data.decorName);
        Utilities.setText(slotCaption, bData.localizedName);
        Utilities.setText(lblHolidayMoneyPrice, bData.CostHolidayMoney);

		if(ecoBonus != null)
		{
			// The ecology row is hidden when the value is zero, but its text is still set.
			ecoBonusObj.SetActive(bData.Ecology != 0);
			Utilities.setText(ecoBonus, bData.Ecology);
		}

        if (happynessGroupObj != null)
        {
            happynessGroupObj.SetActive(bData.BuildType == BuildingTypeEnum.BUSINESS);
            if (happyBonus != null)
            {
                Utilities.setText(happyBonus, "" + bData.HappinessProfit);
            }
            if (happyCollectTime != null)
            {
                Utilities.setText(happyCollectTime, "" + Utilities.timeFromIntLetters(bData.ProductionTime));
            }
            if (happyRadius != null)
            {
                // The area text adds the building footprint to twice each radius, with the axes
                // crossed: radii X=2, Y=1 and size x=3, y=4 give "8 x 5".
                Vector2dInt buildingSize = AqBuildingsManager.Instance.GetBuildingSize(bData.Name);
                Utilities.setText(happyRadius,
                    "" + (bData.HappinessRadiusX * 2 + buildingSize.y) +
                    " x " + (bData.HappinessRadiusY * 2 + buildingSize.x));
            }
        }
        if (residentialGroupObj != null)
        {
            residentialGroupObj.SetActive(bData.BuildType == BuildingTypeEnum.RESIDENCE);
            // Only the first silver production value is shown; a null or empty list leaves the
            // text unchanged.
            if (rentValue != null && !bData.EarnSilverProduction.IsNullOrEmpty())
            {
                Utilities.setText(rentValue, "" + bData.EarnSilverProduction[0]);
            }
            if (rentCollectTime != null)
            {
                Utilities.setText(rentCollectTime, Utilities.timeFromIntLetters(bData.ProductionTime));
            }
        }
        if (productionalGroupObj != null)
        {
            productionalGroupObj.SetActive(bData.BuildType == BuildingTypeEnum.PRODUCTION);
        }

        if (bonusTerritory != null)
        {
            // The territory badge needs both the building's flag and the window's availability
            // flag.
            bonusTerritory.SetActive(bData.GiveTerritoryAsBonus && window.territoryBonusAvailable);
        }

        // Runs only when a real-money label exists and the slot names a bank card; otherwise the
        // label stays as Awake left it.
        if (!(lblRealMoneyPrice == null || data.bankCardID.IsNullOrEmpty()))
        {
			// Outside a started holiday event, or if the card search throws, the label's
			// grandparent object is hidden entirely; a card that simply isn't found leaves the
			// label blank and unchanged.
			if(HolidayEvent.CurrentStatus == HolidayEvent.Status.Started)
			{
				try
				{
					BankCardData card = null;

					// A linear search by short product ID, where the first match wins.
					foreach(BankCardData d in StoreKit.cards)
					{
						if (d.productIDShort == data.bankCardID)
						{
							card = d;
							break;
						}
					}

					if(card != null )
					{
						lblRealMoneyPrice.gameObject.SetActive(true);
						Utilities.setText(lblRealMoneyPrice, GUIWndBankCard.fixupPriceString(card.priceDisplayed));
					}
				}
				catch
				{
					lblRealMoneyPrice.transform.parent.parent.gameObject.SetActive(false);
				}
			}
			else
			{
				lblRealMoneyPrice.transform.parent.parent.gameObject.SetActive(false);
			}
		}

        // Without a URL, the picture is shown straight away with its current material.
        if (!data.pictureURL.IsNullOrEmpty())
        {
            StartCoroutine(DownloadImage(data.pictureURL));
        }
        else
        {
            loading.SetActive(false);
            picture.enabled = true;
			picture.gameObject.SetActive(true);
        }
    }
	
	 /// <summary>
	 /// Tries the cached file first; if File.ReadAllBytes throws, for example on a missing file,
	 /// the texture is dropped and the URL is downloaded instead.
	 /// </summary>
	 private System.Collections.IEnumerator DownloadImage(string url)
	 {
		Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
		
		try
		{
			texture.LoadImage(System.IO.File.ReadAllBytes(System.IO.Path.Combine(Application.persistentDataPath, bData.Name + "_shop.png")));
		}
		catch
		{
			texture = null;
		}
		
		if(texture == null)
		{
			WWW wwwReq = new WWW(new System.Uri(url).ToString());
			
			// The coroutine suspends here until the request finishes.
			yield return wwwReq;
		
			bool success = true;
		
			if (wwwReq.error != null)
            {
                ALNOMEX.Log.Trace("WWW DownloadNewsImage :" + wwwReq.error);
                success = false;
			}
            else if (wwwReq.texture==null)
            {
                ALNOMEX.Log.Trace("WWW DownloadNewsImage : texture null "+url);
                success = false;
            }
			
			// On success, the downloaded bytes replace any cached file, so a later call for the
			// same building loads from disk.
			if(success)
			{
	            texture = wwwReq.texture;
	
	            if (System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, bData.Name + "_shop.png")))
	            {
	                System.IO.File.Delete(System.IO.Path.Combine(Application.persistentDataPath, bData.Name + "_shop.png"));
	            }
	
				System.IO.FileStream fileStream = System.IO.File.Create(System.IO.Path.Combine(Application.persistentDataPath, bData.Name + "_shop.png"));

				fileStream.Write(wwwReq.bytes, 0, wwwReq.bytesDownloaded);
				fileStream.Close();
			}
		}

        if (texture != null)
        {
            // Assigns a copy of the material so that other renderers sharing the original keep
            // their texture.
            Material mat = new Material(picture.sharedMaterial);
            mat.mainTexture = texture;
            mat.mainTexture.mipMapBias = 0;
            picture.sharedMaterial = mat;
        }
		
		// Reached whether or not a texture was obtained, so a failed download still hides the
		// spinner.
		loading.SetActive(false);
		picture.gameObject.SetActive(true);
        picture.enabled = true;
    }

	/// <summary>
	/// Both buy actions pass only the stored index; the window resolves which item and price apply.
	/// </summary>
	void BuyForHolidayMoney()
	{
		window.BuyForHolidayMoney(index);
	}

	void BuyForRealMoney()
	{
		window.BuyForRealMoney(index);
	}
}
