/*
 * Shows a gem icon above a building that has gems set in it. UpdateEffect finds the effect among
 * the building's children, then creates, moves or destroys it based on the gem count and forceOff.
 * SetData gathers the distinct color sprite names from each gem stone's first property. One color
 * is shown as a still icon; more than one is cycled by a coroutine every 12 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BuildingGemsEffect : MonoBehaviour 
{
	public tk2dSprite gemIcon;
	List<string> colors;
	
	const float ANIMATION_LENGTH = 12f; // sec
	
	public static void UpdateEffect(TileBuilding building, bool forceOff = false)
	{
		// With gemsCount 3 and forceOff false the effect is kept; gemsCount 0 or forceOff true
		// removes it.
		bool turnOff = building.gemsCount == 0 || forceOff;
		var effect = building.Transform.GetComponentInChildren<BuildingGemsEffect>();
		if (turnOff && effect != null)
		{
			Destroy(effect.gameObject);
			return;
		}
		if (!turnOff)
		{
			if (effect == null)
			{
				// Parenting to the building lets the next call find this same instance through
				// GetComponentInChildren instead of creating another.
				effect = Instantiate<GameObject>(EffectsManager.instance.buildingGemsEffect).GetComponent<BuildingGemsEffect>();
				effect.transform.parent = building.Transform;
			}
			
			effect.transform.localPosition = building.BaloonPosition;
			
			effect.SetData(building);
		}
	}
	
	/// <summary>
	/// Several property types share one color sprite; any type not listed falls back to purple.
	/// </summary>
	static string GetGemColorSprite(GemsData.PropertyType type)
	{
		switch (type)
		{
			case GemsData.PropertyType.MomentalRentInRadius:
			case GemsData.PropertyType.Protection:
				return "Gem_store_red";
				
			case GemsData.PropertyType.IncreaseRent:
			case GemsData.PropertyType.IncreaseEcologyBonus:
			case GemsData.PropertyType.IncreaseHappinessBonus:
			case GemsData.PropertyType.MomentalProduction:
				return "Gems_store_green";
			
			case GemsData.PropertyType.AllwaysGiveTool:
			case GemsData.PropertyType.IncreaseHappyRadius:
			case GemsData.PropertyType.AdditionalProduct:
				return "Gem_store_blue";
			
			case GemsData.PropertyType.DecreaseHappinessLosing:
			case GemsData.PropertyType.GiveMaxHappiness:
			case GemsData.PropertyType.DecreaseProductionCost:
				return "Gem_store_yellow";
		}
		
		return "Gem_store_purple";
	}
	
	void SetData(TileBuilding building)
	{
		// Stopping first means repeated calls never leave two cycling routines running at once.
		StopAllCoroutines();
		colors = new List<string>();
		
		for (int i = 0; i < building.gemStones.Length; i++)
		{
			var gemStone = building.gemStones[i];
			if (gemStone != null)
			{
				var color = GetGemColorSprite(gemStone.FirstPropertyType);
				// Duplicates are dropped, so two red-type gems and one blue-type give the list
				// red, blue and cycle through two colors.
				if (!colors.Contains(color))
				{
					colors.Add(color);
				}
			}
		}
		
		building.Visible = building.Visible;
		// If every gem stone slot is null the effect is hidden, even when gemsCount is above zero.
		gameObject.SetActive(colors.Count > 0);
		
		if (colors.Count > 1)
		{
			StartCoroutine(ChangeColorRoutine());
		}
		else if (colors.Count > 0)
		{
			gemIcon.SetSprite(colors[0]);
		}
	}
	
	IEnumerator ChangeColorRoutine()
	{
		int index = 0;
		while (true)
		{
			gemIcon.SetSprite(colors[index]);
			yield return new WaitForSeconds(ANIMATION_LENGTH);
			// The index wraps, so three colors show as 0, 1, 2, 0 and so on.
			index = (index + 1) % colors.Count;
		}
	}
}
