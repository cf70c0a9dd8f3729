/*
 * Shows the banner variant that matches a TileTerritoryBannerState by activating only the matching
 * child object. It also keeps a level number in the text mesh on Number. Awake caches that mesh,
 * and every Level write refreshes it through updateData.
 */
using UnityEngine;

public class TileHiddenTerritoryBannerTriState : MonoBehaviour
{
    public void SetState(TileTerritoryBannerState state)
    {
        if (this.CanBuyByCoins != null)
        {
            this.CanBuyByCoins.SetActive(state == TileTerritoryBannerState.CanBuyByCoins);
        }
        if (this.CanBuyByRubies != null)
        {
            // The rubies state is split by the territory promo. CanBuyByRubies shows only while
            // the promo is inactive and Sale only while it is active, so the two are never on
            // together.
            this.CanBuyByRubies.SetActive(state == TileTerritoryBannerState.CanBuyByRubies && !DataCore.Instance.promos.territory.isActive);
        }
        this.Sale.SetActive(state == TileTerritoryBannerState.CanBuyByRubies && DataCore.Instance.promos.territory.isActive);
        if (this.UnavailableByLevel != null)
        {
            this.UnavailableByLevel.SetActive(state == TileTerritoryBannerState.UnavailableByLevel);
        }
        if (this.Number != null)
        {
            // The number appears for the rubies and level-locked states and stays hidden for the
            // coins state.
            this.Number.SetActive(state == TileTerritoryBannerState.CanBuyByRubies || state == TileTerritoryBannerState.UnavailableByLevel);
        }
        this.updateData();
    }

    private void Awake()
    {
        if (this.Number != null)
        {
            this._textLevelNum = this.Number.GetComponent<tk2dTextMesh>();
        }
        this.updateData();
    }

    /// <summary>
    /// Nothing changes until Awake has found a tk2dTextMesh on Number.
    /// </summary>
    private void updateData()
    {
        if (this._textLevelNum != null)
        {
            this._textLevelNum.text = this._level.ToString();
        }
    }

    public int Level
    {
        get
        {
            return this._level;
        }
        set
        {
            this._level = value;
            this.updateData();
        }
    }

    public bool Enabled
    {
        get
        {
            return !(base.gameObject == null) && base.gameObject.activeSelf;
        }
        set
        {
            if (base.gameObject == null)
            {
                return;
            }
            base.gameObject.SetActive(value);
        }
    }

    public GameObject Number;

    public GameObject CanBuyByCoins;

    public GameObject CanBuyByRubies;

    public GameObject UnavailableByLevel;

    public GameObject Sale;

    private tk2dTextMesh _textLevelNum;

    private int _level;
}
