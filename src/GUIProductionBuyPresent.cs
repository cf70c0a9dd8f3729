/*
 * Shows one product in the production window (name, build time, earnings, cost and icon) and lets
 * the player buy it. SetProduct fills these fields from a ProductData and gates the buy button on
 * the product's technology. UpdateState repeats SetProduct with the stored product so the entry
 * reflects later changes. Buy either sends the player to the technology window or spends coins and
 * asks the owning GUIWndProduction to start production.
 */
using UnityEngine;

public class GUIProductionBuyPresent : MonoBehaviour
{
  ProductData productData;
    
  [HideInInspector]
  public GUIWndProduction window;
  public AlignObjects alignBtnValues;
  public LocalizeTextField lblStudy;
  public tk2dBaseSprite backSrcProductIcon;
  public tk2dBaseSprite iconBack;
  public tk2dSprite icon;
  public tk2dBaseSprite back;
  public LocalizeTextField lblName;
  public tk2dTextMesh lblTime;
  public tk2dTextMesh lblEarnMoney;
  public tk2dTextMesh lblCostMoney;

  public SpriteButton btnBuy;
  public GameObject arrow;

  // ------------------------------------------------------------------

  public void SetProduct(ProductData pData)
  {
    btnBuy.name = "button_produce_" + pData.Name;

    productData = pData;
    lblName.updateText(productData.localizedName.ToUpper());

    Utilities.setText(lblTime, string.Empty + Utilities.timeFromIntLetters(productData.BuildingTime));

		Utilities.setText( lblEarnMoney, string.Empty + productData.EarnGameMoney );	

    Utilities.setText(lblCostMoney, string.Empty + productData.CostGameMoney);

    Render.SwitchSprite(icon, productData.Image);
    Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 0.6f, 0.6f);

    bool bExistTech = productData.existTech();
    bool bTechAvailable = productData.TechAvailable();

    // The button is toggled before MakeGray, and GetComponentsInChildren skips inactive objects,
    // so a hidden button's sprites are left out of the gray pass.
    btnBuy.gameObject.SetActive(bTechAvailable);

    MakeGray(!bTechAvailable);

    alignBtnValues.ForceAlign();
    
    // When the technology does not exist yet, the cost and time group is replaced by the study
    // label.
    alignBtnValues.gameObject.SetActive(bExistTech);
    lblStudy.gameObject.SetActive(!bExistTech);
  }

  void MakeGray(bool gray)
  {
    tk2dBaseSprite[] sprs = this.gameObject.GetComponentsInChildren<tk2dBaseSprite>();
    foreach (tk2dBaseSprite spr in sprs)
      spr.blackAndWhite = gray;

    tk2dTextMesh[] textLabels = this.gameObject.GetComponentsInChildren<tk2dTextMesh>();
    foreach (tk2dTextMesh lbl in textLabels)
      lbl.blackAndWhite = gray;
  }

  public void UpdateState()
  {
    if (productData != null)
      SetProduct(productData);
  }


  // ------------------------------------------------------------------

  void Buy()
  {
    // Buying without the technology never spends coins. It closes all windows and opens the
    // technology window, or only logs when the technology id is missing from DataCore.
    if (!productData.existTech())
    {
      if (DataCore.Instance.technologies.ContainsKey(productData.Technology))
      {
        WindowsController.Instance.CloseAllWindows(false);
        GUIWndAchievements.ShowTechnologieWindow(productData.Technology);
      }
      else
      {
        ALNOMEX.Log.Inline("Error", "Error Not Found Technology Name : "+productData.Technology);
      }
      return;
    }

    if (DataCore.UseCoins(productData.CostGameMoney))
    {
      window.StartProduction(productData.Name);
    }
  }
}
