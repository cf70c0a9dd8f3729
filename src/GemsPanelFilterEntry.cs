/*
 * Toggleable filter button that shows a selection marker and raises onToggle whenever it flips.
 */
using System;
using UnityEngine;

public class GemsPanelFilterEntry : MonoBehaviour
{
	public GameObject goSelected;
	public tk2dSprite icon;
	public System.Action onToggle;

	private bool selected;
	
	public bool Selected { get { return selected; } }
	
	private void Awake()
	{
		goSelected.SetActive(selected);
	}	
	
	private void Toggle()
	{
		selected = !selected;
		goSelected.SetActive(selected);
		onToggle.Fire();
	}
	
	public void SetGemType(GemsData.PropertyType gemType)
	{
		// The sprite name is "gem_" followed by the enum member's name.
		icon.SetSprite("gem_"+gemType.ToString());
	}
}
