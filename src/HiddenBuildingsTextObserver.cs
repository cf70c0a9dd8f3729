/*
 * Tracks which text state each configured hidden building should show in its info window. Each
 * building has an ordered list of states, and each state has a jump event. A current state index
 * is kept per building name and moves forward when the current state's event is found to have
 * happened: a quest, building level or state, territory purchase, or player level. The constructor
 * tests every event once to catch up. GetTextForHiddenBuilding tests again until the state stops
 * advancing, then fills the window context from that state and its window style.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class HiddenBuildingsTextObserver
{
	private class BuildingStateRef
	{
		public int stateIndexCurrent;

		public ConfigCustomModel.Building modelRef;

		public BuildingStateRef(ConfigCustomModel.Building modelRef)
		{
			this.modelRef = modelRef;
		}
	}

	private ConfigCustomModel.HiddenBuildings hiddenBuildingsModel;

	/// <summary>
	/// Keyed by building name; a duplicate name in the model throws in the constructor because
	/// Dictionary.Add rejects repeated keys.
	/// </summary>
	private Dictionary<string, BuildingStateRef> buildingsStateRefs = new Dictionary<string, BuildingStateRef>();

	private List<ConfigCustomModel.EventBase> allEvents = new List<ConfigCustomModel.EventBase>();

	public HiddenBuildingsTextObserver(ConfigCustomModel.HiddenBuildings hiddenBuildingsModel)
	{
		this.hiddenBuildingsModel = hiddenBuildingsModel;
		foreach (ConfigCustomModel.Building building in hiddenBuildingsModel.buildings)
		{
			BuildingStateRef value = new BuildingStateRef(building);
			buildingsStateRefs.Add(building.Name, value);
			foreach (ConfigCustomModel.Building.State state in building.States)
			{
				allEvents.Add(state.JmpnextEvent);
			}
		}
		// A single pass in building and state order. Later calls to GetTextForHiddenBuilding keep
		// advancing any building this pass left behind.
		foreach (ConfigCustomModel.EventBase allEvent in allEvents)
		{
			TestEvent(allEvent);
		}
	}

	private void TestEvent(ConfigCustomModel.EventBase eventBase)
	{
		// IdType selects the event subtype. Type -1 never fires, and an unknown type throws
		// NotImplementedException.
		switch (eventBase.IdType)
		{
		case -1:
			break;
		case 0:
		{
			ConfigCustomModel.EventQuest eventQuest = eventBase as ConfigCustomModel.EventQuest;
			TestEvent(eventQuest);
			break;
		}
		case 1:
		{
			ConfigCustomModel.EventBuildingState eventBuildingState = eventBase as ConfigCustomModel.EventBuildingState;
			TestEvent(eventBuildingState);
			break;
		}
		case 2:
		{
			ConfigCustomModel.EventTerritory eventTerritory = eventBase as ConfigCustomModel.EventTerritory;
			TestEvent(eventTerritory);
			break;
		}
		case 3:
		{
			ConfigCustomModel.EventBuildingLevel eventBuildingLevel = eventBase as ConfigCustomModel.EventBuildingLevel;
			TestEvent(eventBuildingLevel);
			break;
		}
		case 4:
		{
			ConfigCustomModel.EventPlayerLevel eventPlayerLevel = eventBase as ConfigCustomModel.EventPlayerLevel;
			TestEvent(eventPlayerLevel);
			break;
		}
		default:
			throw new NotImplementedException();
		}
	}

	private void TestEvent(ConfigCustomModel.EventQuest eventQuest)
	{
		int completeIndex = DataCore.questCore.completeQuests.IndexOf(eventQuest.Name);
		int activeIndex = DataCore.questCore.quests.FindIndex((IQuest quest) => quest.name == eventQuest.Name);
		bool fires = false;
		// The mark is compared case-insensitively. "onstart" fires when the quest is active or
		// completed, "onfinish" only when it is completed, and any other mark never fires.
		string mark = eventQuest.Mark.ToLower();
		if (mark == "onstart")
		{
			fires = (activeIndex != -1 || completeIndex != -1);
		}
		else if (mark == "onfinish")
		{
			fires = (completeIndex != -1);
		}
		if (fires)
		{
			NotifyBuildingEvent(eventQuest);
		}
	}

	private void TestEvent(ConfigCustomModel.EventBuildingState eventBuildingState)
	{
		TileLayer tileLayer = Render.Getlayer_Buildings();
		List<ITileSprite> matches = tileLayer.AllTiles.Where((ITileSprite tile) => tile.Name == eventBuildingState.Building).ToList();
		bool reached = false;
		// Fires only when exactly one tile has that name. ResearchMark 0 needs level at least
		// IdLevel; ResearchMark 1 needs a higher level, or the same level while researching. With
		// IdLevel 3, a level 3 building that is researching fires, and an idle one does not.
		if (matches.Count == 1)
		{
			ITileBuilding tileBuilding = matches[0] as ITileBuilding;
			if (eventBuildingState.ResearchMark == 0)
			{
				reached = (tileBuilding.Level >= eventBuildingState.IdLevel);
			}
			else if (eventBuildingState.ResearchMark == 1)
			{
				bool isResearching = tileBuilding.BuildState == BuildingState.RESEARCH;
				reached = (tileBuilding.Level > eventBuildingState.IdLevel || (tileBuilding.Level == eventBuildingState.IdLevel && isResearching));
			}
			if (reached)
			{
				NotifyBuildingEvent(eventBuildingState);
			}
		}
	}

	private void TestEvent(ConfigCustomModel.EventBuildingLevel eventBuildingLevel)
	{
		TileLayer tileLayer = Render.Getlayer_Buildings();
		// Only the first tile with that name is checked.
		ITileBuilding tileBuilding = tileLayer.FindFirstTile<ITileBuilding>((ITileBuilding t) => t.Name == eventBuildingLevel.Building);
		if (tileBuilding != null && tileBuilding.Level >= eventBuildingLevel.IdLevel)
		{
			NotifyBuildingEvent(eventBuildingLevel);
		}
	}

	private void TestEvent(ConfigCustomModel.EventPlayerLevel eventPlayerLevel)
	{
		if (DataCore.Instance.level >= eventPlayerLevel.IdLevel)
		{
			NotifyBuildingEvent(eventPlayerLevel);
		}
	}

	private void TestEvent(ConfigCustomModel.EventTerritory eventTerritory)
	{
		DataCore dataCore = DataCore.Instance;
		bool purchased = false;
		// A territory id that is not in the map counts as not purchased.
		if (dataCore.territories.ContainsKey(eventTerritory.IdTerritory))
		{
			purchased = dataCore.territories[eventTerritory.IdTerritory].purchased;
		}
		if (purchased)
		{
			NotifyBuildingEvent(eventTerritory);
		}
	}

	/// <summary>
	/// Moves forward every building whose current state waits on an event equal to this one, so one
	/// event can advance several buildings.
	/// </summary>
	private void NotifyBuildingEvent(ConfigCustomModel.EventBase eventTriggered)
	{
		foreach (KeyValuePair<string, BuildingStateRef> buildingsStateRef in buildingsStateRefs)
		{
			if (eventTriggered.Equals(buildingsStateRef.Value.modelRef[buildingsStateRef.Value.stateIndexCurrent].JmpnextEvent))
			{
				buildingsStateRef.Value.stateIndexCurrent++;
			}
		}
	}

	/// <summary>
	/// Returns false with a null context for names that are not configured.
	/// </summary>
	public bool GetTextForHiddenBuilding(ITileBuilding building, out GUIWndHiddenBuildInfo.WindowContext wndCtx)
	{
		bool result = false;
		string name = building.Name;
		wndCtx = null;
		if (buildingsStateRefs.ContainsKey(name))
		{
			wndCtx = new GUIWndHiddenBuildInfo.WindowContext();
			result = true;
			BuildingStateRef buildingStateRef = buildingsStateRefs[name];
			ConfigCustomModel.Building.State state = buildingStateRef.modelRef[buildingStateRef.stateIndexCurrent];
			ConfigCustomModel.EventBase item;
			// Repeats while testing the current event changes the state. It stops once the current
			// state's event is the same as the one just tested.
			do
			{
				item = state.JmpnextEvent;
				TestEvent(state.JmpnextEvent);
				state = buildingStateRef.modelRef[buildingStateRef.stateIndexCurrent];
			}
			while (!item.Equals(state.JmpnextEvent));
			wndCtx.textHeader = state.TextHeader;
			wndCtx.textDescription = state.TextDesc;
			wndCtx.textButton = state.TextButton;
			// The state's IdWindowStyle indexes the model's windowStyles, which control whether
			// the button, description and progress are visible.
			ConfigCustomModel.WindowStyle windowStyle = hiddenBuildingsModel.windowStyles[state.IdWindowStyle];
			wndCtx.visibleButton = windowStyle.ButtonVisible;
			wndCtx.visibleDescription = windowStyle.DescriptionVisible;
			wndCtx.visibleProgress = windowStyle.ProgressVisible;
		}
		return result;
	}
}
