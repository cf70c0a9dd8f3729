/*
 * Inventory consumable whose value keys DataCore.collectionData; tool is null before DataCore
 * exists, or default when the key is missing.
 */
using ALNOMEX;

public class ConsumableInventory : Consumable
{
    public ConsumableInventory(JsonObject json): base(json) {}

    public CollectionData tool
    {
        get
        {
            if (!DataCore.isDataCoreCreated())
                return null;
            CollectionData col;
            DataCore.Instance.collectionData.TryGetValue(value, out col);
            return col;
        }
    }
}
