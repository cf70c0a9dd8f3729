/*
 * Drives the level banner on a tile. Awake swaps in the background and coin sprites, caches the
 * tk2dTextMesh on LevelNumber and shows the stored level. Setting Level rewrites that text.
 * CounsState switches between showing the coins object and showing the level label with its
 * number.
 */
using System;
using UnityEngine;

internal class TileHiddenTerritoryBanner : MonoBehaviour
{
	public int Level
	{
		get
		{
			return this._level;
		}
		set
		{
			// The value is stored before updateData runs. A Level set before Awake has cached the
			// mesh is kept, and Awake then displays it.
			this._level = value;
			this.updateData();
		}
	}

	private void Awake()
	{
		if (this.bannerBG != null)
		{
			Render.SwitchSprite(this.bannerBG, "billboard");
		}
		if (this.coinsSprite != null)
		{
			Render.SwitchSprite(this.coinsSprite, "coins");
		}
		if (this.Coins == null && this.lblTextLevel == null && this.LevelNumber == null)
		{
			throw new InvalidOperationException("Object not properly configured.");
		}
		this._textLevelNum = this.LevelNumber.GetComponent<tk2dTextMesh>();
		this.updateData();
	}

	private void updateData()
	{
		if (this._textLevelNum != null)
		{
			this._textLevelNum.text = this._level.ToString();
		}
	}

	public bool CounsState
	{
		get
		{
			return this._counsState;
		}
		set
		{
			this._counsState = value;
			this.Coins.SetActive(value);
			this.lblTextLevel.gameObject.SetActive(!value);
			this.LevelNumber.SetActive(!value);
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

	public GameObject Coins;

	public tk2dTextMesh lblTextLevel;

	public GameObject LevelNumber;

	public tk2dSprite bannerBG;

	public tk2dSprite coinsSprite;

	private int _level;

	private tk2dTextMesh _textLevelNum;

	private bool _counsState;
}
