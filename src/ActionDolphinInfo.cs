/*
 * Holds one day of the promo and persists itself. Store writes each field under a flat key and
 * each chest item into its own "item"+index child, and Restore reads them back with zero or false
 * defaults. The "itemsCount" key links the two methods, because Restore loops that many times to
 * rebuild chestInventory.
 */
using System.Collections.Generic;

public class ActionDolphinInfo : IDolphinActionInfo, IInfo
{
    private int mActionTypeIndex;

    public int actionTypeIndex {
        get { return mActionTypeIndex; }
        set { mActionTypeIndex = value; }
    }

    public int friendsHelp { get; set; }

    public int productionProtect { get; set; }
    public bool productionProtectPresent { get; set; }

    public int coins { get; set; }
    public int rubies { get; set; }
    
    public int day  { get; set; }
    public int daysLeft  { get; set; }
    
    public float timeRemain { get; set; }
    public int totalDays  { get; set; }

    public List<RewardItem> chestInventory {get; set;}

    /// <summary>
    /// chestInventory starts empty, so callers can read Count without a null check.
    /// </summary>
    public ActionDolphinInfo () {
        chestInventory = new List<RewardItem>();
    }
    public void Store(IInfoStorage storage) {
        storage.SetValue("actionTypeIndex", actionTypeIndex);
        
        storage.SetValue("friendsHelp", friendsHelp);
        
        storage.SetValue("productionProtect", productionProtect);
        storage.SetValue("productionProtectPresent", productionProtectPresent);

        storage.SetValue("coins", coins);
        storage.SetValue("rubies", rubies);
        
        storage.SetValue("day", day);
        storage.SetValue("daysLeft", daysLeft);
        storage.SetValue("totalDays", totalDays);
        
        // This count must match the number of item children written below; Restore uses it to
        // decide how many children to read, so a count of 2 reads item0 and item1.
        storage.SetValue("itemsCount", chestInventory.Count);
        storage.SetValue("timeRemain", timeRemain);
        
        if(chestInventory.Count > 0) {
            for (int i = 0; i < chestInventory.Count; i ++) {
                chestInventory[i].Store(storage.CreateChild("item" + i));
            }
        }
    }

    public void Restore(IInfoStorage storage) {
        actionTypeIndex = storage.GetInt32("actionTypeIndex", 0);
        
        friendsHelp = storage.GetInt32("friendsHelp", 0);
        
        productionProtect = storage.GetInt32("productionProtect", 0);
        productionProtectPresent = storage.GetBoolean("productionProtectPresent", false);
        
        coins = storage.GetInt32("coins", 0);
        rubies = storage.GetInt32("rubies", 0);
        
        day = storage.GetInt32("day", 0);
        daysLeft = storage.GetInt32("daysLeft", 0);
        totalDays = storage.GetInt32("totalDays", 0);
        
        var itemsCount = storage.GetInt32("itemsCount", 0);
        timeRemain = storage.GetFloat("timeRemain", 0);
        
        // The list is replaced rather than appended to, so restoring twice does not duplicate
        // items; a missing count defaults to 0 and leaves the list empty.
        chestInventory = new List<RewardItem>();
        RewardItem item;
        if(itemsCount > 0) {
            for (int i = 0; i < itemsCount; i ++) {
                item = new RewardItem();
                item.Restore(storage.GetChild("item" + i));
                chestInventory.Add(item);
            }
        }
    }
}
