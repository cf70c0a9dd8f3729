/*
 * Description of a quest: name, images, start and end dialogs, end date, root, and a level range.
 * Rewards come as coins, rubies, holiday money, a reward item and experience. It also carries a
 * timer, holiday and story flags, and localized texts, and it can itself be loaded from and saved
 * to the binary state.
 */
using System;

public interface IQuestData : IStateLoadable, IStateWritable
{
    string name { get; }
    string image { get; }
    string characterImage { get; }
    string dialogStart { get; }
    string dialogEnd { get; }
    DateTime dateEnd { get; }
    string root { get; }
    int level { get; }
    int levelEnd { get; }
    int earnGameMoney { get; }
    int earnRealMoney { get; }
    int holidayMoney { get; }
    RewardItem reward { get; }
    int earnExp { get; }
    int timer { get; }
    bool isHoliday { get; }

    bool isStoryQuest { get; }

    string localizedName { get; }
    string localizedDescription { get; }
}
