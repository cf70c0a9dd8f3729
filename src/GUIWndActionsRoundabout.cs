/*
 * Hosts several action offers as pages of a RoundaboutScroll. Start adds the decor and tools
 * offers when they are available, then scrolls to the offer passed to SetData, creating it if it
 * is not already there. Each offer prefab is loaded by name, with a "_phone" suffix on phones.
 * Closing is prohibited while any momental item is present, and this is recomputed on every add
 * and remove. CloseToBuyNonMometal can remember the requested offer and reopen the window once
 * play resumes with no window visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIWndActionsRoundabout : GUIWindow
{
	public class ActionNameWithParams
	{
		public string name;

		public object parameters;

		public ActionNameWithParams(string name, object parameters)
		{
			this.name = name;
			this.parameters = parameters;
		}
	}

	public RoundaboutScroll scroll;

	private List<ActionsRoundaboutItem> items;

	private ActionNameWithParams itemToShow;

	private const float WAIT_DELAY = 2f;

	public static ActionNameWithParams rememberedMomentalAction { get; private set; }

	protected override void Start()
	{
		base.Start();
		scroll.onScrollToPage += OnScrollToItem;
		items = new List<ActionsRoundaboutItem>();
		if (dataCore.promos.decor.isActive)
		{
			AddItem("WndActionDecor", new WndActionDecorParams(dataCore.promos.decor.buildName, dataCore.promos.decor.start, dataCore.promos.decor.Buy));
		}
		if (GUIToolsActionIcon.instance != null)
		{
			AddItem("WndActionTools", GUIToolsActionIcon.instance.wndParams);
		}
		if (itemToShow != null)
		{
			// Instantiated prefabs are named "<name>(Clone)" or "<name>_phone(Clone)", so a match
			// means the offer was already added above.
			ActionsRoundaboutItem actionsRoundaboutItem = items.Find((ActionsRoundaboutItem item) => item.gameObject.name == itemToShow.name + (Utilities.isDevicePhone() ? "_phone(Clone)" : "(Clone)")) ?? AddItem(itemToShow.name, itemToShow.parameters);
			if (actionsRoundaboutItem != null)
			{
				scroll.setToPage(items.IndexOf(actionsRoundaboutItem));
			}
			else
			{
				ALNOMEX.Log.Error("Action window can't be found: " + itemToShow);
			}
		}
	}

	private void SetData(ActionNameWithParams itemToShow)
	{
		this.itemToShow = itemToShow;
	}

	private ActionsRoundaboutItem AddItem(string itemName, object param)
	{
		// For example, "WndActionTools" becomes "WndActionTools_phone" on a phone.
		itemName += (Utilities.isDevicePhone() ? "_phone" : string.Empty);
		GameObject prefab = ALNOMEX.AssetBundleLoader.LoadAsset<GameObject>(itemName);
		if (prefab != null)
		{
			prefab = UnityEngine.Object.Instantiate(prefab);
			prefab.transform.parent = scroll.transform;
			ActionsRoundaboutItem component = prefab.GetComponent<ActionsRoundaboutItem>();
			component.window = this;
			items.Add(component);
			component.SetData(param);
			scroll.items.Add(prefab);
			scroll.Commit();
			closingProhibited = items.Exists((ActionsRoundaboutItem itm) => itm.isMomental);
			return component;
		}
		return null;
	}

	public void ScrollToItem(ActionsRoundaboutItem item)
	{
		if (items.Contains(item))
		{
			scroll.ScrollToPage(items.IndexOf(item));
		}
	}

	public void RemoveItem(ActionsRoundaboutItem item)
	{
		if (items.Contains(item))
		{
			scroll.items.Remove(item.gameObject);
			items.Remove(item);
			item.CloseItem();
			closingProhibited = items.Exists((ActionsRoundaboutItem itm) => itm.isMomental);
			if (items.Count == 0)
			{
				// Removing the last item closes the whole window.
				CloseSelf();
			}
			else
			{
				scroll.CommitWithEffect();
			}
		}
	}

	public void CloseToBuyNonMometal()
	{
		if (itemToShow != null && items.Exists((ActionsRoundaboutItem itm) => itm.isMomental))
		{
			rememberedMomentalAction = itemToShow;
			// The coroutine is started on SceneControl's instance rather than on this window,
			// which closes just below.
			SceneControl.Instance.StartCoroutine(waitAndReopenWindow());
		}
		closingProhibited = false;
		CloseSelf();
	}

	private void OnScrollToItem(int index)
	{
		foreach (ActionsRoundaboutItem item in items)
		{
			item.IsOnFront = items.IndexOf(item) == index;
		}
	}

	private IEnumerator waitAndReopenWindow()
	{
		// Polls every two seconds until the game is in GameStatePlay and no window is visible. It
		// then waits one more frame before reopening with the remembered offer.
		do
		{
			yield return new WaitForSeconds(2f);
		}
		while (!(GameState.active is GameStatePlay) || WindowsController.isAnyVisible);
		yield return new WaitForEndOfFrame();
		WindowsController.EnqueueWindow(Prefabs.GUIWndActionsRoundabout, rememberedMomentalAction);
		rememberedMomentalAction = null;
	}
}
