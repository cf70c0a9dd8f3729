/*
 * Holds the game's tutorials, here one gems tutorial, and saves their state as one JSON object
 * with a sub-object per tutorial name. UI code invokes the Action hooks, which the tutorials
 * subscribe to when they are built. GemsTutorial also reacts to level, gem-availability and quest
 * events, moves through its ordered Tasks steps and places guide arrows on the windows it is told
 * about.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


#endregion

public class Tutorials
{
	#region Fields

	private readonly BaseTutorial[] _tutorials;

	#endregion

	#region Constructors

	public Tutorials()
	{
		_tutorials = new BaseTutorial[]
		{
			new GemsTutorial(this)
		};
	}

	#endregion

	#region Properties

	/// <summary>
	/// Only the nested tutorials can assign these, through += in their constructors; other code can
	/// only read and invoke them.
	/// </summary>
	public Action<GUIWndTaskInfo> WndTaskInfoShown { get; private set; }
	public Action<GUIWndProcessing> WndProcessingShown { get; private set; }
	public Action<GUIWndProcessing, int> WndProcessingProductSelected { get; private set; }
	public Action<GemsPanelSlot> GemsPanelSlotClicked { get; private set; }

	#endregion

	#region Methods

	public void Load(string jsonString)
	{
		var json = (Dictionary<string, object>) MiniJSON.Json.Deserialize(jsonString);
		// A tutorial whose name is absent from the JSON keeps its current state instead of being
		// reset.
		foreach (var tutor in _tutorials) {
			object tutJsonObj;
			if (json.TryGetValue(tutor.name, out tutJsonObj))
				tutor.Load((Dictionary<string, object>) tutJsonObj);
		}
	}

	public string Save()
	{
		var json = new Dictionary<string, object>();
		foreach (var tutor in _tutorials) {
			var tutJson = new Dictionary<string, object>();
			tutor.Save(tutJson);
			// Each tutorial writes into its own dictionary, so keys such as activity cannot clash
			// between tutorials.
			json[tutor.name] = tutJson;
		}
		return MiniJSON.Json.Serialize(json);
	}

	public T GetTutor<T>() where T : BaseTutorial
	{
		// Returns the first tutorial assignable to T, or null when none matches.
		for (var i = 0; i < _tutorials.Length; i++) {
			var o = _tutorials[i] as T;
			if (o != null)
				return o;
		}
		return null;
	}

	public IEnumerable<string> GetQuestNames()
	{
		foreach(var tutor in _tutorials)
			foreach (var name in tutor.GetQuestNames())
				yield return name;
	}

	#endregion

	public abstract class BaseTutorial
	{
		#region Properties

		public abstract string name { get; }
		public ActivityStates activityState { get; protected set; }

		#endregion

		#region Methods

		public virtual void Load(Dictionary<string, object> json)
		{
			// NotStarted is passed to TryToEnum as the fallback value.
			activityState = TryGetEnum(json, "activity", ActivityStates.NotStarted);
		}

		public virtual void Save(Dictionary<string, object> json)
		{
			json["activity"] = activityState.ToString();
		}

		public virtual IEnumerable<string> GetQuestNames()
		{
			// Tutorials.GetQuestNames enumerates this result, so a tutorial kept in the list
			// overrides it with a non-null sequence, as GemsTutorial does.
			return null;
		}

		protected T TryGetEnum<T>(Dictionary<string, object> from, string name, T defValue) where T : struct, IFormattable, IComparable
		{
			string strEnum;
			from.TryGetStringValue(name, out strEnum);
			return strEnum.TryToEnum(defValue);
		}

		#endregion
	}

	public class GemsTutorial : BaseTutorial
	{
		public const string PRODUCTION_QUEST = "l9gem1";
		public const string RESERCH_QUEST = "l9gem2";

		/// <summary>
		/// Steps are compared with &lt;, &lt;= and &gt;= elsewhere, so their declaration order is
		/// the tutorial order and must stay as it is.
		/// </summary>
		public enum Tasks
		{
			Q1T1Press,
			Q1T1ClickBuilding,
			Q1T1ClickGemSlot,
			Q1T1ClickGemInsert,
			Q1T2ClickProduct,
			Q1T2ClickProduce,
			Q2T1
		}

		public const string INSERT_GEM_TASK = "l9gem1_task0";
		public const string PRODUCTION_TASK = "l9gem1_task1";
		private static string[] _questNames = new[] {PRODUCTION_QUEST, RESERCH_QUEST};

		private readonly Tutorials _owner;

		public GemsTutorial(Tutorials owner)
		{
			_owner = owner;
			_owner.WndTaskInfoShown += owner_WndTaskInfoShown;
			_owner.WndProcessingShown += owner_WndProcessingShown;
			_owner.WndProcessingProductSelected += owner_WndProcessingProductSelected;
			_owner.GemsPanelSlotClicked += owner_GemsPanelSlotClicked;
			DataCore.Instance.LevelUp += UpdateActivity;
			DataCore.Instance.GemsAvailabilityUpdated += UpdateActivity;
			DataCore.questCore.QuestTaskComplete += questCore_QuestTaskComplete;
		}

		public static bool IsTutorQuest(string name)
		{
			return name == PRODUCTION_QUEST || name == RESERCH_QUEST;
		}
		#region Properties

		public bool canDestructStones
		{
			// True when gems are switched off, when the tutorial is not active, or when it has
			// reached the research step Q2T1.
			get { return (DataCore.Instance.gemsOFF || activityState != ActivityStates.Active || task >= Tasks.Q2T1); }
		}

		public override string name
		{
			get { return "gems"; }
		}

		public Tasks task { get; private set; }
		public string buildID { get; private set; }

		#endregion

		#region Methods

		public override void Load(Dictionary<string, object> json)
		{
			base.Load(json);
			task = TryGetEnum(json, "task", Tasks.Q1T1Press);
			buildID = json.GetStringValue("buildID", string.Empty);
		}

		public override void Save(Dictionary<string, object> json)
		{
			base.Save(json);
			// Task and buildID are written only while the tutorial is active; otherwise Load falls
			// back to Q1T1Press and an empty id.
			if (activityState == ActivityStates.Active) {
				json["task"] = task.ToString();
				json["buildID"] = buildID;
			}
		}

		public override IEnumerable<string> GetQuestNames()
		{
			return _questNames;
		}

		public TileBuilding GetBuilding()
		{
			return string.IsNullOrEmpty(buildID)
				? null
				: Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(b => b.id == buildID);
		}

		public TileBuilding FindBuildWithGem()
		{
			return Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(IsBuildWithGem);
		}

		/// <summary>
		/// Returns the building chosen by UpdateBuilding, which may also change buildID.
		/// </summary>
		public TileBuilding InsertGemSelectBuilding(IQuestTask task)
		{
			return UpdateBuilding();
		}

        public void InsertGemBuildingShown()
        { 
            task = Tasks.Q1T1ClickGemSlot;
        }

		/// <summary>
		/// Picks the guided building in priority order. First comes the current building if it
		/// holds the tutorial gem, then any building holding it, which is adopted. Next is the
		/// current building if it can produce and has a free slot. Last is the first producing
		/// building with a free slot that lists the production task's product. Returns null when no
		/// building qualifies.
		/// </summary>
		private TileBuilding UpdateBuilding()
		{
			var tileBuild = GetBuilding();

			if (tileBuild != null && IsBuildWithGem(tileBuild))
				return tileBuild;

			var gemBuild = FindBuildWithGem();
			if (gemBuild != null) {
				buildID = gemBuild.id;
				return gemBuild;
			}

			if (tileBuild != null) {
				if (IsBuildingCanProduce(tileBuild) && HasEmptyGemSlot(tileBuild))
					return tileBuild;
				// The current building no longer qualifies, so it is dropped before the wider
				// search.
				tileBuild = null;
				buildID = null;
			}

			var productID = GetProductID();
			tileBuild =
				Render.Getlayer_Buildings()
					.FindFirstTile<TileBuilding>(
						t => IsBuildingCanProduce(t) && t.BuildData.Productions.Contains(productID) && HasEmptyGemSlot(t));
			if (tileBuild != null)
				buildID = tileBuild.id;

			return tileBuild;
		}

		private bool IsBuildingCanProduce(TileBuilding t)
		{
			return !t.IsProductionBroken && !t.IsProdutionInProgress;
		}

		private bool HasEmptyGemSlot(TileBuilding t)
		{
			return t.gemStones.Any(gs => gs == null);
		}

		private void InsertGemComplete()
		{
			task = Tasks.Q1T2ClickProduct;

			var build = FindBuildWithGem();
			if (build != null) {
				buildID = build.id;
			}

			// If the processing window is already open, rerunning its handler moves the arrow to
			// the product card at once.
			var wndProcessing = WindowsController.Instance.activeWindow as GUIWndProcessing;
			if (wndProcessing != null)
				owner_WndProcessingShown(wndProcessing);
		}

		private void ProductionComplete()
		{
			task = Tasks.Q2T1;
		}

		private void owner_WndTaskInfoShown(GUIWndTaskInfo info)
		{
			if (activityState == ActivityStates.Active && task == Tasks.Q1T1Press && info.task.name == INSERT_GEM_TASK) {
				Render.MakeArrowForSprite(info.buttonGo, Render.ArrowType.right);
			}
		}

		private string GetProductID()
		{
			return DataCore.questCore.taskDatas[PRODUCTION_TASK].destID;
		}

		private int GetTargetProductIndex()
		{
			var productID = GetProductID();
			var build = GetBuilding();
			// IndexOf gives -1 when the building does not list the product; Max turns that into 0,
			// which is also the result when there is no building.
			return build != null ? Mathf.Max(0, build.BuildData.Productions.IndexOf(productID)) : 0;
		}

		private void owner_WndProcessingShown(GUIWndProcessing wnd)
		{
			UpdateBuilding();

			if (activityState == ActivityStates.Active && wnd.Tile.id == buildID) {
				// Steps up to Q1T1ClickGemInsert point at the first gem slot; the product steps
				// point at the target card until it is selected.
				if (task <= Tasks.Q1T1ClickGemInsert)
					Timer.Delay(() => Render.MakeArrowForSprite(wnd.gemsPanel.slots[0].plus, Render.ArrowType.right));

				else if (task == Tasks.Q1T2ClickProduct || task == Tasks.Q1T2ClickProduce) {
					var targetProductIndex = GetTargetProductIndex();
					if (wnd.selectedProductIndex != targetProductIndex) {
						Timer.Delay(
							() =>
								Render.MakeArrowForSprite(wnd.cards[targetProductIndex].gameObject, Render.ArrowType.bottom));
						return;
					}
					// With the target already selected, this goes on as if it had just been picked
					// and points at the produce button.
					owner_WndProcessingProductSelected(wnd, targetProductIndex);
				}
			}
		}

		private void owner_WndProcessingProductSelected(GUIWndProcessing wnd, int productIndex)
		{
			UpdateBuilding();

			if (activityState == ActivityStates.Active && wnd.Tile.id == buildID) {
				var target = GetTargetProductIndex();
				// Selecting the target advances to Q1T2ClickProduce. Picking another product from
				// that step falls back to Q1T2ClickProduct and points at the card again. The two
				// handlers call each other only when the index conditions are opposite, so they do
				// not loop.
				if ((task == Tasks.Q1T2ClickProduce || task == Tasks.Q1T2ClickProduct) && productIndex == target) {
					task = Tasks.Q1T2ClickProduce;
					var detailsPanel = wnd.detailsProduction.activeSelf
						? wnd.detailsProduction
						: wnd.detailsProcessing;
					Timer.Delay(
						() => Render.MakeArrowForSprite(detailsPanel.GetComponent<GUIProductionDetails>().btnProduce, Render.ArrowType.bottom));
				} else if (task == Tasks.Q1T2ClickProduce && productIndex != target) {
					task = Tasks.Q1T2ClickProduct;
					owner_WndProcessingShown(wnd);
				}
			}
		}

		private void owner_GemsPanelSlotClicked(GemsPanelSlot slot)
		{
			UpdateBuilding();

			if (activityState == ActivityStates.Active &&
			    (task == Tasks.Q1T1ClickGemSlot || task == Tasks.Q1T1ClickGemInsert)) {
				var wndProcessing = WindowsController.Instance.activeWindow as GUIWndProcessing;
				if (wndProcessing != null && wndProcessing.Tile.id == buildID) {
					var panel = slot.GetComponentInParent<GemsPanel>();
					Timer.Delay(
						() => {
							// Highlights stones whose first property matches the tutorial gem
							// property, then points at the place button.
							panel.hint.ShowPrefered(stone => stone.FirstPropertyType == DataCore.Instance.gemStonePropertyTutor);
							Render.MakeArrowForSprite(panel.hint.btnPlaceGem.gameObject, Render.ArrowType.bottom);
						});
				}
			}
		}

		private void questCore_QuestTaskComplete(IQuestTask questTask)
		{
			// The insert-gem and production tasks each advance the step; any other completed task
			// of the research quest ends the tutorial.
			if (questTask.name == INSERT_GEM_TASK)
				InsertGemComplete();
			else if (questTask.name == PRODUCTION_TASK)
				ProductionComplete();
			else if (questTask.quest.name == RESERCH_QUEST)
				activityState = ActivityStates.Finished;
		}

		public bool IsBuildWithGem(TileBuilding t)
		{
			return t.gemStones.Any(s => s != null && s.FirstPropertyType == DataCore.Instance.gemStonePropertyTutor);
		}

		private void UpdateActivity()
		{
			// Runs on level-up and on gem-availability changes. The first time gems are available,
			// it starts the tutorial and picks a building. It grants a tutorial gem only when none
			// is placed or stored. Tutorial quests are made visible on every call.
			if (DataCore.Instance.isGemsAvailable)
			{
				if (activityState == ActivityStates.NotStarted)
				{
					activityState = ActivityStates.Active;
					task = Tasks.Q1T1Press;

					UpdateBuilding();
					if (FindBuildWithGem() == null && DataCore.Instance.gemStonesStorage.Count == 0)
						DataCore.Instance.AddTutorGemStone();

					DataCore.questCore.AddNewQuests();
				}

				foreach (var quest in DataCore.questCore.quests.Where(q => !q.visible && IsTutorQuest(q.name)).ToArray())
					quest.visible = true;
			}
			else
			{
				// When gems are unavailable, tutorial quests are destroyed. Progress is reset and
				// the building's gems removed only before Q2T1 and while the tutorial is not
				// finished.
				foreach (var quest in DataCore.questCore.quests.Where(q => IsTutorQuest(q.name)).ToArray())
					quest.Destroy();

				if (activityState != ActivityStates.Finished && task < Tasks.Q2T1)
				{
					activityState = ActivityStates.NotStarted;
					var build = GetBuilding();
					if (build != null)
						build.RemoveGemStones();
					buildID = null;
				}
			}
		}

		#endregion
	}

	public enum ActivityStates
	{
		/// <summary>
		/// As the first member, this is also the value of activityState before any Load.
		/// </summary>
		NotStarted,
		Active,
		Finished
	}
}
