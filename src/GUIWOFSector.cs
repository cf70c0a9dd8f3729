/*
 * Renders one wheel-of-fortune sector. SetData(iWOFSectorData) picks a sector kind from the
 * sector's items, tints the two background sprites, shows the matching kind object or icon and the
 * value label, and lights the gem for the sector's number. SetData(int) draws an empty sector that
 * keeps only the numbered gem. SetData and ResetAnimationIcon park the iconHideAnimation clip at
 * its first frame, and HideIcons plays it forward. AnimateOutAndDestroy fades the whole sector out
 * over one second and then destroys it.
 */
using UnityEngine;
using System.Collections.Generic;


public class GUIWOFSector : MonoBehaviour
{    
	public tk2dBaseSprite icon;
    public Animation iconHideAnimation;

    public GameObject rubySprite;
    public GameObject coinSprite;
    public GameObject spinSprite;
    public GameObject mysterySprite;
    public GameObject holidaySprite;
	public GameObject decorSprite;

	
	public tk2dBaseSprite sectorBG1;
	public tk2dBaseSprite sectorBG2;
	
    public GameObject superPrizeBG;
    public GameObject megaBoxCaption;
	
	public tk2dTextMesh lblValue;
	
	/// <summary>
	/// Each color pair below tints sectorBG1 and sectorBG2 for one sector kind in SetData.
	/// </summary>
	public Color collectionItemColor1;
	public Color collectionItemColor2;

	public Color productColor1;
	public Color productColor2;
 
	public Color coinsColor1;
	public Color coinsColor2;

	public Color rubiesColor1;
	public Color rubiesColor2;

	public Color mysteryColor1;
	public Color mysteryColor2;
    
    public Color spinColor1;
    public Color spinColor2;
	
	public Color holidayColor1;
	public Color holidayColor2;

	public Color decorColor1;
	public Color decorColor2;

	/// <summary>
	/// gems1 and gems2 are indexed together by sector number, so gems2 must hold at least
	/// gems1.Count entries.
	/// </summary>
	public List<GameObject> gems1;
	public List<GameObject> gems2;
	
	public ComixFlashing gem1Anim;
	public ComixFlashing gem2Anim;

    public void SetData(iWOFSectorData sectorData)
    {
        Color32 bgColor1, bgColor2;
        eItemType sectorType = eItemType.NONE;
        // With no items the kind stays NONE, which falls to the white/black default colors and
        // shows no kind object or icon.
        if (sectorData.items.Count == 0)
        {
        }
        else if (sectorData.items.Count == 1)
        {
            sectorType = sectorData.items[0].type;
            Utilities.setText(lblValue, sectorData.items[0].count);            
        }
        else
        {
            // Two or more items show as a mystery box, and the label keeps whatever text it had
            // before.
            sectorType = eItemType.MYSTERYBOX;
        }
        
        switch (sectorType)
        {
            case eItemType.COLLECTION:
                bgColor1 = collectionItemColor1;
                bgColor2 = collectionItemColor2;
                // This case is reached only with a single item, so items[0] exists; the image
                // comes from the collection table keyed by the item id.
                Render.SwitchSprite(icon, DataCore.Instance.collectionData[sectorData.items[0].id].Image);
                break;
            case eItemType.COINS:
                bgColor1 = coinsColor1;
                bgColor2 = coinsColor2;
                break;
			case eItemType.RUBIES:
				bgColor1 = rubiesColor1;
				bgColor2 = rubiesColor2;
				break;
			case eItemType.PRODUCT:
				bgColor1 = productColor1;
				bgColor2 = productColor2;
				Render.SwitchSprite(icon, DataCore.Instance.productData[sectorData.items[0].id].Image);
				break;
			case eItemType.MYSTERYBOX:
				bgColor1 = mysteryColor1;
				bgColor2 = mysteryColor2;
				break;
			case eItemType.SPIN:
                bgColor1 = spinColor1;
                bgColor2 = spinColor2;
				break;
			case eItemType.HOLIDAY:
                bgColor1 = holidayColor1;
                bgColor2 = holidayColor2;
				break;
			case eItemType.DECORBOX:
				bgColor1 = decorColor1;
				bgColor2 = decorColor2;
				break;

			default:
				bgColor1 = Color.white;
				bgColor2 = Color.black;
				break;
		}

		// At most one of these kind objects is active; COLLECTION, PRODUCT and NONE leave all of
		// them off.
		rubySprite.SetActive(sectorType == eItemType.RUBIES);
		coinSprite.SetActive(sectorType == eItemType.COINS);
        mysterySprite.SetActive(sectorType == eItemType.MYSTERYBOX);
        spinSprite.SetActive(sectorType == eItemType.SPIN);
        holidaySprite.SetActive(sectorType == eItemType.HOLIDAY);
		decorSprite.SetActive(sectorType == eItemType.DECORBOX);
        
        // The icon shows only for the two kinds that set its sprite in the switch above.
        icon.gameObject.SetActive(sectorType == eItemType.COLLECTION || sectorType == eItemType.PRODUCT);
                                
        sectorBG1.color = bgColor1;
        sectorBG2.color = bgColor2;
        
        // Only the gem whose index equals the sector number stays on.
        for (int i = 0; i < gems1.Count; ++i)
        {
			gems1[i].SetActive(i == sectorData.number);
			gems2[i].SetActive(i == sectorData.number);
			
		    // The phase moves by a tenth of the period per sector number, so sectors flash out of
		    // step; number 3 with period 2 gives phase 0.6.
		    gem2Anim.phase = sectorData.number * gem2Anim.period / 10f;
		    gem1Anim.phase = sectorData.number * gem1Anim.period / 10f;
		}
        
        // The hide clip is pinned at time 0 with speed 0, so the icons stay visible until
        // HideIcons plays it.
        if (iconHideAnimation)
        {
            iconHideAnimation[iconHideAnimation.clip.name].time = 0;
            iconHideAnimation[iconHideAnimation.clip.name].speed = 0;
            iconHideAnimation.Play();
        }

		// For example, sectors 0 and 5 get the super-prize background and sector 3 does not.
		superPrizeBG.SetActive(sectorData.number%5 == 0);

        // Sector 0 shows the mega-box caption in place of the value label.
        lblValue.gameObject.SetActive(sectorData.number != 0);
        megaBoxCaption.SetActive(sectorData.number == 0);
	}


