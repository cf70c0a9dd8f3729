// The registry of running promo actions (SelnoMex.AqAction): starts them, runs them every frame, stops them when their time is over and keeps them in the save.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelnoMex
{
	public class Actions : MonoBehaviour
	{
		const string STORAGE_KEY = "SelnoMexActions";

		static Actions mInstance;
		readonly List<AqAction> mActions = new List<AqAction>();

		public static Actions instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = PersistentGameObject.GetOrAddComponent<Actions>("Actions");
					mInstance.RestoreActions();
				}
				return mInstance;
			}
		}

		public static AqAction GetActionById(ActionType id)
		{
			return instance.mActions.Find(a => a.id == id);
		}

		public static float? GetTimeToEndOfActionById(ActionType id)
		{
			var action = GetActionById(id);
			return action != null ? action.timeLeft : (float?)null;
		}

		public static void StopById(ActionType id)
		{
			var action = GetActionById(id);
			if (action == null)
				return;
			instance.mActions.Remove(action);
			action.OnStopAction();
			instance.StoreActions();
		}

		public static int CountBonusProtectBuilding()
		{
			var dolphin = GetActionById(ActionType.ActionDolphin) as ActionDolphin;
			return dolphin != null && dolphin.productionProtectPresent ? dolphin.productionProtect : 0;
		}

		public static bool UseBonusProtect()
		{
			if (CountBonusProtectBuilding() <= 0)
				return false;
			var dolphin = (ActionDolphin)GetActionById(ActionType.ActionDolphin);
			dolphin.productionProtect--;
			instance.StoreActions();
			return true;
		}

		// Help a friend gives counts this many times while the subscription runs, otherwise once.
		public static int GetFriendsHelpCount()
		{
			var dolphin = GetActionById(ActionType.ActionDolphin) as ActionDolphin;
			return dolphin != null && dolphin.infoIsValid ? Math.Max(1, dolphin.friendsHelp) : 1;
		}

		// One action per id: a new one replaces the running one.
		public void StartAction(AqAction action)
		{
			StopById(action.id);
			mActions.Add(action);
			action.Init();
			StoreActions();
		}

		void Awake()
		{
			if (mInstance == null)
				mInstance = this;
			PersistentGameObject.OnPause += OnPause;
		}

		void OnDestroy()
		{
			PersistentGameObject.OnPause -= OnPause;
			if (mInstance == this)
				mInstance = null;
		}

		void Update()
		{
			foreach (var action in mActions.ToArray())
			{
				action.Update();
				if (action.stopByTimer && action.timeLeft <= 0f)
					StopById(action.id);
			}
		}

		void OnPause(bool paused)
		{
			if (paused)
				StoreActions();
		}

		void StoreActions()
		{
			if (DataVault.Vault == null)
				return;
			var storage = DataVault.Vault.CreateChild(STORAGE_KEY);
			storage.SetValue("count", mActions.Count);
			for (int i = 0; i < mActions.Count; i++)
			{
				var child = storage.CreateChild(i.ToString());
				child.SetValue("type", mActions[i].GetType().FullName);
				mActions[i].Store(child);
			}
		}

		// Only actions that can be made again without arguments come back; the others (a promo with its own bundle) end with the session.
		void RestoreActions()
		{
			var storage = DataVault.Vault != null ? DataVault.Vault.GetChild(STORAGE_KEY, true) : null;
			if (storage == null)
				return;
			int count = storage.GetInt32("count");
			for (int i = 0; i < count; i++)
			{
				var child = storage.GetChild(i.ToString(), true);
				var type = child != null ? typeof(Actions).Assembly.GetType(child.GetString("type", string.Empty)) : null;
				if (type == null || !typeof(AqAction).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
					continue;
				try
				{
					var action = (AqAction)Activator.CreateInstance(type);
					action.Restore(child);
					mActions.Add(action);
					action.Init();
				}
				catch (Exception e)
				{
					ALNOMEX.Log.Error("Actions: cannot restore {0}: {1}", type.Name, e.Message);
				}
			}
		}
	}
}
