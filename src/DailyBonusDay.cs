using System.Collections.Generic;

/// <summary>
/// Represents Bonus Day
/// </summary>
public class DailyBonusDay
{
    /// <summary>
    /// day of the bonus (1 / 2 / 3 / 4 / 5)
    /// </summary>
    public int day { get; set; }

    /// <summary>
    /// bonus money for this day
    /// </summary>
    public int bonusMoney { get; set; }

    /// <summary>
    /// bonus rubies for this day
    /// </summary>
    public int bonusRubies { get; set; }

    /// <summary>
    /// key for the chest
    /// </summary>
    public int bonusKey { get; set; }

    /// <summary>
    /// amount of locks which will be opened by default
    /// </summary>
    public int boxLocks { get; set; }

    /// <summary>
    /// Shows number which will be used in Calendar (the last day(5) will show "?")
    /// </summary>
    public int displayedDay { get; set; }

    /// <summary>
    /// Prizes which user will get when chest for the day open
    /// </summary>
    public List<DailyBonusChestContentItem> chestContent { get; set; }

    /// <summary>
    /// How many keys user has in this day
    /// </summary>
    public int userKeysCount { get; set; }

    /// <summary>
    /// Present ONLY for day==5. When keys count == 5 day==5 became opened.
    /// </summary>
    public bool chestOpened { get; set; }

    /// <summary>
    /// Current day is selected (mean you will be closed next time if you provide corrent final puzzle pieces)
    /// </summary>
    public bool selected { get; set; }

    /// <summary>
    /// Current day is completed (mean you already closed it (successfully or not))
    /// </summary>
    public bool completed { get; set; }

    /// <summary>
    /// For printing debug info only.
    /// </summary>
    public override string ToString()
    {
        return "day=" + day + " bonusMoney=" + bonusMoney + " bonusRubies=" + bonusRubies 
            + " bonusKey=" + bonusKey + " boxLocks=" + boxLocks + " userKeysCount=" + userKeysCount 
            + " selected=" + selected + " completed=" + completed + " chestOpened=" + chestOpened;
    }
}
