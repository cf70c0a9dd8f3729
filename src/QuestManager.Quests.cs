/*
 * Builds lookup tables from the quest definitions, decides which definitions may start, and runs
 * the live quest list: starting, updating, saving and loading quests, and firing events when they
 * change. Init_questChildrenNames and Init_questBuildLevels turn the definitions into a child
 * index and a per-building level table. GetQuestChildren, GetMustBeQuestBuildLevel and
 * FindQuestForQuestBuild read those tables. AddNewQuests and TryStartFriendsQuest send new quests
 * through StartQuest into the shared quests list, which Update, Save and the mini quest generators
 * walk. Load needs quest data loaded first, and its isOldQuestsLoading flag steers
 * MiniQuestGenerator.Create while old saves are read.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.IO;
using System.Linq;
using UnityEngine;

public partial class QuestManager
{
	/* Children Quests by Parent */
	void Init_questChildrenNames()
	{
		// Ordinal comparison keeps key matching exact and culture independent.
		questChildrens = new Dictionary<string, List<QuestData>>( StringComparer.Ordinal );
		// Each quest is listed under both its root and its alternateRoot, so GetQuestChildren
		// finds it from either parent. If the two names are equal, the quest appears twice in that
		// one list.
		foreach( QuestData quest in questDataList )
		{
			List<QuestData> children;
			if( !questChildrens.TryGetValue( quest.root, out children ) )
				questChildrens[quest.root] = children = new List<QuestData>();
			children.Add( quest );

			if( !questChildrens.TryGetValue( quest.alternateRoot, out children ) )
				questChildrens[quest.alternateRoot] = children = new List<QuestData>();
			children.Add( quest );
		}
	}

	/* Quests BuildLevels*/
	void Init_questBuildLevels()
	{
		// Each entry records which numbered level of a building a creator quest grants, counting
		// from 1 per building.
		questBuildLevels = new List<QuestBuildLevel>();

		//Find quest - creator of specific build
		Func<QuestData, string> findBuildNameIfQuestCreateIt = ( QuestData q ) =>
		{
			// The first researchPlace task decides the building. Every task name of the quest must
			// be a key in taskDatas.
			foreach( TaskData task in q.tasks.Select( ( name ) => taskDatas[name] ) )
				if( task.type == TaskData.eTaskType.researchPlace )
					return task.destID;
			return null;
		};

		//Find all build creator quests and it's depth
		List<KeyValuePair<QuestData, int>> unsortedQuestBuildLevels = new List<KeyValuePair<QuestData, int>>();
		foreach( QuestData quest in questDatas.Values )
		{
			string buildName = findBuildNameIfQuestCreateIt( quest );
			if( buildName != null )
			{
				// Depth is the number of root hops up to a quest with an empty root. For example,
				// C with root B, and B with root A, where A has no root, gives C a depth of 2.
				// Every root name on the way must be a key in questDatas.
				int depth = 0;
				string rootName = quest.root;
				while( !string.IsNullOrEmpty( rootName ) )
				{
					rootName = questDatas[rootName].root;
					depth++;
				}

				unsortedQuestBuildLevels.Add( new KeyValuePair<QuestData, int>( quest, depth ) );
			}
		}

		//Sort by level and by depth
		unsortedQuestBuildLevels.Sort( ( a, b ) =>
		{
			if( a.Key.level < b.Key.level ) return -1;
			else if( a.Key.level > b.Key.level ) return 1;

			if( a.Value < b.Value ) return -1;
			else if( a.Value > b.Value ) return 1;

			return 0;
		} );

		//Calculate right build level depending on unsortedQuestBuildLevels sort order
		Dictionary<string, int> buildMaxLevels = new Dictionary<string, int>( StringComparer.Ordinal );
		foreach( KeyValuePair<QuestData, int> unbuildLevel in unsortedQuestBuildLevels )
		{
			// A per-building counter is used: TryGetValue leaves 0 for an unseen building, so its
			// first quest gets 1. For example, two quests creating the same building, at quest
			// levels 3 and 5, get building levels 1 and 2.
			string buildName = findBuildNameIfQuestCreateIt( unbuildLevel.Key );

			int buildMaxLevel;
			buildMaxLevels.TryGetValue( buildName, out buildMaxLevel );
			buildMaxLevel++;
			buildMaxLevels[buildName] = buildMaxLevel;

			questBuildLevels.Add( new QuestBuildLevel() { quest = unbuildLevel.Key.name, build = buildName, level = buildMaxLevel } );
		}
	}

	void InitSecretLabAdditionalData()
	{
	}

	/// <summary>
	/// Walks the definitions in array order, calls action for each one CanRun accepts, and returns
	/// how many were accepted. Running quests plus accepted ones stop at 51: with 49 quests
	/// running, at most 2 are accepted.
	/// </summary>
	protected int ForEachCurrentQuest( Action<QuestData> action )
	{
		int count = 0;
		for( int i = 0; i < questDataList.Length; ++i )
		{
			QuestData questData = questDataList[i];

			if( this.quests.Count + count >= 51 )
			{
				break;
			}

			// skip unavailable at current game status
			if( !questData.CanRun( this ) )
			{
				continue;
			}

			count++;

			action.Fire( questData );
		}
		return count;
	}

	public int GetCurrentQuestsCount()
	{
		// Passes no action and uses only the count.
		int count = ForEachCurrentQuest( null );

		return count;
	}

	public List<QuestData> GetCurrentQuests()
	{
		List<QuestData> result = new List<QuestData>();

		ForEachCurrentQuest( result.Add );

		return result;
	}

	/// <summary>
	/// Starts every quest that GetCurrentQuests accepts and returns how many started. A hidden
	/// social quest is first given the chance to become visible again.
	/// </summary>
	public int AddNewQuests()
	{
		TryRestartSocialQuest();

		List<QuestData> newQuestDatas = GetCurrentQuests();
		if( newQuestDatas.Count > 0 )
		{
			List<IQuest> newQuests = new List<IQuest>( newQuestDatas.Count );
			foreach( QuestData questData in newQuestDatas )
			{
				ALNOMEX.Log.Trace( "Quest started: {0} - {1} - {2}\n", questData.name, questData.localizedName, questData.localizedDescription );

				BaseQuest quest;
				// Secret lab definitions get a SecretLabQuest, and all others get a MainQuest.
				if( questData.isSecretLabQuest )
				{
					quest = new SecretLabQuest( this, questData );
				}
				else
				{
					quest = new MainQuest( this, questData );
				}

				// The per-quest event is suppressed so that listeners get one QuestsAdded call
				// with the whole batch below.
				StartQuest( quest, false );
				newQuests.Add( quest );
			}
			// Sorts the live list by name in descending order, because the comparison has y and x
			// swapped.
			quests.Sort( ( x, y ) => y.name.CompareTo( x.name ) );

			QuestsAdded.Fire( newQuests );
		}
		return newQuestDatas.Count;
	}

	public IList<QuestData> GetQuestChildren( string name )
	{
		// Returns null, not an empty list, when no quest names this parent.
		List<QuestData> result;
		questChildrens.TryGetValue( name, out result );
		return result;
	}

	public bool IsFriendsQuest( string name )
	{
		// Throws if name or its first task is not a known key. A quest with no tasks is never a
		// friends quest.
		return questDatas[name].tasks.Count > 0 && taskDatas[questDatas[name].tasks[0]].type == TaskData.eTaskType.helpFriends;
	}

	public void TryStartFriendsQuest()
	{
		// The ContainsKey checks skip completed names that no longer have a definition or task.
		bool hadFriendQuest = completeQuests.Any(
			( q ) => questDatas.ContainsKey( q ) && questDatas[q].tasks.Count > 0 && taskDatas.ContainsKey( questDatas[q].tasks[0] ) && taskDatas[questDatas[q].tasks[0]].type == TaskData.eTaskType.helpFriends );
		if( hadFriendQuest ) // skip friends quest if we had them once
			return;

		// skip if friend quest not ready yet
		if( quests.Any( ( q ) => ( q.tasks.Count > 0 && q.tasks[0].type == TaskData.eTaskType.helpFriends ) ) )
			return;

		// trigger if we have broken production building
		bool hasBrokenProduction = false;
		foreach( TileBuilding building in Render.Getlayer_Buildings().AllTiles )
		{
			// Only a production building whose active breakdown cannot be fixed by the usual means
			// counts.
			if( building.BuildType == BuildingTypeEnum.PRODUCTION && building.ActiveBreakdown != null && !building.ActiveBreakdown.CanFixBrokenProduction )
			{
				hasBrokenProduction = true;
				break;
			}
		}
		if( !hasBrokenProduction )
			return;

		// Takes the first friends-help definition, in questDatas.Values order, whose task count is
		// below MAX_AUTOQUEST_COUNT.
		QuestData friendsQuestData = questDatas.Values.FirstOrDefault( ( QuestData qd ) =>
		{
			return qd.tasks.Count > 0 && taskDatas.ContainsKey( qd.tasks[0] ) && taskDatas[qd.tasks[0]].type == TaskData.eTaskType.helpFriends
				&& taskDatas[qd.tasks[0]].count < MAX_AUTOQUEST_COUNT;
		} );
		if( friendsQuestData != null)
		{
			// Goes straight to StartQuest without CanRun, because the checks above replace it
			// here.
			QuestManager.MainQuest quest = new QuestManager.MainQuest( this, friendsQuestData );
			this.StartQuest( quest, false );
			QuestsAdded.Fire( new List<IQuest>() { quest } );
		}
		else
		{
			ALNOMEX.Log.Error( "Friends help quest not found!" );
		}
	}

	public void Update( float DeltaTime, bool bAferPause = false )
	{
		// Walks the live quests from the back through GetReversed.
		foreach( BaseQuest quest in quests.GetReversed() )
		{
			quest.Update( DeltaTime, bAferPause );
		}
	}

	public GameProgress gameProgress
	{
		get
		{
			// Created on first access and then reused.
			if( mGameProgress == null )
				mGameProgress = new GameProgress( this );
			return mGameProgress;
		}
	}

	/// <summary>
	/// Writes a text report of all quests and then an XP table. Only quests with earnExp above 0
	/// are grouped, by levelEnd, and maxLevel is the highest levelEnd among them.
	/// </summary>
	public void PrintItemIds( StringBuilder result )
	{
		Dictionary<int, List<QuestData>> byMaxLevel = new Dictionary<int, List<QuestData>>();

		result.AppendLine( "Quests." );
		int maxLevel = 0;
		foreach( var quest in questDatas )
		{
			result.AppendFormat( "\t{0,-25}: {1,-25} Level:{2,4} LevelEnd:{3,4} XP:{4,3}", quest.Key, quest.Value.localizedName, quest.Value.level, quest.Value.levelEnd, quest.Value.earnExp );
			result.AppendLine();

			if( quest.Value.earnExp > 0 )
			{
				var data = quest.Value;
				var maxQuestLevel = data.levelEnd;
				maxLevel = Math.Max( maxQuestLevel, maxLevel );
				List<QuestData> byQuest;
				if( !byMaxLevel.TryGetValue( maxQuestLevel, out byQuest ) )
				{
					byQuest = new List<QuestData>();
					byMaxLevel[maxQuestLevel] = byQuest;
				}
				byQuest.Add( data );
			}
		}

		result.AppendLine();
		result.AppendFormat( "Max level: {0}\n\n", maxLevel );
		int maxLevelFinal = maxLevel + 1;

		int totalExpWas = 0;
		// Covers levels 1 to maxLevel. If no quest earns XP, maxLevel stays 0 and the table is
		// empty.
		for( int level = 1; level != maxLevelFinal; level++ )
		{
			List<QuestData> questByLevel;
			if( !byMaxLevel.TryGetValue( level, out questByLevel ) )
			{
				result.AppendFormat( "Level {0}: NO QUEST INFO!\n", level );
				continue;
			}

			var expFromQuests = questByLevel.Sum( x => x.earnExp );
			var questNames = string.Join( ", ", questByLevel.ConvertAll( x => string.Format( "{0,6}", x.name ) ).ToArray() );

			// Prints the XP range each level spans. For example, level 1 quests earning 30 and 20
			// give 0..50, and a level 2 quest earning 40 then gives 50..90. Levels without quests
			// print a notice and leave the running total as it is.
			result.AppendFormat( "Level {0,2}: [{1,5}] XP {2,6}..{3,-7} :{4}\n", level, expFromQuests, totalExpWas, totalExpWas + expFromQuests, questNames );
			totalExpWas += expFromQuests;
		}

		result.AppendLine();
		result.AppendLine();
	}

	public void CheckLocalizedStrings()
	{
	}

	public void UncompleteHolidayQuests()
	{
		// Takes the names of holiday quests out of completeQuests.
		foreach( QuestData qd in questDatas.Values.Where( q => q.isHoliday ) )
			completeQuests.Remove( qd.name );
	}


	//private

	public bool isLoaded { get; private set; }

	/// <summary>
	/// Adds the quest to the live list before Start, so it is already in quests while starting.
	/// Callers that fire their own batched QuestsAdded pass issueEvent as false.
	/// </summary>
	private void StartQuest( BaseQuest quest, bool issueEvent = true )
	{
		quests.Add( quest );

		quest.Start();          // make quest running 
		quest.UpdateProgress(); // complete the quest that were completed without tracking

		// Production subquests and other non-mini quests go to separate analytics calls, and mini
		// quests send none.
		if( quest.isProductionSubQuest )
		{
			Analytics.QuestCreateProductionSubQuest( quest );
		}
		else if( !quest.isMiniQuest )
		{
			Analytics.QuestCreate( quest );
		}

		if( issueEvent )
		{
			QuestsAdded.Fire( new IQuest[] { quest } );
		}
	}

	/// <summary>
	/// Looks for the first running quest that has exactly one task of a join-group, social-group or
	/// friends-help type, is hidden, and has a negative timer. It shows that quest again with a
	/// fresh timer, if its definition still exists and CanRun allows it.
	/// </summary>
	private void TryRestartSocialQuest()
	{
		BaseQuest socialQuest = quests.Find( ( q ) => q.tasks.Count == 1
			&& ( q.tasks[0].type == TaskData.eTaskType.joinToGroup || q.tasks[0].type == TaskData.eTaskType.joinToSocialGroup || q.tasks[0].type == TaskData.eTaskType.helpFriends )
			&& !q.visible && q.curTimer < 0 ) as BaseQuest;
		if( socialQuest != null && questDatas.ContainsKey( socialQuest.name ) && questDatas[socialQuest.name].CanRun( this ) )
		{
			socialQuest.curTimer = socialQuest.timer;
			socialQuest.visible = true;
		}
	}

	/// <summary>
	/// Used only for saves with a format below 18. The saved mini flag chooses CancelableQuest or
	/// MainQuest, and null is returned when Load reports failure.
	/// </summary>
	private IQuest LoadOldQuest( SaveContext saveCtx )
	{
		IOldQuestLoadable quest;
		if( saveCtx.isMiniQuest )
		{
			quest = new CancelableQuest( this, null );
		}
		else
		{
			quest = new MainQuest( this, null );
		}
		return quest.Load( saveCtx ) ? quest as IQuest : null;
	}

	private bool IsQuestNeedRemove( IQuest quest )
	{
		// On WebGL, watch-video-ad mini quests are dropped while loading.
		return GameInfo.isWebGL && quest.tasks.Count > 0 && quest.tasks[0].type == TaskData.eTaskType.miniQuestWatchVideoAD;
	}

	/// <summary>
	/// Reads what Save writes: a fence, a quest count and the quests, then a fence, a count and the
	/// completed names. The auto quest counter comes from DataVault instead.
	/// </summary>
	public void Load( IStateLoadContext context )
	{
		if( questDatas == null )
			throw new InvalidOperationException( "LoadData need to be called first" );

		autoQuestGenerateCounter = DataVault.GetInt32( "autoQuestGen", 0 );

		context.reader.ReadFence();
		int count = context.reader.ReadInt32();
		// Older formats keep no kind byte. While they load, isOldQuestsLoading is true, which
		// makes MiniQuestGenerator.Create return the obsolete reach-and-sell generator.
		if( (int)context.format < 18 )
		{
			isOldQuestsLoading = true;
			for( int i = 0; i < count; ++i )
			{
				SaveContext saveCtx = new SaveContext();
				saveCtx.Load( context );
				IQuest quest = LoadOldQuest( saveCtx );
				if( quest != null )
				{
					quests.Add( quest );
					( (BaseQuest)quest ).UpdateProgress();
				}
			}
			isOldQuestsLoading = false;
		}
		else
		{
			for( int i = 0; i < count; ++i )
			{
				// The kind byte picks the class to build. An unknown kind throws, which ends the
				// load before isLoaded is set.
				QuestKind kind = (QuestKind)context.reader.ReadByte();
				BaseQuest quest;
				switch( kind )
				{
					case QuestKind.Main:
						quest = new MainQuest( this, null );
						quest.Load( context );
						break;
					case QuestKind.SecretLab:
						quest = new SecretLabQuest( this, null );
						quest.Load( context );
						break;
					case QuestKind.SubQuest:
						quest = new SubQuest( this, null );
						quest.Load( context );
						break;
					case QuestKind.Cancelable:
						quest = new CancelableQuest( this, null );
						quest.Load( context );
						// An expired cancelable quest, one with a timer whose current timer has
						// run down to 0 or below, is logged and not restored.
						if( quest.timer > 0 && quest.curTimer <= 0 )
						{
							string taskType = quest.tasks.Count > 0 ? quest.tasks[0].type.ToString() : "unknown";
							ALNOMEX.Log.Trace( "Expaired miniquest " + quest.name + " IGNORED on loading. type - " + taskType );
							quest = null;
						}
						break;
					default:
						throw new Exception( "Unsupported QuestKind " + kind );
				}

				if( quest != null && !quest.failedDuringLoad )
				{
					if( !IsQuestNeedRemove( quest ) )
					{
						quests.Add( quest );
						quest.UpdateProgress();
					}
					else
					{
						ALNOMEX.Log.Trace( "[QuestManager] Load: quest was removed: " + quest.name );
					}
				}
			}
		}

		context.reader.ReadFence();
		count = context.reader.ReadInt32();
		for( int i = 0; i < count; ++i )
		{
			string name = context.reader.ReadString();
			// Names are appended to completeQuests without clearing it first.
			completeQuests.Add( name );
		}

		isLoaded = true;
	}

	/// <summary>
	/// Writes only the layout of Load's format-18-and-later branch, with a kind byte before each
	/// quest. Every live quest must be a BaseQuest.
	/// </summary>
	public void Save( BinaryWriter writer )
	{
		writer.WriteFence();
		writer.Write( quests.Count );
		for( int i = 0; i < quests.Count; ++i )
		{
			BaseQuest quest = (BaseQuest)quests[i];
			writer.Write( (byte)quest.kind );
			quest.Save( writer );
		}

		writer.WriteFence();
		writer.Write( completeQuests.Count );
		for( int i = 0; i < completeQuests.Count; ++i )
		{
			writer.Write( completeQuests[i] );
		}
	}

	public void UpdateQuestsProgress()
	{
		// Walking from the end keeps the remaining indices valid if a quest leaves the list during
		// its update.
		for( int i = quests.Count - 1; i >= 0; --i )
		{
			IQuest quest = quests[i];
			( (BaseQuest)quest ).UpdateProgress();
		}
	}

	private void IssueQuestStateChanged( IQuest quest, eState prevState )
	{
		QuestStateChanged.Fire( quest, prevState );
	}

	private void IssueQuestVisibiltyChanged( IQuest quest )
	{
		QuestVisibiltyChanged.Fire( quest );
	}

	private void IssueQuestTaskComplete( IQuestTask task )
	{
		// Analytics skips mini quests, but listeners are told about every task.
		if( !task.quest.isMiniQuest )
		{
			Analytics.QuestCompleteTask( task.quest.name, task.name );
		}
		QuestTaskComplete.Fire( task );
	}

	private void IssueQuestComplete( IQuest quest )
	{
		QuestComplete.Fire( quest );
	}

	private void RemoveQuest( BaseQuest quest )
	{
		// The event fires only when the quest was actually in the list.
		if( quests.Remove( quest ) )
		{
			QuestRemoved.Fire( quest );
		}
	}

	private void IssueCancellableStatusChanged( ICancelableQuest quest )
	{
		CancellableStatusChanged.Fire( quest );
	}

	/// <summary>
	/// Increments the counter and stores it right away under the key that Load reads. For example,
	/// a counter of 7 returns 8 and stores 8.
	/// </summary>
	private int NextAutoQuestId()
	{
		autoQuestGenerateCounter++;
		DataVault.SetValue( "autoQuestGen", autoQuestGenerateCounter );
		return autoQuestGenerateCounter;
	}

	/// <summary>
	/// True when a live quest has a researchPlace task aimed at this building key. By default,
	/// quests whose names are in completeQuests are ignored.
	/// </summary>
	public bool IsQuestForQuestBuildingExists( string questBuildDataKey, bool bExcludeCompleted = true )
	{
		return quests.Any( quest =>
			quest.tasks.Any( t => t.type == TaskData.eTaskType.researchPlace && t.destID == questBuildDataKey )
			&& ( !bExcludeCompleted || !completeQuests.Contains( quest.name ) ) );
	}

	public void SanityCheck()
	{
		foreach( IQuestTask task in quests.GetTasksReversed() )
		{
			( (QuestTaskSpecial)task.special ).ValidateDestination();
		}
	}

	public void RemoveHappyTutorialQuest()
	{
		IQuest quest = quests.FindTutorialHappyQuest();
		if( quest != null )
		{
			( (BaseQuest)quest ).Destroy();
		}
	}

	public bool CheckQuestForAllStarted()
	{
		// True when no unfinished task reports a negative time left. It is also true with no
		// quests at all.
		return !quests.GetTasks().Any( task => task.progress < task.count && task.CheckForStartedReturnTimeLeft() < 0f );
	}

	/// <summary>
	/// Gives the building level that quest progress has reached: the highest level granted by
	/// completed creator quests, or a running creator quest's level minus one. For example, with
	/// levels 1 to 3 granted by q1 to q3, q1 and q2 done and q3 running, the result is max(2, 3-1)
	/// = 2. It returns 0 when no creator quest is done or running.
	/// </summary>
	public int GetMustBeQuestBuildLevel( string buildName )
	{
		if( buildName == "b2" && completeQuests.Contains( "l10q2-S" ) )
			return 2;

		int level = 0;
		foreach( QuestBuildLevel buildLevel in questBuildLevels.Where( qbl => qbl.build == buildName && completeQuests.Contains( qbl.quest ) ) )
		{
			level = Mathf.Max( level, buildLevel.level );
		}

		foreach( QuestBuildLevel buildLevel in questBuildLevels.Where( qbl => qbl.build == buildName && quests.Any( q => q.name == qbl.quest ) ) )
		{
			level = Mathf.Max( level, buildLevel.level - 1 );
		}

		return level;
	}

	public IQuest FindQuestForQuestBuild( string buildName )
	{
		// Returns the first live quest that questBuildLevels lists as a creator of this building,
		// or null.
		return quests.Find( q => questBuildLevels.Any( qbl => qbl.quest == q.name && qbl.build == buildName ) );
	}

	public class AutoQuestData : IInfo
	{
		/// <summary>
		/// Built lazily on first use. The predicate accepts names whose text before the first
		/// underscore is an eTaskType name with the miniQuest prefix removed. For example, the type
		/// miniQuestCollectFlower gives CollectFlower, so CollectFlower_12 matches and
		/// CollectFlower without an underscore does not. Null or empty names are rejected.
		/// </summary>
		public static Predicate<string> nameMatch
		{
			get
			{
				if ( _nameMatch == null )
				{
					var names = new HashSet<string>();
					foreach( object value in Enum.GetValues( typeof( TaskData.eTaskType ) ) )
					{
						var name = value.ToString();
						if ( name.StartsWith( MINI_TASK_PREFIX ) )
							names.Add( name.Substring( MINI_TASK_PREFIX.Length ) );
					}
					_nameMatch = name => {
						if ( string.IsNullOrEmpty( name ) )
							return false;
						var index = name.IndexOf( '_' );
						if ( index < 0 )
							return false;
						return names.Contains( name.Substring( 0, index ) );
					};
				}
				return _nameMatch;
			}
		}
		
		public QuestData questData;
		public List<TaskData> taskDatas;

		public string miniQuestName;
		
		const string MINI_TASK_PREFIX = "miniQuest";
		static Predicate<string> _nameMatch;

		public AutoQuestData()
		{
		}
		
		/// <summary>
		/// Wraps a single task in a list and calls the list overload.
		/// </summary>
		public static AutoQuestData GenerateMiniQuest( QuestManager manager, TaskData task, string image, string cImage, int earnGameMoney, int timer, MiniQuestData miniQuest )
		{
			return GenerateMiniQuest( manager, new List<TaskData>() { task }, image, cImage, earnGameMoney, timer, miniQuest );
		}

		/// <summary>
		/// Builds a mini quest definition. tasks must not be empty and miniQuest must not be null.
		/// Its name is the first task name with the prefix removed, an underscore, and a new auto
		/// quest id. Without a manager the id is 0 and the counter is left unchanged.
		/// </summary>
		public static AutoQuestData GenerateMiniQuest( QuestManager manager, List<TaskData> tasks, string image, string cImage, int earnGameMoney, int timer, MiniQuestData miniQuest )
		{
			QuestData questData = new QuestData();
			questData.tasks = new List<string>( tasks.Select( t => t.name ) );
			int autoQuestId = manager != null ? manager.NextAutoQuestId() : 0;
			questData.name = questData.tasks[0].Replace( MINI_TASK_PREFIX, string.Empty ) + "_" + autoQuestId;
			questData.questType = QuestData.eQuestType.MINI_QUEST;
			questData.image = image;
			questData.characterImage = cImage;
			questData.earnGameMoney = earnGameMoney;
			questData.holidayMoney = miniQuest.holidayMoney;
			questData.timer = timer;

			// The full DateTime range keeps the generated quest from ever being limited by dates.
			questData.dateStart = DateTime.MinValue;
			questData.dateEnd = DateTime.MaxValue;

			// For video ad quests, the reward comes from the bonus object of videoAdPrizeJson. A
			// resource type uses value as the item and no subtype, and any other type uses type as
			// the item and value as the subtype.
			if( tasks[0].type == TaskData.eTaskType.miniQuestWatchVideoAD && DataCore.questCore.videoAdPrizeJson != null )
			{
				IDictionary<string, object> jsonReward = DataCore.questCore.videoAdPrizeJson["bonus"] as Dictionary<string, object>;
				int rewardCount = int.Parse( jsonReward["count"].ToString() );
				string rewardItemType = jsonReward["value"].ToString();
				string rewardType = jsonReward["type"].ToString();

				RewardItem reward;
				if( rewardType == "resource" )
					reward = new RewardItem( rewardItemType, null, rewardCount );
				else
					reward = new RewardItem( rewardType, rewardItemType, rewardCount );

				questData.reward = reward;
			}

			questData.FixReward();

			return new AutoQuestData
			{
				questData = questData,
				taskDatas = tasks,
				miniQuestName = miniQuest.name
			};
		}

		/// <summary>
		/// Stores the quest under the quest child, then the task count, then each task under a
		/// child of t named by its index, then the mini quest name.
		/// </summary>
		public void Store( IInfoStorage storage )
		{
			questData.Store( storage.CreateChild( "quest" ) );

			storage.SetNotDefaultValue( "count", taskDatas.Count );
			if( taskDatas.Count > 0 )
			{
				var taskStorage = storage.CreateChild( "t" );
				for( int i = 0; i < taskDatas.Count; ++i )
				{
					taskDatas[i].Store( taskStorage.CreateChild( i.ToString() ) );
				}
			}

			storage.SetNotDefaultValue( "miniName", miniQuestName );
		}

		/// <summary>
		/// Reverses Store. Missing keys fall back to 0 and null. With a count of 0, taskDatas is
		/// left as it was.
		/// </summary>
		public void Restore( IInfoStorage storage )
		{
			questData = new QuestData( storage.GetChild( "quest", true ) );

			int count = storage.GetInt32( "count", 0 );
			if( count > 0 )
			{
				var taskStorage = storage.GetChild( "t", true );
				taskDatas = new List<TaskData>( count );
				for( int i = 0; i < count; ++i )
				{
					var info = new TaskData();
					info.Restore( taskStorage.GetChild( i.ToString(), true ) );
					taskDatas.Add( info );
				}
			}

			miniQuestName = storage.GetString( "miniName", null );
		}
	}

	public class AutoQuestDataList : List<AutoQuestData>
	{
		public AutoQuestDataList()
		{
		}
		
		public AutoQuestDataList( AutoQuestData item ) : base( 1 )
		{
			Add( item );
		}
		
		public AutoQuestDataList( IEnumerable<AutoQuestData> items ) : base( items )
		{
		}
		
		/// <summary>
		/// Stores the count and then each item under a child named by its index, and Restore reads
		/// them back the same way.
		/// </summary>
		public void Store( IInfoStorage storage )
		{
			storage.SetNotDefaultValue( "count", this.Count );
			for ( int i = 0; i < this.Count; ++i )
				this[i].Store( storage.CreateChild( i.ToString() ) );
		}
		
		/// <summary>
		/// Appends the restored items to whatever the list already holds.
		/// </summary>
		public void Restore( IInfoStorage storage )
		{
			var count = storage.GetInt32( "count", 0 );
			for ( int i = 0; i < count; ++i )
			{
				var quest = new AutoQuestData();
				quest.Restore( storage.GetChild( i.ToString(), true ) );
				this.Add( quest );
			}
		}
	}

	abstract partial class MiniQuestGenerator
	{
		/// <summary>
		/// Ticks added since the last trigger roll. TryTriggerMiniQuest turns them into a chance
		/// and resets them.
		/// </summary>
		int accumulatedTicks;
		
		protected MiniQuestGenerator( QuestManager manager )
		{
			this.manager = manager;
		}
		
		public QuestManager manager
		{
			get;
			private set;
		}

		public abstract TaskData.eTaskType taskType{ get; }
		
		public abstract float dropFactor{ get; }
		
		public virtual int priority
		{
			get{ return 0; }
		}
		
		public virtual int maxCount
		{
			get{ return 1; }
		}

		public abstract AutoQuestData Generate();
		
		public AutoQuestData Generate( int ticks )
		{
			AddTicks( ticks );
			return Generate();
		}
		
		public void AddTicks( int ticks )
		{
			this.accumulatedTicks += ticks;
		}
		
		/// <summary>
		/// Maps a mini quest task type to its generator and throws for types that have none.
		/// Reach-and-sell uses the obsolete generator while Load is reading an old-format save.
		/// </summary>
		public static MiniQuestGenerator Create( QuestManager manager, TaskData.eTaskType taskType )
		{
			switch ( taskType )
			{
				case TaskData.eTaskType.miniQuestReachAndSellProduct:
					if ( manager.isOldQuestsLoading )
						return new ReachAndSellProductObsolete( manager );
					return new ReachAndSellProductN( manager );
				case TaskData.eTaskType.miniQuestCollectFlower:
					return new CollectFlower( manager );
				case TaskData.eTaskType.miniQuestDestroyGarbage:
					return new DestroyGarbage( manager );
				case TaskData.eTaskType.miniQuestUpgradeHouse:
					return new UpgradeHouse( manager );
				case TaskData.eTaskType.miniQuestClickToComplete:
					return new ClickToComplete( manager );
				case TaskData.eTaskType.miniQuestMakeProfitFromBusiness:
					return new MakeProfitFromBusiness( manager );
				case TaskData.eTaskType.miniQuestReachMaxHappiness:
					return new ReachMaxHappiness( manager );
				case TaskData.eTaskType.miniQuestReachAnyHappiness:
					return new ReachAnyHappiness( manager );
				case TaskData.eTaskType.miniQuestUseUnusedProduction:
					return new UseUnusedProductionObsolete( manager );
				case TaskData.eTaskType.miniQuestEcoBeauty:
					return new EcoBeauty( manager );
				case TaskData.eTaskType.miniQuestEcoProgress:
					return new EcoProgress( manager );
				case TaskData.eTaskType.miniQuestEcoPerfect:
					return new EcoPerfect( manager );
				case TaskData.eTaskType.miniQuestEcoCleanup:
					return new EcoCleanup( manager );
				case TaskData.eTaskType.miniQuestEcoDisaster:
					return new EcoDisaster( manager );
				case TaskData.eTaskType.miniQuestWatchVideoAD:
					return new WatchVideoAd( manager );
				default:
					throw new InvalidCastException( "MiniQuestGenerator is not implemented for " + taskType );
			}
		}

		/// <summary>
		/// Checks only the first task of each live mini quest against the type and the destination
		/// predicate.
		/// </summary>
		protected bool IsMiniQuestExist( TaskData.eTaskType taskType, Predicate<string> destBuildingIdCheck )
		{
			return manager.quests.Any( quest =>
			{
				return quest.isMiniQuest && quest.tasks[0].type == taskType && destBuildingIdCheck( quest.tasks[0].destID );
			} );
		}

		/// <summary>
		/// Counts live mini quests of this generator's type that CanBeRegen does not mark as ready
		/// to regenerate, to compare with maxCount.
		/// </summary>
		protected int ActiveMiniQuestCount()
		{
			return manager.quests.Count( quest =>
			{
				return quest.isMiniQuest &&
					quest.tasks[0].type == taskType &&
					!quest.CanBeRegen();
			} );
		}

		/// <summary>
		/// The chance that at least one of the accumulated ticks would have fired, each firing with
		/// probability dropFactor. For example, a dropFactor of 0.1 over 3 ticks gives 1 - 0.9^3 =
		/// 0.271. Ticks are reset whatever the result.
		/// </summary>
		protected bool TryTriggerMiniQuest()
		{
			float previousTriggerChance = 1 - Mathf.Pow( 1 - dropFactor, accumulatedTicks );
			accumulatedTicks = 0;
			float rand = UnityEngine.Random.value;
			bool quantitySuits = rand <= previousTriggerChance;
			int currentCount = ActiveMiniQuestCount();
			return currentCount < maxCount && quantitySuits;
		}

		/// <summary>
		/// Finds the mini quest definition for this type and destination that is active now in UTC
		/// and within the player's level range. It returns null when none exists, and otherwise
		/// builds the quest data from it. onLog is optional and receives the outcome.
		/// </summary>
		protected AutoQuestData GenerateMiniQuest( QuestManager manager, string destId, int destCount, int timer, int profit, Action<string> onLog = null )
		{
			MiniQuestData miniQuestData = manager.ObjectByType( taskType, destId, string.Empty, mqd => DateTime.UtcNow >= mqd.dateStart && DateTime.UtcNow <= mqd.dateEnd && mqd.level <= DataCore.Instance.level && DataCore.Instance.level <= mqd.levelEnd );
			if ( miniQuestData == null )
			{
				onLog.Fire( "Cannot retrieve QuestData" );
				return null;
			}
			var result = QuestManager.GenerateMiniQuestData( manager, miniQuestData, destId, destCount, timer, profit );
			onLog.Fire( "Ok" );
			return result;
		}

		public partial class ReachAndSellProductObsolete : MiniQuestGenerator
		{
			public ReachAndSellProductObsolete( QuestManager manager ) : base( manager )
			{
			}

			public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestReachAndSellProduct; } }
			/// <summary>
			/// The drop chance comes from DataCore's aqSellDropFactor.
			/// </summary>
			public override float dropFactor { get { return DataCore.Instance.aqSellDropFactor; } }
		}
	}
}
