/*
 * One tile in a collection grid. SetItem with item data shows the item's icon, name and owned
 * count, and subscribes to storage changes so the count refreshes live; OnDestroy removes that
 * handler. The string overload instead looks the item up by id and writes a given count once,
 * without subscribing.
 */
using UnityEngine;

public class GUICollectionItem : MonoBehaviour
{
    public tk2dSprite icon;
    public tk2dBaseSprite iconBack;
	public tk2dTextMesh lblDescription;
	public tk2dTextMesh lblCount;
	public GameObject bluePanel;
	public SpriteButton btn;
    [HideInInspector] public CollectionData itemData;

	public void SetItem(CollectionData ItemData)
	{
		itemData = ItemData;

        if (itemData.Image != null) Render.SwitchSprite(icon, itemData.Image);
        Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 0.7f, 0.6f);
        Utilities.setText(lblDescription, itemData.localizedName);
		btn.param = itemData.Name;
		UpdateItemCount();
		DataCore.Instance.CollectionStorageChanged+=new System.Action<string, int>(Instance_CollectionStorageChanged);
	}

	void OnDestroy()
	{
		// Removing a handler that was never added, as after the string overload, does nothing.
		DataCore.Instance.CollectionStorageChanged-=Instance_CollectionStorageChanged;
	}

	private void UpdateItemCount()
	{
		int count = DataCore.Instance.collectionStorage.ContainsKey(itemData.Name) ? DataCore.Instance.collectionStorage[itemData.Name] : 0;
		// Owned items get the blue panel, full colour and the count; unowned ones are greyed to
		// 0.4 with alpha 0.8 and hide the count.
		if(count > 0)
		{
			bluePanel.SetActive(true);
			icon.color = Color.white;
			lblCount.gameObject.SetActive(true);
            Utilities.setText(lblCount, string.Empty + count);
		}else
		{
			bluePanel.SetActive (false);
			icon.color = new Color(0.4f, 0.4f, 0.4f, 0.8f);
			lblCount.gameObject.SetActive(false);
		}
	}

    public void SetItem(string id, int count = 1, float scale = 1f)
    {
        itemData = DataCore.Instance.collectionData[id];

        if (itemData.Image != null) Render.SwitchSprite(icon, itemData.Image);
        Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, scale, scale);
        Utilities.setText(lblDescription, itemData.localizedName);
        Utilities.setText(lblCount, count.ToString());
    }

    void Instance_CollectionStorageChanged (string name, int delta)
	{
		// Only changes for this item's name refresh the tile; delta is unused because the count is
		// read again from storage.
		if(itemData.Name == name)
		{
			UpdateItemCount();
		}
	}
}
