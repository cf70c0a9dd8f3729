/*
 * Stacks icon objects vertically under this transform: always-shown items take fixed slots going
 * down from the top, and the remaining items share the single slot below them, where one item sits
 * at x = 0 and the others wait at x = 1. Every add, remove or status change calls RefreshIcons,
 * which restacks the always-shown slots, moves the holiday shop icon below the slots and tweens
 * the next rotating item into view. A coroutine repeats that refresh every 10 seconds. The holiday
 * shop icon is created or destroyed whenever HolidayEvent.StateChanged fires. Both lists are
 * created in Start, so AddItem and the other public calls need Start to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUIActionsIcons : MonoBehaviour 
{
	public GUIAlign 	aligner;
	public GameObject	sizeQualifier;
	
	private List<GameObject> items;
	private List<GameObject> allwaysShownItems;
	
	private int 	iconIndex;
	private float	itemSizeHeight;
	
	private const float CHANGE_ICON_TIME = 1f;
	private const float UPDATE_ICON_DELAY = 10f;
	
	private GUIEventShopIcon holidayShopIcon;
	
	#region data
	/// <summary>
	/// World position of the slot directly below the always-shown items, which is the slot the
	/// rotating items share.
	/// </summary>
	public Vector3 nextIconPlace
	{
		get { return new Vector3(0, itemSizeHeight * allwaysShownItems.Count, 0) + gameObject.transform.position; }
	}
	#endregion //data

	#region mono

	private void Start()
	{
		items = new List<GameObject>();	
		allwaysShownItems = new List<GameObject>();
		
		// Negated so that each slot index moves downward; for example, a qualifier 0.5 units tall
		// gives -0.5, which puts slot 2 at y = -1.0.
		itemSizeHeight = -sizeQualifier.GetComponent<Renderer>().bounds.size.y;

		HolidayEvent.StateChanged += HolidayEvent_StateChanged;
		// Called once here so an event that is already running gets its icon without waiting for
		// the next change.
		HolidayEvent_StateChanged();
	}

	#endregion //mono

	#region events

	private void HolidayEvent_StateChanged()
	{
		// The existing icon is notified before any create or destroy decision, so it also sees a
		// change that leaves it in place.
		if (holidayShopIcon != null)
			holidayShopIcon.HolidayEvent_StateChanged();

		if (HolidayEvent.isStarted && holidayShopIcon == null)
			holidayShopIcon = AddHolidayShopIcon().GetComponent<GUIEventShopIcon>();
		else if (!HolidayEvent.isStarted && holidayShopIcon != null)
		{
			Destroy(holidayShopIcon.gameObject);
			holidayShopIcon = null;

			// When the event ends, any open holiday shop window is closed along with its icon.
			GUIWndHolidayShop hws = WindowsController.Instance.GetIfOpened(Prefabs.WndEventShop) as GUIWndHolidayShop;
			if (hws != null)
				hws.CloseSelf();
		}
	}

	#endregion //events

	private GameObject AddHolidayShopIcon()
	{
		string prefab = "GUIEventStore" + (Utilities.isDevicePhone() ? "_phone" : "");

		var go = Instantiate(CGResourceLoader.Load(prefab)) as GameObject;
		if (go != null)
		{
			go.transform.parent = transform;
			// Placed after the always-shown slots, plus one more slot when rotating items exist;
			// with 2 always-shown items, height -0.5 and a non-empty rotation, y = -1.0 - 0.5 =
			// -1.5.
			go.transform.localPosition = new Vector3(0f, itemSizeHeight * allwaysShownItems.Count + (items.Count > 0 ? itemSizeHeight : 0f), 0);
		}

		return go;
	}

	private void OnDestroy()
	{
		HolidayEvent.StateChanged -= HolidayEvent_StateChanged;
	}
	
	public GameObject AddItemWithName(string itemName, bool allwaysShown = false)
	{
		var item = ALNOMEX.AssetBundleLoader.TryLoadAsset<GameObject>(itemName + (Utilities.isDevicePhone() ? "_phone" : ""));
		GameObject iconItem = Instantiate(item);
		return AddItem(iconItem, allwaysShown);
	}
	
	public GameObject AddItem(GameObject item, bool allwaysShown = false)
	{
		if (item != null) 
		{
			item.transform.parent = transform;
			if (allwaysShown)
			{
				allwaysShownItems.Add(item);
				// RefreshIcons increments iconIndex first, so this decrement keeps the currently
				// shown rotating item in view.
				iconIndex -= 1;
			}
			else
			{
				items.Add(item);
				// Set one below the new item's index, so the increment in RefreshIcons selects the
				// new item.
				iconIndex = items.IndexOf(item) - 1;
			}
			// Starts the item off to the side at x = 1 in the rotating row; RefreshIcons then
			// moves it to its real place.
			item.transform.localPosition = new Vector3(1, itemSizeHeight * allwaysShownItems.Count, 0);
			RefreshIcons();
			
			return item;
		}
		
		return null;
	}
	
	public void SetIconAlwaysShown(GameObject icon, bool allwaysShown)
	{
		// Does nothing when the icon is already in the requested list or in neither list.
		if (items.Contains(icon) && allwaysShown)
		{
			items.Remove(icon);
			allwaysShownItems.Add(icon);
			
			RefreshIcons();
		}
		
		if (allwaysShownItems.Contains(icon) && !allwaysShown)
		{
			allwaysShownItems.Remove(icon);
			items.Add(icon);
			
			RefreshIcons();
		}
	}
	
	public void RemoveIcon(GameObject itemToRemove)
	{
		foreach (GameObject o in items)
		{
			if (o == itemToRemove)
			{
				items.Remove(o);
				Destroy(itemToRemove);
				
				RefreshIcons();
				
				// Returns straight after removing, so the loop never continues over the changed
				// list.
				return;
			}
		}
		
		foreach (GameObject o in allwaysShownItems)
		{
			if (o == itemToRemove)
			{
				allwaysShownItems.Remove(o);
				Destroy(itemToRemove);
				
				RefreshIcons();
				
				return;
			}
		}
	}
	
	private void RefreshIcons()
	{
		// Cancels the pending timer, so each refresh restarts the 10-second countdown.
		StopAllCoroutines();
		
		for (int i=0; i<allwaysShownItems.Count; ++i)
		{
			allwaysShownItems[i].transform.localPosition = new Vector3(0, itemSizeHeight * i, 0);
		}

		if (holidayShopIcon != null)
			holidayShopIcon.transform.localPosition = new Vector3(0f, itemSizeHeight * allwaysShownItems.Count + (items.Count > 0 ? itemSizeHeight : 0f), 0f);

		// With no rotating items, the method returns before restarting the timer, so rotation
		// stops until another refresh.
		if (items.Count == 0)
			return;

		iconIndex += 1;
		// Wraps around; with 3 items, index 2 becomes 3 and then 0.
		if (iconIndex >= items.Count)
			iconIndex = 0;
		
		foreach (GameObject o in items)
		{
			// Every rotating item tweens over 1 second to the shared row, the selected one to x =
			// 0 and the others to x = 1.
			iTween.MoveTo(o.gameObject, iTween.Hash("position", new Vector3(items.IndexOf(o) == iconIndex ? (0) : 1, itemSizeHeight * allwaysShownItems.Count, 0), "islocal", true, "time", CHANGE_ICON_TIME, "easetype", "linear"));
		}
		
		StartCoroutine(UpdateIconRoutine());
	}
	
	private System.Collections.IEnumerator UpdateIconRoutine ()
	{
		yield return new WaitForSeconds(UPDATE_ICON_DELAY);
		
		// RefreshIcons starts this routine again, so the refresh repeats every 10 seconds.
		RefreshIcons();
	}
}
