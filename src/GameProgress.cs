/*
 * Derives player level and experience figures from the quest data held by a QuestManager. The
 * constructor groups every quest that gives experience by the level it counts toward. It also
 * records the highest such level and the lowest UFO quest level, and marks as complete any quest
 * grouped below the current level that is neither complete nor active. Most level figures sum
 * quest experience per level. From the first UFO level on, each level costs a flat amount, and
 * earned experience comes from completed UFO and secret lab quests. Current-level values sit in
 * cache holders created on first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ALNOMEX;

public class GameProgress
{
	private readonly Dictionary<int, List<QuestData>> mQuestsOnLevel = new Dictionary<int, List<QuestData>>();
	private readonly int mMaxLevel;
	private readonly QuestManager mManager;
	private const int UFO_LAST_LEVEL = 63;
	public const int UFO_XP_PER_LEVEL = 30000;
	public const int SECRETLAB_XP_PER_SECTOR = 10000;
	
	private readonly int levelUFOQuestsStart = -1;
	
	public GameProgress(QuestManager manager)
	{
		mManager = manager;
		
		foreach (var pair in manager.questDatas)
		{
			// Ends up holding the lowest level of any UFO quest; -1 when there are none.
			if (pair.Value.isUFOQuest && (levelUFOQuestsStart < 0 || pair.Value.level < levelUFOQuestsStart)) levelUFOQuestsStart = pair.Value.level;
			
			if (pair.Value.earnExp <= 0) continue;
			
			var quest = pair.Value;

			int levelQuestStart = quest.levelEnd;

			// A single-level quest above the current level that is already active counts toward
			// the current level instead of its own.
			if (quest.level == quest.levelEnd && quest.level > this.level && manager.quests.IsExists(quest.name))
			{
				levelQuestStart = this.level;
			}

			mMaxLevel = Math.Max(levelQuestStart, mMaxLevel);
			List<QuestData> quests;
			if (!mQuestsOnLevel.TryGetValue(levelQuestStart, out quests))
			{
				quests = new List<QuestData>();
				mQuestsOnLevel[levelQuestStart] = quests;
			}
			quests.Add(quest);

			// Quests counted toward a level the player has already passed are recorded as
			// complete, unless they are already complete or still active.
			if (levelQuestStart < DataCore.Instance.level && !mManager.completeQuests.Contains(quest.name) 
				&& !mManager.quests.Exists(q => q.name == quest.name))
			{
				mManager.completeQuests.Add(quest.name);
			}
		}
	}
	
	public int maxLevel
	{
		get { return mMaxLevel; }
	}
	
	private int level
	{
		get { return DataCore.Instance.level; }
	}
	
	public int GetXPForLevel(int level)
	{
		if (level < 1) throw new ArgumentOutOfRangeException("level", "level < 1");
		
		// The UFO check runs before the maxLevel check, so levels at or past the first UFO level
		// return the flat amount even beyond maxLevel; a start of -1 turns this off.
		if (levelUFOQuestsStart > 0 && level >= levelUFOQuestsStart)
		{
			return UFO_XP_PER_LEVEL;
		}
		
		if (level > maxLevel) throw new ArgumentOutOfRangeException("level", "level > maxLevel");

		List<QuestData> quests_on_level;
		// A level within range that no quest counts toward throws instead of returning 0.
		if (!mQuestsOnLevel.TryGetValue(level, out quests_on_level)) throw new ArgumentOutOfRangeException("level", "No info for level:" + level);

		return quests_on_level.Sum(x => x.earnExp);
	}

	internal int GetXPToReachLevel(int level)
	{
		if (level < 1) throw new ArgumentOutOfRangeException("level", "level < 1");
		if (level > maxLevel) throw new ArgumentOutOfRangeException("level", "level > maxLevel");

		// Sums the levels below the one passed in: the experience that reaches it.
		int xp = 0;
		// For level 3 this adds levels 1 and 2; level 1 skips the loop and gives 0.
		for (int i = 1; i != level; ++i)
		{
			xp += GetXPForLevel(i);
		}
		return xp;
	}

	private CachedObject<List<QuestData>, int> mCurrentLevelQuest; 
	public List<QuestData> currentLevelQuest {
		get
		{
			// The holder is built on first read, with the current level as its second delegate; an
			// unknown level yields a new empty list, never null.
			return (mCurrentLevelQuest ?? (mCurrentLevelQuest = new CachedObject<List<QuestData>, int>(
				() =>
				{
					List<QuestData> lst;
					if (mQuestsOnLevel.TryGetValue(level, out lst)) return lst;
					return new List<QuestData>();
				},
				() => level
			))).value;
		}
	}

	private CachedValue<int, int> mCurrentLevelXPStart; 
	public int xpOnCurrentLevelStart
	{
		get {
			return (mCurrentLevelXPStart ?? (mCurrentLevelXPStart = new CachedValue<int, int>(
				() =>
					{
						int result = 0;
						// Unlike GetXPToReachLevel, levels with no quests are skipped rather than
						// throwing, and the UFO flat amount is not applied.
						for (int cLevel = 1; cLevel < level; ++cLevel)
						{
							List<QuestData> lst;
							if (!mQuestsOnLevel.TryGetValue(cLevel, out lst)) continue;
							
							result += lst.Sum(x=>x.earnExp);
						}
						return result;
					},
				() => level
			))).value;
		}
	}
	
	private CachedValue<int, int> mCurrentLevelXP;
	public int xpForCompleteCurrentLevel
	{
		get {
			return (mCurrentLevelXP ?? (mCurrentLevelXP = new CachedValue<int, int>(
				()=>
					{
						if (levelUFOQuestsStart > 0 && level >= levelUFOQuestsStart)
						{
							return UFO_XP_PER_LEVEL;
						}
						return currentLevelQuest.Sum(x => x.earnExp);
					},
				() => level
			))).value;
		}
	}
	
	public int xp
	{
		get { return xpOnCurrentLevelStart + xpEarnedOnCurrentLevel; }
	}
	
	private CachedValue<int, int> mCurrentLevelXPEarn;
	public int xpEarnedOnCurrentLevel
	{
		get {

			return (mCurrentLevelXPEarn ?? (mCurrentLevelXPEarn = new CachedValue<int, int>(
				()=>
				{

					if (levelUFOQuestsStart > 0 && level >= levelUFOQuestsStart)
					{
						// Earned experience is the UFO and secret lab total minus the flat cost of
						// UFO levels already passed. For example, with a start of 50, level 52,
						// 70000 UFO and 10000 secret lab: 80000 - 2*30000 = 20000.
						return SecretLabXp + UFOXp - (level - levelUFOQuestsStart)*UFO_XP_PER_LEVEL;
					}

					int result = 0;
					foreach (QuestData questData in currentLevelQuest)
					{
						result += CalcSummEarnedXP(questData);
					}

					// The key combines completions, active quests and level: 3 complete, 5 active
					// and level 7 give 312, and each new completion adds 100.
					return result;
				},
				() => mManager.completeQuests.Count * 100 + mManager.quests.Count + level
			))).value;
		}
	}

	/// <summary>
	/// A completed quest earns its full experience, unless an active ISubQuest named with
	/// "&lt;name&gt;-&lt;number&gt;" exists. Then the reward is cut into number + SubDatasCount + 1
	/// parts, with the rounding remainder in the first part, and the first part plus number-1 more
	/// are credited. With 100 XP and active "q-2" holding 3 sub datas: 6 parts of 16, first part
	/// 20, result 20 + 16 = 36.
	/// </summary>
	private int CalcSummEarnedXP(QuestData questData)
	{
	    if (!mManager.completeQuests.Contains(questData.name))
	        return 0;

        int iterIdx;
        var aq = mManager.quests.Find(aq1 => aq1.name.Contains(questData.name + "-"))  as ISubQuest;        
        if (aq != null && 
	        int.TryParse(aq.name.Replace(questData.name + "-", string.Empty), out iterIdx))
        {            
            int subQCnt = iterIdx + aq.SubDatasCount + 1;
            int partXP = questData.earnExp / subQCnt;
            int deltaXP = questData.earnExp - partXP * (subQCnt - 1);
            int result = deltaXP + (iterIdx - 1) * partXP;

	        return result;
        }
        return questData.earnExp;
	}

	public bool isCurrentLevelCompleted
	{
		// In the UFO range this compares the flat amount against the surplus computed in
		// xpEarnedOnCurrentLevel.
		get { return xpForCompleteCurrentLevel <= xpEarnedOnCurrentLevel; }
	}
	
	
	public int UFOXp
	{
		get
		{
			
			return mManager.questDatas.Where(x=>x.Value.isUFOQuest && mManager.completeQuests.Contains(x.Key)).Sum(y=>y.Value.earnExp);
			
			
		}
	}
	
	
	public int SecretLabXp
	{
		get
		{
			
			// Each completed secret lab quest counts as one sector, whatever its own earnExp.
			return mManager.questDatas.Where(x=>x.Value.isSecretLabQuest && mManager.completeQuests.Contains(x.Key)).Count() * SECRETLAB_XP_PER_SECTOR;
			
			
		}
	}
	
	public int xpRemainingOnCurrentLevel
	{
		get { return xpForCompleteCurrentLevel - xpEarnedOnCurrentLevel; }
	}
	
	public int CalcLevelFromXP(int xp)
	{
		// Subtracts each level's cost in turn. With costs 100, 200, 300, an input of 250 goes to
		// 150, then to -50 at level 2, which is returned. Any input that covers every level gives
		// maxLevel, and a level with no entry on the way throws.
		int levelCount = maxLevel + 1;
		for (int i = 1; i != levelCount; ++i)
		{
			xp -= GetXPForLevel(i);
			if (xp < 0)
			{
				return i;
			}
		}
		return maxLevel;
	}
	
	public bool isUFOAvailable()
	{
		// True from the first UFO level through level 63 inclusive, and never when there are no
		// UFO quests.
		return levelUFOQuestsStart>0 && this.level >= levelUFOQuestsStart && this.level <= UFO_LAST_LEVEL;
	}
	
	public bool isUFOFinished()
	{
		return this.level > UFO_LAST_LEVEL;
	}
}
