/*
 * Keeps active quests in insertion order in a list, with a parallel dictionary for lookup by quest
 * name. Every mutating member updates both, so list order drives enumeration and searches, while
 * IsExists and GetQuest go to the dictionary. Helpers flatten tasks across quests and pick out
 * mini quests or quests by the type of their tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class QuestCollection : IList<IQuest>
{
	readonly List<IQuest> _List = new List<IQuest>();
	/// <summary>
	/// Holds one item per name: adding a second quest with the same name points the name at the
	/// newer one, and removing either of them drops the name.
	/// </summary>
	readonly Dictionary<string, IQuest> _Map = new Dictionary<string, IQuest>();
	
	public QuestCollection()
	{
	}

	public IEnumerable<IQuestTask> GetTasks()
	{
		foreach (IQuest quest in _List)
        {
        		foreach (IQuestTask task in quest.tasks)
        		{
        			yield return task;
        		}
        }
	}
	
	public IEnumerable<IQuestTask> GetTasksReversed()
	{
		// Walks quests last to first and, within each, tasks last to first: the exact reverse of
		// GetTasks.
		foreach (IQuest quest in _List.GetReversed())
        {
        		foreach (IQuestTask task in quest.tasks.GetReversed())
        		{
        			yield return task;
        		}
        }
	}
	
	public IEnumerable<IQuest> GetMiniQuests()
	{
		return _List.Where(quest => quest.isMiniQuest);
	}
	
	public int MiniQuestsCount()
	{
		return _List.Count(quest => quest.isMiniQuest);
	}
	
	public IQuest FindActiveQuestWithQuestBuild(string questBuildDataKey)
	{
		// Returns the first quest in list order that has a research task aimed at the given key,
		// or null.
		return _List.Find(quest => quest.tasks.Any(t => t.type == TaskData.eTaskType.researchPlace && t.destID == questBuildDataKey));
	}
	
	public IQuest FindTutorialHappyQuest()
	{
		return _List.Find(quest => {
			// Looks only at each quest's first task.
			return quest.tasks[0].type == TaskData.eTaskType.miniQuestReachAnyHappiness;
		});
	}
	
    public bool IsObjectUsedForArrowTarget(ITileBuilding target)
	{
        // Targets are compared by reference, because == on an interface type uses reference
        // equality.
        return this.Any(quest => quest.ArrowTarget == target);
	}
    	
	public bool IsExists(string name)
	{
		return _Map.ContainsKey(name);
	}
	
	public IQuest Find (Predicate<IQuest> match)
	{
		return _List.Find (match);
	}

	public bool Exists (Predicate<IQuest> match)
	{
		return _List.Exists (match);
	}
	
	public void Sort (Comparison<IQuest> comparison)
	{
		_List.Sort (comparison);
	}
	
	public int FindIndex (Predicate<IQuest> match)
	{
		return _List.FindIndex (match);
	}
		
	public List<IQuest> FindAll(Predicate<IQuest> match)
	{
		return _List.FindAll(match);
	}
	
	public IQuest GetQuest(string id)
	{
		// Returns null for an unknown id instead of throwing.
		if (_Map.ContainsKey(id))
		{
			return _Map[id];
		}
		return null;
	}

	#region IList<IQuest> implementation
	public int IndexOf (IQuest item)
	{
		return _List.IndexOf(item);
	}

	public void Insert (int index, IQuest item)
	{
 		_List.Insert(index, item);
		_Map[item.name] = item;
	}

	public void RemoveAt (int index)
	{
		// The name is read before the list removal, since afterwards the index points at another
		// item or past the end.
		_Map.Remove(_List[index].name);
		_List.RemoveAt(index);
	}

	public IQuest this [int index] {
		get {
			return _List[index];
		}
		set {
			// Replaces the list entry and moves the name map entry to the new item.
			_Map.Remove(_List[index].name);
			_List[index] = value;
			_Map[value.name] = value;
		}
	}
	#endregion

	#region IEnumerable implementation
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
	{
		return _List.GetEnumerator();
	}
	#endregion

	#region ICollection<IQuest> implementation
	public void Add (IQuest item)
	{
		_List.Add(item);
		_Map[item.name] = item;
	}

	public void Clear ()
	{
		_List.Clear();
		_Map.Clear();
	}

	public bool Contains (IQuest item)
	{
		// Searches the list by item, not the dictionary by name.
		return _List.Contains(item);
	}

	public void CopyTo (IQuest[] array, int arrayIndex)
	{
		_List.CopyTo(array, arrayIndex);
	}

	public int Count {
		get {
			return _List.Count;
		}
	}

	public bool IsReadOnly {
		get {
			return false;
		}
	}

	public bool Remove (IQuest item)
	{
		_Map.Remove(item.name);
		// Drops the name entry even when the item is not in the list.
		return _List.Remove(item);
	}
	#endregion

	#region IEnumerable<IQuest> implementation
	public System.Collections.Generic.IEnumerator<IQuest> GetEnumerator ()
	{
 		return ((System.Collections.Generic.IEnumerable<IQuest>)_List).GetEnumerator();
	}
	#endregion
}
