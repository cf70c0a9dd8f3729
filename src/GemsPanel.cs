/*
 * Panel of gem slots for one building. SetData stores the building, hides the hint and fills the
 * slots. Closing the hint refreshes them again. Clicking a slot opens the hint on it or closes an
 * open hint. AddGem and RemoveGem play effects and raise events, and a removed immortal stone is
 * returned to storage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GemsPanel : MonoBehaviour
{
	public GemsPanelHint hint;
	public List<GemsPanelSlot> slots;
	
	public TileBuilding building { get; private set;}
	
	public event System.Action<int> GemStoneAdded;
	public event System.Action<int, GemStone> GemStoneRemoved;
	
	private void Awake()
	{
		hint.Closed += hint_Closed;
	}

	private void hint_Closed()
	{
		UpdateSlots();
	}

    public void SetData(TileBuilding building)
	{
		this.building = building;
		hint.gameObject.SetActive(false);

		UpdateSlots();
	}
	
	private void UpdateSlots()
	{
		// The whole panel hides when gems are off or the building has no slots.
		if (!DataCore.Instance.isGemsAvailable || building.BuildData.GemStonesSlots <= 0)
		{
			gameObject.SetActive(false);
			return;
		}

		// Checking if at least one stone of type we need exists.
		// Also checking that we have only one first "addAvailable" subtype.
		bool addAvailable = DataCore.Instance.gemStonesStorage
			.Exists(s => s.AvailableBuildingType == building.BuildType);

		// building.gemStones must have at least as many entries as there are slots. Only the first
		// empty slot may offer adding: with slots [gem, empty, empty] and a matching stone in
		// storage, slot 1 offers it and slot 2 does not.
		for (int i = 0; i < slots.Count; i++)
		{
			if (building.gemStones[i] != null)
			{
				slots[i].SetData(this, building.gemStones[i], false);
			}
			else
			{
				slots[i].SetData(this, null, addAvailable);
				addAvailable = false;
			}
		}
	}
	
	public void AddGem(int index)
	{
		ParticlesEffect.StartEffect(slots[index].icon.transform.position, EffectsManager.EffectTypes.GemInsert);
		GemStoneAdded.Fire(index);
	}	
		
	public void RemoveGem(int index, GemStone stone)
	{

		// Immortal stones fly back and return to storage; other stones only get the destroy
		// effect.
		if (stone.IsImmortal)
		{
			ResourceFlyEffect.StartEffect(Utilities.GuiToWorld(slots[index].icon.transform.position), ResourceFlyEffect.ResourceType.gem, (int)stone.GemClass, stone.Image);
			DataCore.Instance.ReturnGemStoneToStorage(stone);
			ParticlesEffect.StartEffect(slots[index].icon.transform.position, EffectsManager.EffectTypes.GemRemove);
		}
		else
		{
			ParticlesEffect.StartEffect(slots[index].icon.transform.position, EffectsManager.EffectTypes.GemDestroy);
		}
		
		if (GemStoneRemoved != null)
			GemStoneRemoved(index, stone);
	}
		
	public void SlotClicked(GemsPanelSlot slot, GemStone stone)
	{
		// Every slot's depth is reset first, so only the clicked slot ends up raised to -1.
		foreach (GemsPanelSlot each in slots)
		{
			each.transform.localPosition = new Vector3(each.transform.localPosition.x, each.transform.localPosition.y, -0.1f);
		}
		
		if (hint.gameObject.activeSelf)
		{
			hint.gameObject.SetActive(false);
		}
		else
		{
			// With the hint closed and no slot given, nothing opens.
			if (slot == null) { return; }
			hint.transform.localPosition = slot.transform.localPosition;
			hint.SetData(building, stone, slots.IndexOf(slot));
			slot.transform.localPosition = new Vector3(slot.transform.localPosition.x, slot.transform.localPosition.y, -1);

			DataCore.tutorials.GemsPanelSlotClicked.Fire(slot);
			
		}
	}	
}
