// Base of the timed promo actions that Actions runs: counts its time down, keeps its icon in the action bar and saves its times.
using UnityEngine;

namespace SelnoMex
{
	public abstract class AqAction : IAction, IInfo
	{
		public abstract ActionType id { get; }
		public abstract string iconPrefabName { get; }
		public virtual bool stopByTimer { get { return true; } }

		public float timeLeft { get; set; }
		public float timeTotal { get; set; }
		public IActionIcon actionIcon { get; set; }

		public virtual void Init()
		{
			// A subclass may have made its own icon already (ActionValdeTra loads it from its bundle).
			if (actionIcon == null && SceneControl.Instance != null)
			{
				var go = UIController.AddActionIconWithName(iconPrefabName);
				actionIcon = go != null ? go.GetComponent<IActionIcon>() : null;
				if (actionIcon != null)
					actionIcon.OnIconPressed += OnIconPress;
			}
			UpdateIcon();
		}

		public virtual void Update()
		{
			if (timeLeft > 0f)
				timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);
			UpdateIcon();
		}

		public virtual void OnStopAction()
		{
			if (actionIcon != null && actionIcon.gameObject != null)
			{
				actionIcon.OnIconPressed -= OnIconPress;
				UIController.RemoveActionIcon(actionIcon.gameObject);
			}
			actionIcon = null;
		}

		public abstract void OnIconPress();

		public virtual void Store(IInfoStorage storage)
		{
			storage.SetValue("timeLeft", timeLeft);
			storage.SetValue("timeTotal", timeTotal);
		}

		public virtual void Restore(IInfoStorage storage)
		{
			timeLeft = storage.GetFloat("timeLeft");
			timeTotal = storage.GetFloat("timeTotal");
		}

		void UpdateIcon()
		{
			if (actionIcon != null && actionIcon.gameObject != null)
				actionIcon.UpdateIcon(timeLeft, timeTotal);
		}
	}
}
