/*
 * Building consumable whose value keys DataCore.buildData; a missing key yields TryGetValue's
 * default.
 */
using ALNOMEX;

public class ConsumableBuilding : Consumable
{

    public ConsumableBuilding(string name, int count = 1) : base(Types.building, name, count) {
    }

    public ConsumableBuilding(JsonObject json) : base(json) {}

    public BuildingData GetBuildingData ()
    {
        BuildingData buildingData;
        DataCore.Instance.buildData.TryGetValue(value, out buildingData);
        return buildingData;
    }
}