    /// <summary>
    /// Plays the hide clip forward from its start at normal speed; the window calls this on the
    /// winning sector once the wheel stops.
    /// </summary>
    public void HideIcons()
    {
        if (iconHideAnimation)
        {
            iconHideAnimation[iconHideAnimation.clip.name].time = 0;
            iconHideAnimation[iconHideAnimation.clip.name].speed = 1;
            iconHideAnimation.Play();
        }
    }

    /// <summary>
    /// Parks the clip at its first frame at speed 0, the same state SetData leaves it in.
    /// </summary>
    public void ResetAnimationIcon()
    {
        if (iconHideAnimation)
        {
            iconHideAnimation[iconHideAnimation.clip.name].time = 0;
            iconHideAnimation[iconHideAnimation.clip.name].speed = 0;
            iconHideAnimation.Play();
        }
    }
    
    /// <summary>
    /// Adds a fade component at runtime whose onFadeOut handler destroys this sector's GameObject
    /// after a one-second fade from full alpha.
    /// </summary>
    public void AnimateOutAndDestroy()
    {
        SpriteFadeInOut script = gameObject.AddComponent<SpriteFadeInOut>();
        script.onFadeOut += () => { Destroy(gameObject); };
        script.fadeOutTime = 1;
        script.alpha = 1;
        script.fadeOut();
    }
    
    
    
	/// <summary>
	/// Draws a blank sector: it hides the icon, the kind objects, the label, the caption and the
	/// super-prize background, tints with the collection colors, and stops the hide clip instead of
	/// parking it.
	/// </summary>
	public void SetData(int number)
	{
		icon.gameObject.SetActive(false);
		
		sectorBG1.color = collectionItemColor1;
		sectorBG2.color = collectionItemColor2;
		
		rubySprite.SetActive(false);
        coinSprite.SetActive(false);
        holidaySprite.SetActive(false);
		decorSprite.SetActive(false);
        mysterySprite.SetActive(false);
        spinSprite.SetActive(false);
        superPrizeBG.SetActive(false);
        lblValue.gameObject.SetActive(false);
        megaBoxCaption.SetActive(false);
		
		for (int i = 0; i < gems1.Count; ++i)
		{
			gems1[i].SetActive(i == number);
			gems2[i].SetActive(i == number);
			
		    gem2Anim.phase = number * gem2Anim.period / 10f;
		    gem1Anim.phase = number * gem1Anim.period / 10f;
		}
        
        if (iconHideAnimation)
        {
            iconHideAnimation.Stop();
        }
	}
}
