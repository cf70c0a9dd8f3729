/*
 * Holds one production technology's runtime state: its static data, a level from 0 to 4, a
 * produced-item count and a lock flag. Assigning these properties has side effects. The level
 * setter tells DataCore when a technology is first learned, and the itemsProduced setter queues a
 * level-up window once the count reaches the current level's threshold. Save writes the name, the
 * level as a short, the item count, locked and isNew; Load and FromReader read the same order and
 * discard isNew.
 */
using System;
using System.IO;

/// <summary>
/// Gas factory technology settings.
/// </summary>
public class Technology
{
	public const int MAX_LEVEL = 4;

	public TechnologyData	data;
	public bool				rewardReady = false;
	private int				Level;
	private int				ItemsProduced;

	public Technology(TechnologyData _data, int _level, int _items, bool _locked)
	{
		this.data = _data;
		// Both values go through their properties: a level of 1 triggers IssueLearnTechnology, and
		// the items assignment, which comes after the level is set, may queue the level-up window.
		this.level = _level;
		this.itemsProduced = _items;
		this.locked = _locked;
	}

	public Technology(TechnologyData Data)
	{
		this.data = Data;
	}

	protected Technology()
	{
	}

	public bool locked = true;

	public bool isNew
	{
		get
		{
			// A technology counts as new when the player's level permits it but its level is still
			// 0, for example data level 3 at player level 5 before UpdateLockState runs.
			return data.level <= DataCore.Instance.level && level == 0;
		}
	}

	/// <summary>
	/// Technology level. Level 0 - locked, 1-only produce materila, 2-up 1 star,3-up two stars,4-up three star.
	/// </summary>
	public int level
	{
		get
		{
			return this.Level;
		}
		set
		{
			if (value == 1)	//if first time get tech, animation wiil play - attempt set flag for sold inventory enough space,
			{
				DataCore.Instance.IssueLearnTechnology(this);
			}
			this.Level = value;
		}
	}

	public bool Visible
	{
		get
		{
			if (DataCore.Instance.level >= data.level)
			{
				return true;
			}

			// Below the required level, a technology is still visible if its product follows one
			// in the same building whose technology is available, or, if it is the building's
			// first product, if the player is at most one level short.
			string idProduct = ProductData.ObjectByName(data.GetProductIdUsedByTech()).Name;
			BuildingData buildingData = null;
			foreach(var item in DataCore.Instance.buildData)
			{
				if( item.Value.Productions.Contains(idProduct) )
				{
					buildingData = item.Value;
					break;
				}
			}
			if (buildingData == null)
			{
				return false;
			}
			int indexPro = buildingData.Productions.IndexOf(idProduct);
			indexPro -= 1;
			if (indexPro < 0)
			{
				return DataCore.Instance.level >= data.level - 1;
			}
			return ProductData.ObjectByName(buildingData.Productions[indexPro]).TechAvailable();
		}
	}

	public int itemsProduced
	{
		get
		{
			return this.ItemsProduced;
		}
		set
		{
			this.ItemsProduced = value;
			// Missing thresholds are padded with 1 so that levelNeedItems[level - 1] stays in
			// range; level 3 with two entries, for example, gets one added.
			if (this.level - 1 >= this.data.levelNeedItems.Count)
			{
				ALNOMEX.Log.Warning("Technology " + data.name + " error : Not exist values ProductLevels in config ");
				while (this.level - 1 >= this.data.levelNeedItems.Count)
				{
					this.data.levelNeedItems.Add(1);
				}
			}

			// Level 0 and level 4 never queue the window.
			if (level > 0 && level < MAX_LEVEL && ItemsProduced >= data.levelNeedItems[level - 1])
			{
				WindowsController.EnqueueWindow(Prefabs.WndTechnologyNewLevel, this);
			}
		}
	}

	public void UpdateLockState(int playerLevel)
	{
		if (data.level <= playerLevel)
		{
			this.locked = false;
			// Unlocking keeps an existing level and raises 0 to 1, which fires the learn
			// notification; locking resets the level to 0.
			level = level > 0 ? level : 1;
		}
		else
		{
			this.locked = true;
			level = 0;
		}
	}

    public int RubiesReward()
	{
		// Math.Max maps level 0 to index 0, so levels 0 and 1 share the first reward.
		return data.levelRubyRewards[Math.Max(0, level - 1)];
	}

	public void GetRewardForNextLevel()
	{
		DataCore.AddRubies(RubiesReward());
		level++;
		Analytics.TechnologyLevelup(data.GetProductIdUsedByTech(), level);
		// Re-assigning the count runs the setter again, so the window is queued if the stored
		// count already meets the new level's threshold.
		itemsProduced = itemsProduced;
	}

    #region Save/Load
    public bool Save(BinaryWriter Writer)
	{
		Writer.Write(this.data.name);
		Writer.Write((short)this.level);
		Writer.Write(this.itemsProduced);
		Writer.Write(this.locked);
		Writer.Write(this.isNew);
		return true;
	}

	public static bool Load(BinaryReader Reader, out Technology res)
	{
		res = new Technology(TechnologyData.ObjectByName(Reader.ReadString()));
		// The read order must match Save exactly: name, short level, int count, locked, and then
		// isNew, which is read and ignored.
		res.level = Reader.ReadInt16();
		res.itemsProduced = Reader.ReadInt32();
		res.locked = Reader.ReadBoolean();
		Reader.ReadBoolean();
		return true;
	}

	public static Technology FromReader(IStateLoadContext context)
	{
		var reader = context.reader;
		string key = reader.ReadString();
		TechnologyData validData = TechnologyData.ObjectByName(key);

		short level = reader.ReadInt16();
		int itemsProduso = reader.ReadInt32();
		bool locked = reader.ReadBoolean();
		reader.ReadBoolean();

		// Every field is read before this check so the stream stays aligned even when the name is
		// unknown, in which case null is returned.
		if (validData != null)
		{
			return new Technology(validData, level, itemsProduso, locked);
		}

		return null;
	}
	#endregion

}
