/*
 * Parses one mini event from server JSON: its name, a UTC date window, and named packs. Each pack
 * has a price, a list of item consumables and a discount. Consumables in both places are built by
 * BaseConsumable.Factory. For the black-friday name, the pack keys are also passed on to
 * DataCore's blackFridayEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALNOMEX;
using UnityEngine;

[System.Serializable]
public class MiniEventData {
	public string name { get; private set; }

	public DateTime startDate { get; private set; }

	public DateTime endDate { get; private set; }

	public Dictionary<string, Pack> packs { get; private set; }

	public MiniEventData() {
	}

	public MiniEventData(JsonObject json) {
		// A missing name defaults to "independenceDay".
		name = json.GetString("name", "independenceDay");
		// Missing dates stay at default(DateTime), so MiniEvent.isActive is false for such data.
		startDate = json.GetUtcServerDate("dateStart", default(DateTime));
		endDate = json.GetUtcServerDate("dateEnd", default(DateTime));

		// If "packs" is missing, v is null and reading Count throws, so the catch leaves an empty
		// dictionary. A pack that fails to parse also empties the whole dictionary.
		try {
			var v = json.GetObject("packs", null);
			packs = new Dictionary<string, Pack>(v.Count);
			foreach (var key in v.Keys) {
				packs[key.ToString()] = new Pack(JsonObject.FromObject(v[key]));
			}
		} catch {
			packs = new Dictionary<string, Pack>();
		}

		// Depends on DataCore.Instance existing while the JSON is parsed.
		if(name == "blackFridayPack")
			DataCore.Instance.blackFridayEvent.GetInfos(new List<string>(packs.Keys));
	}

	public class Pack {
		public BaseConsumable price;

		public BaseConsumable[] items;

		public int discount = 50;

		public Pack() {
		}

		public Pack(JsonObject json) {
			price = BaseConsumable.Factory.Create(json.GetObject("price", null));
			items = ReadItems(json, "items");
			discount = json.GetInt("discount", 50);
		}

		public JsonObject ToJsonObject() {
			// The discount is not written, so a Pack rebuilt from this JSON gets the default of
			// 50.
			return new JsonObject {
				{"price", price.ToJsonObject()},
				{"items", items.Select(i => i.ToJsonObject()).ToArray()}
			};
		}

		public JsonArray ToJsonBonusObject() {
			return new JsonArray(new List<JsonObject>(items.Select(i => i.ToJsonObject())));
		}

		public static BaseConsumable[] ReadItems(JsonObject json, string keyName) {
			var v = json.GetArray(keyName, null);
			// A missing key yields null rather than an empty array, so items can be null on a
			// parsed pack.
			if (v == null) {
				return null;
			}
			var result = new BaseConsumable[v.Count];
			for (var i = 0; i < v.Count; i++) {
				result[i] = BaseConsumable.Factory.Create(JsonObject.FromObject(v[i]));
			}
			return result;
		}
	}

}
