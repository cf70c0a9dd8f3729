/*
 * Configures one flag cell. It looks up the flag by code and shows its shop sprite at the
 * registered position and scale, or hides the sprite when no entry exists. In both cases the
 * button's param is set to the code.
 */
using UnityEngine;

public class WndStoreFlagItem : MonoBehaviour
{
    public SpriteButton btnSelect;
    public SpriteRenderer flagSprite;
    public GameObject selectionMark;

    public void SetData(string isoCode)
    {
        AqFlagRegistrEntry flagInfo = AqBuildingsManager.Instance.GetFlagInfo(isoCode);
        if (flagInfo != null)
        {
            flagSprite.gameObject.SetActive(true);
            flagSprite.sprite = flagInfo.shopSprite;

            // A fixed local Z of -0.01 is used instead of the registered one.
            flagSprite.transform.localPosition = new Vector3(
                flagInfo.shopSpritePosition.x,
                flagInfo.shopSpritePosition.y,
                -0.01f);

            flagSprite.transform.localScale = new Vector3(
                flagInfo.shopSpriteScale.x,
                flagInfo.shopSpriteScale.y,
                1);
        } 
        else
        {
            flagSprite.gameObject.SetActive(false);
        }
            
        btnSelect.param = isoCode;
    }


}
