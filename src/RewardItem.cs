// A quest or action reward: an amount of one kind of item (coins, rubies, spins, holiday money, a product or a tool).
using System;
using System.Collections.Generic;

public class RewardItem : IInfo
{
	public QItemType type { get; set; }
	public string name { get; set; }
	public int count { get; set; }

	public RewardItem() { }

	public RewardItem(QItemType type, int count) : this(type, count, null) { }

	public RewardItem(QItemType type, int count, string name)
	{
		this.type = type;
		this.count = count;
		this.name = name;
	}

	// A reward as the server words it: a type ("coins", "rubies", "product", "inventory" ...), the item's name for an
	// item type, and the amount.
	public RewardItem(string type, string name, int count)
	{
		this.type = ParseType(type);
		this.name = name;
		this.count = count;
	}

	// From a JSON object {"type", "value", "count"}; type "resource" means "value" names the currency.
	public RewardItem(Dictionary<string, object> json)
	{
		string t = json.ContainsKey("type") && json["type"] != null ? json["type"].ToString() : null;
		string v = json.ContainsKey("value") && json["value"] != null ? json["value"].ToString()
			: json.ContainsKey("name") && json["name"] != null ? json["name"].ToString() : null;
		count = json.ContainsKey("count") && json["count"] != null ? Convert.ToInt32(json["count"]) : 0;
		if (t == "resource")
			type = ParseType(v);
		else
		{
			type = ParseType(t);
			name = v;
		}
	}

	public static QItemType ParseType(string text)
	{
		if (string.IsNullOrEmpty(text)) return QItemType.None;
		switch (text.Trim().ToLowerInvariant())
		{
			case "coin": case "coins": case "money": case "gamemoney": return QItemType.Coins;
			case "ruby": case "rubies": case "realmoney": return QItemType.Rubies;
			case "spin": case "spins": case "wheelspins": return QItemType.Spins;
			case "holiday": case "holidaymoney": return QItemType.HolidayMoney;
			case "product": case "products": return QItemType.Product;
			case "inventory": case "collection": case "tool": case "tools": return QItemType.Inventory;
		}
		return text.TryToEnum<QItemType>(QItemType.None);
	}

	// The sprite of a product or a tool reward; other rewards have their name as the image.
	public string GetImage()
	{
		ProductData product;
		CollectionData collection;
		if (type == QItemType.Product && name != null && DataCore.Instance.productData.TryGetValue(name, out product))
			return product.Image;
		if (type == QItemType.Inventory && name != null && DataCore.Instance.collectionData.TryGetValue(name, out collection))
			return collection.Image;
		return name;
	}

	public Dictionary<string, object> ToAnalytics()
	{
		var result = new Dictionary<string, object>();
		result["type"] = type.ToString();
		if (!string.IsNullOrEmpty(name)) result["name"] = name;
		result["count"] = count;
		return result;
	}

	public void Store(IInfoStorage storage)
	{
		storage.SetNotDefaultValue("type", type.ToString());
		storage.SetNotDefaultValue("name", name);
		storage.SetNotDefaultValue("count", count);
	}

	public void Restore(IInfoStorage storage)
	{
		type = storage.GetString("type", "None").TryToEnum<QItemType>(QItemType.None);
		name = storage.GetString("name");
		count = storage.GetInt32("count");
	}

	public override string ToString() { return type + (string.IsNullOrEmpty(name) ? "" : ":" + name) + " x" + count; }
}
