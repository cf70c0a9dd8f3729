/*
 * Holds the items of one wheel sector and converts a sector into the JSON shape sent to the
 * server: a number plus a bonus list of string maps. WOFGameItem is an item record whose fields
 * are set only in its constructor. SectorDataItem starts with an empty item list that callers
 * fill, and both format their fields as text in ToString.
 */
using System.Collections.Generic;

public static class iWOFSectorDataExt
{
    public static ALNOMEX.JsonObject ToServerJson(this iWOFSectorData data)
    {
        List<object> bonus = new List<object>();
        foreach (var item in data.items)
        {
            // Every entry is a string: value carries the item's id, and count is converted with
            // ToString.
            var si = new Dictionary<string, string>
            {
                { "id", item.unique_id },
                { "type", wofItemToServerType(item.type) },
                { "value", item.id },
                { "count", item.count.ToString() }
            };

            bonus.Add(si);
        }

        return new ALNOMEX.JsonObject(new Dictionary<string, object>
        {
            { "number", data.number },
            { "bonus", bonus }
        });
    }

    static string wofItemToServerType(eItemType item)
    {
        var b_item = BaseConsumable.ToType(item);
        // Types that BaseConsumable cannot map produce "unknown type " plus the enum name instead
        // of failing.
        return b_item != BaseConsumable.Types.Unknown ? b_item.ToString() : "unknown type " + item;
    }
}

public class WOFGameItem : iGameItem
{
    public WOFGameItem(eItemType t, int _count, string _id, string _unique_id, ConsumableResource _resource = null)
    {
        type = t;
        count = _count;
        id = _id;
        unique_id = _unique_id;
        resource = _resource;
    }

    public eItemType type { get; private set; }

    public int count { get; private set; }

    public string id { get; private set; }

    public string unique_id { get; private set; }

    public ConsumableResource resource { get; private set; }

    public override string ToString()
    {
        return "type=" + type + ", count=" + count + ", id=" + id + ", unique_id=" + unique_id;
    }
}

public class SectorDataItem : iWOFSectorData
{
    public SectorDataItem(int _number)
    {
        number = _number;
        items = new List<iGameItem>();
    }

    public int number { get; private set; }

    public List<iGameItem> items { get; private set; }

    public override string ToString()
    {
        string res = "sector:" + number + " items:";
        for (int i = 0; i < items.Count; i++)
        {
            string data = "num=" + i + " type=" + items[i].type + " name=" + items[i].id + " count=" + items[i].count +
                          ", ";
            res += data;
        }

        return res;
    }
}
