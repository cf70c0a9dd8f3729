/*
 * Holds the current mini event and a queue of consumables awarded but not yet applied. Setting
 * data recomputes whether any pack contains gems and raises DataChanged when the reference
 * changes. isActive combines the date window with gem availability. The queue is consumed
 * front-first by ConsumeNext and saved to storage as one JSON string by Store; Restore rebuilds
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALNOMEX;
using MiniJSON;
using UnityEngine;

public class MiniEvent : IInfo {

	public event Action<MiniEvent> DataChanged;

	private MiniEventData _data;

	private bool _dataHasGems;

	public MiniEventData data { get { return _data; }
		set {
			// Compares references, so assigning a different object with identical content still
			// raises DataChanged.
			var changed = _data != value;
			_data = value;
			// Cached so isActive need not scan every pack's items on each call.
			_dataHasGems = value != null && value.packs.Values.Any(p => p.items.Any(i => i is ConsumableGem));
			if (changed) {
				DataChanged.Fire(this);
			}
		}
	}

	public bool isActive {
		get {
			var now = DateTime.UtcNow;
			// An event whose packs include gems stays inactive while gems are unavailable.
			return _data != null && now >= _data.startDate && now < _data.endDate
				&& DataCore.Instance != null && (!_dataHasGems || DataCore.Instance.isGemsAvailable);
		}
	}

	public BaseConsumable notConsumedNext {
		get { return _notConsumedItems.Count > 0 ? _notConsumedItems[0] : null; }
	}

	public int notConsumedCount {
		get { return _notConsumedItems.Count; }
	}

	public void Debug_ClearNotConsumed() {
		_notConsumedItems.Clear();
	}

	public void ConsumeNext(bool playEffect = true, Vector2? effectStartPos = null) {
		if (_notConsumedItems.Count == 0) {
			return;
		}
		var item = _notConsumedItems[0];
		// The item is removed before DataCore.Consume runs, so it leaves the queue even if
		// consuming fails.
		_notConsumedItems.RemoveAt(0);
		DataCore.Consume(item, playEffect, effectStartPos);
	}

	public void ProvideConsumables(IEnumerable<BaseConsumable> items) {
		_notConsumedItems.AddRange(items);
	}

	public void RefreshData() {
		ServerData.GetData(data => {
			// The assignment goes through the setter; a response without an "event" key sets data
			// to null.
			this.data = GetFromServerData(data);
		});
	}

	public static MiniEventData GetFromServerData(IDictionary<string, object> data) {
		object v;
		if (data.TryGetValue("event", out v)) {
			return new MiniEventData(JsonObject.FromObject(v));
		}
		return null;
	}

	#region IStorable and IRestorable implementation
	
	private List<BaseConsumable> _notConsumedItems = new List<BaseConsumable>();
	
	public void Store(IInfoStorage storage) {
		if (_notConsumedItems.Count > 0) {
			var v = new JsonArray(_notConsumedItems.Select(i => i.ToJsonObject()).ToArray());
			storage.SetValue("notConsumedPacks", v.ToString());
		} else {
			// Removing the key when the queue is empty keeps Restore from bringing back stale
			// items.
			storage.Remove("notConsumedPacks");
		}
	}
	
	public void Restore(IInfoStorage storage) {
		_notConsumedItems.Clear();
		string v;
		if (storage.TryGetValue("notConsumedPacks", out v)) {
			foreach (var item in (IList<object>)Json.Deserialize(v)) {
				var itemObj = BaseConsumable.Factory.Create(JsonObject.FromObject(item));
				var itemBuilding = itemObj as ConsumableBuilding;
				// Building rewards whose prefab is not available are dropped instead of restored.
				if (itemBuilding != null && !AqBuildingsManager.Instance.HasPrefab(itemBuilding.value)) {
					continue;
				}
				_notConsumedItems.Add(itemObj);
			}
		}
	}
	
	#endregion
}
