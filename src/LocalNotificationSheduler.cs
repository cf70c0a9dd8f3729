/*
 * Schedules LocalNotification objects from an XML config when the app pauses or quits, and cancels
 * them when play resumes. Each notification element is bound by its handler attribute to a shared
 * handler from the static table. The config also carries settings for time intervals, attribute
 * kinds and a priority tree. When scheduling, every selected entry's handler reads game state and
 * registers candidates with attributes through a schedule context. Exact-time candidates are
 * emitted directly; the rest are ranked by attribute priority and placed one per interval within a
 * seven-day window, and a reminder generator then fills later intervals. Static event hooks switch
 * between the full schedule and a crash fallback schedule that a timer keeps refreshing during
 * play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;

using Random = System.Random;
using System.Text;
using SelnoMex;
using ALNOMEX;

using UnityEngine;
using PlayerPrefs = UnityEngine.PlayerPrefs;

using Log = ALNOMEX.Log;

using SecurityParser = Mono.Xml.SecurityParser;

public class LocalNotificationSheduler
{
	/// <summary>
	/// Parsed form of one config file. The language is recorded so UpdateConfig can reload when the
	/// current language changes, because text templates are localized while the entries are built.
	/// </summary>
	private class Config
	{
		private Config()
		{
			this.entries		= new List<LocalNotificationEntry>();
		}

		public string language		{ get; private set; }
		public List<LocalNotificationEntry>					entries			{ get; private set; }
		public List<IntervalInfo>							intervals		{ get; private set; }
		public List<NotifAttributeInfo>						attributes		{ get; private set; }
		public PriorityNode									priorityTree	{ get; private set; }

		/// <summary>
		/// The file on disk takes precedence over the bundled text asset. If neither exists, the
		/// config keeps an empty entry list, and intervals, attributes and priorityTree remain
		/// null.
		/// </summary>
		public static Config LoadFrom(string pathToFile, string assetName)
		{
			var config = new Config();
			// Recorded before Load runs, so it matches the language used by Localize.Text when
			// each entry's templates are built.
			config.language		= Localize.Instance.CurrentLanguage;

			if (File.Exists(pathToFile))
			{
				config.Load(SecurityParser.LoadAndGetXml(File.ReadAllText(pathToFile)));
			}
			else
			{
				TextAsset asset = AssetBundleLoader.LoadTextAsset(assetName);
				if (asset != null)
				{
					config.Load(SecurityParser.LoadAndGetXml(asset.text));
				}
			}

			return config;
		}

		/// <summary>
		/// Notification elements whose handler attribute is empty, or is not a key of _handlers,
		/// are dropped without a message. A missing settings or lines element throws
		/// NotificationConfigConsistencyException out of LoadFrom.
		/// </summary>
		private void Load(SecurityElement root)
		{
			entries.Clear();

			foreach (SecurityElement notificationConfig in root.Children)
			{
				if (notificationConfig.Tag != "notification")				continue;
				string handlerName = notificationConfig.Attribute("handler");
				if (string.IsNullOrEmpty(handlerName))						continue;
				LocalNotificationHandler handler;
				// The lookup uses the dictionary's default comparer, so handler names must match
				// the table keys exactly, including case. Several entries may share one handler
				// instance.
				if (!_handlers.TryGetValue(handlerName, out handler))		continue;
				var entry = new LocalNotificationEntry(notificationConfig, handler);
				entries.Add(entry);
			}

			SecurityElement settings = root.SearchForChildByTag("settings");
			if (settings == null)
				throw new NotificationConfigConsistencyException("'settings' tag not found in config");
			SecurityElement lines = settings.SearchForChildByTag("lines");
			if (lines == null)
				throw new NotificationConfigConsistencyException("'lines' tag not found in settings");

			intervals		= IntervalInfo.LoadFrom(settings);
			attributes		= NotifAttributeInfo.LoadFrom(settings);
			// The leaf tags of this tree become attribute ranks in SheduleContext, so each leaf
			// tag must be a NotifAttributes name or ToName throws there.
			priorityTree	= PriorityNode.FromElement(lines);
		}
	}

	/// <summary>
	/// Pairs a built LocalNotification with its entry and the context object the handler passed to
	/// AddNotif. Shedule hands that context object back to the handler's SetupGameData.
	/// </summary>
	private class NotificationTemplate
	{
		private LocalNotification							_ln;
		private LocalNotificationEntry						_lnh;
		private object										_context;
		private int											_priorityTune;

		#region Construction
		public NotificationTemplate(LocalNotificationEntry lnh, LocalNotification ln, object context, int priorityTune = 0)
		{
			_ln				= ln;
			_lnh			= lnh;
			_context		= context;
			_priorityTune	= priorityTune;
		}
		#endregion

		#region Properties
		public LocalNotification Notification
		{
			get
			{
				return _ln;
			}
		}

		public int Id
		{
			get
			{
				return _ln.Id;
			}
			set
			{
				_ln.Id		= value;
			}
		}

		public int Priority
		{
			get
			{
				// Entry priority plus the per-template tune. TextSelector sorts its candidates by
				// this value, highest first.
				return _lnh.Priority + _priorityTune;
			}
		}

		public DateTime When
		{
			get
			{
				return _ln.When;
			}
			set
			{
				_ln.When	= value;
			}
		}

		public bool ExactTime
		{
			get
			{
				return _lnh.ExactTime;
			}
		}
		#endregion

		#region Public
		public void Shedule()
		{
			// Sound is kept only for hours 9 through 21. For example, 08:30 gives Hour 8 and 22:00
			// gives Hour 22, so both are silent, while 21:59 keeps sound if the entry allows it.
			_ln.UseSound	= _lnh.UseSound && When.Hour > 8 && When.Hour < 22;
			_lnh.SetupGameData(_ln, _context);

			// Image holds the configured URL. When the cache has already downloaded it, the URL is
			// swapped for the local file path; otherwise the URL is left unchanged.
			if (_imageCache.IsLoaded(_ln.Image))
			{
				_ln.Image		= _imageCache.GetFilePath(_ln.Image);
			}

			_ln.Shedule();
		}
		#endregion
	}

	/// <summary>
	/// Base for all handlers. One instance per handler name is shared by every entry that names it,
	/// and each call receives that entry's XML element instead of the handler storing it.
	/// </summary>
	private abstract class LocalNotificationHandler
	{
		#region Construction
		protected LocalNotificationHandler()
		{
		}
		#endregion

		#region Public
		public abstract string GetName(SecurityElement element);
		public abstract string GetExportType(SecurityElement element);
		public abstract void PrepareToShedule(ISheduleContext context, SecurityElement element);

		public virtual void SetupGameData(LocalNotification notification, SecurityElement element, object contextObject)
		{
		}

		public virtual void RespondToNotification(LocalNotification notification, SecurityElement element)
		{
		}
		#endregion
	}

	/// <summary>
	/// One text or header variant. Priority defaults to the template's CountTemplates, so when
	/// several variants are valid, SelectTemplate prefers the one reporting more placeholders
	/// unless the XML sets a priority.
	/// </summary>
	private sealed class LocIdStringTemplate
	{
		#region Construction
		public LocIdStringTemplate(string id, StringTemplate template, string image)
		{
			LocId		= id;
			priority	= template.CountTemplates;
			Template	= template;
			Image		= image;
		}
		#endregion

		#region Properties
		public string LocId				{ get; set; }
		public int	  priority			{ get; set; }
		public StringTemplate Template	{ get; set; }
		public string Image				{ get; set; }
		#endregion
	}

	/// <summary>
	/// Runtime form of one notification element. It reads the scalar attributes, keeps the first
	/// header child, and keeps every text child whose localized text exists.
	/// </summary>
	private sealed class LocalNotificationEntry
	{
		private LocalNotificationHandler					_handler;
		private SecurityElement								_element;
		private LocIdStringTemplate							[]_templates;
		private LocIdStringTemplate							_header;

		#region Construction
		public LocalNotificationEntry(SecurityElement element, LocalNotificationHandler handler)
		{
			_element			= element;
			_handler			= handler;
			Name				= element.Attribute("name");
			// This id is the LocalNotification id given by GenerateTemplate and the EntryId that
			// OnGamePlayStart matches to find the entry behind a tapped notification.
			Id					= element.Attribute("id").TryToInt32();
			Priority			= element.Attribute("priority").TryToInt32();
			ExactTime			= element.Attribute("exactTime").TryToBoolean();
			UseSound			= element.Attribute("sound").TryToBoolean(true);
			Image				= element.Attribute("image");

			List<LocIdStringTemplate> templates = new List<LocIdStringTemplate>();

			foreach (SecurityElement localNotification in element.Children)
			{
				if (localNotification.Tag == "header")
				{
					// Only the first header element counts; later header elements are ignored.
					if (_header == null)
					{
						_header			= Load(localNotification);
					}
				}
				else if (localNotification.Tag == "text")
				{
					var template		= Load(localNotification);
					if (template != null)
					{
						templates.Add(template);
					}
				}
			}
			_templates			= templates.ToArray();
		}
		#endregion

		#region Properties
		public LocalNotificationHandler						Handler				{ get { return _handler; } }
		public SecurityElement								XmlNode				{ get { return _element; } }
		#endregion

		#region Private
		/// <summary>
		/// A template is built in three cases. With no key, the inline text is used. With a key
		/// whose translation differs from the key, the translation is used. When Localize.Text
		/// returns the key itself, it is treated as a missing translation and null is returned, so
		/// that text is dropped. int.MinValue marks that there is no priority attribute; a
		/// non-numeric priority makes int.Parse throw.
		/// </summary>
		private static LocIdStringTemplate Load(SecurityElement element)
		{
			string locId = element.Attribute("key");
			string priorityText = element.Attribute("priority");
			string defaultText = element.Text;
			string image = element.Attribute("image");
			int defaultPriority = (!string.IsNullOrEmpty(priorityText)) ? int.Parse(priorityText) : int.MinValue;

			if (string.IsNullOrEmpty(locId))
			{
				var result = new LocIdStringTemplate(locId, defaultText, image);
				if (defaultPriority > int.MinValue)
				{
					result.priority = defaultPriority;
				}
				return result;
			}
			string text = Localize.Text(locId);
			if (text != locId)
			{
				var result = new LocIdStringTemplate(locId, text, image);
				if (defaultPriority > int.MinValue)
				{
					result.priority = defaultPriority;
				}
				else if (!string.IsNullOrEmpty(defaultText))
				{
					result.priority = new StringTemplate(defaultText).CountTemplates;
				}
				return result;
			}
			return null;
		}
		#endregion

		#region Properties
		public string Name				{ get; private set; }
		public int	Id					{ get; private set; }
		public int	Period				{ get; private set; }
		public int	Priority			{ get; private set; }
		public bool ExactTime			{ get; private set; }
		public bool UseSound			{ get; private set; }
		public string Image				{ get; private set; }
		#endregion

		#region Public
		public LocIdStringTemplate GetHeader()
		{
			return _header;
		}


		public LocIdStringTemplate[] GetTextTemplates()
		{
			return _templates;
		}


		/// <summary>
		/// Removes every template with that LocId by building a new array, so arrays handed out
		/// earlier by GetTextTemplates keep their contents. UpdateConfig uses it to drop one
		/// retention text.
		/// </summary>
		public void RemoveTextTemplate(string template)
		{
			var templates = new List<LocIdStringTemplate>(_templates);
			templates.RemoveAll(e => e.LocId == template);

			_templates = templates.ToArray();
		}


		public void PrepareToShedule(ISheduleContext context)
		{
			_handler.PrepareToShedule(context, _element);
		}


		public void SetupGameData(LocalNotification notification, object context)
		{
			_handler.SetupGameData(notification, _element, context);
		}


		public void RespondToNotification(LocalNotification notification)
		{
			trace("RespondToNotification", "LocalNotificationEntry");
			_handler.RespondToNotification(notification, _element);
		}

		/// <summary>
		/// Uses the header template when there is one, it is valid for the parameters and it
		/// renders non-empty. Otherwise the title is the first ten characters of the text plus
		/// "...". For example, "Your coins are ready" becomes "Your coins...".
		/// </summary>
		internal string MakeHeader(string text, IDictionary<string, object> p = null)
		{
			string title = null;

			if (GetHeader() != null && GetHeader().Template.IsValid(p))
			{
				title = GetHeader().Template.ToString(p);
			}

			if (string.IsNullOrEmpty(title))
			{
				title = text.Substring(0, Math.Min(text.Length, 10)) + "...";
			}

			return title;
		}
		#endregion
	}

	/// <summary>
	/// Template method for concrete handlers. PreShedule runs against a wrapper that records each
	/// parameter dictionary passed to AddNotif. Those same dictionary objects are held by the
	/// NotifContexts, so the flags added afterwards by fill_extended_parameters are visible when
	/// GenerateTemplate renders text.
	/// </summary>
	private abstract class LocalNotificationHandlerImpl : LocalNotificationHandler
	{
		#region Construction
		protected LocalNotificationHandlerImpl()
		{
		}
		#endregion

		#region Abstract
		protected abstract void PreShedule(ISheduleContext context, SecurityElement element);
		#endregion

		#region LocalNotificationHandler impl
		public sealed override void PrepareToShedule(ISheduleContext context, SecurityElement element)
		{
			var contextWrap = new SheduleContextWrap(context);
			PreShedule(contextWrap, element);

			foreach (var par in contextWrap.parametersSet)
			{
				fill_extended_parameters(element, par);
				printParameters(element, par);
			}
		}
		#endregion

		#region Callbacks
		/// <summary>
		/// Adds an "empty" key, then evaluates each if child element. Elements whose lang is set
		/// but differs from the current ISO 639-1 code are skipped. Elements missing key or flag
		/// are logged and skipped. The key list is split on commas and trimmed. The first listed
		/// key present in the dictionary sets flag to value, which may be null, unless flag already
		/// exists. Example: keys="quest.name, product.name", flag="hasInfo", value="1" with only
		/// product.name present adds hasInfo="1".
		/// </summary>
		protected virtual void fill_extended_parameters(SecurityElement root, Dictionary<string, object> parameters)
		{
			if (!parameters.ContainsKey("empty"))
			{
				parameters.Add("empty", String.Empty);
			}

			string current_lang = Localize.GetISO639_1_LanguageCode();

			foreach (var child in root.Children)
			{
				// Children holds objects, so anything other than a SecurityElement is passed over.
				if (!(child is SecurityElement))
				{
					continue;
				}

				var element = (SecurityElement)child;

				if (element.Tag != "if")
				{
					continue;
				}

				var test_for_keys = element.Attribute("key") ?? element.Attribute("keys");
				var set_flag = element.Attribute("flag");
				var set_value = element.Attribute("value");

				var lang = element.Attribute("lang");
				bool lang_applied = !lang.IsNullOrEmpty() && lang != current_lang;

				if (lang_applied)
				{
					continue;
				}

				bool is_invalid = string.IsNullOrEmpty(test_for_keys) || string.IsNullOrEmpty(set_flag);
				if (is_invalid)
				{
					Log.Write("LocalNotification", "If statement without 'key' or 'flag' attribute.");
					continue;
				}

				// Only key presence matters, not value. Many keys are stored with a null value,
				// such as quest and building names, just so they can be tested here.
				foreach (var key in test_for_keys.Split(Separator, StringSplitOptions.RemoveEmptyEntries))
				{
					var exists_key = key.Trim();
					if (parameters.ContainsKey(exists_key) && !parameters.ContainsKey(set_flag))
					{
						parameters.Add(set_flag, set_value);
						break;
					}
				}
			}
		}


		public sealed override string GetName(SecurityElement element)
		{
			var res = element.Attribute("handler");
			return res;
		}


		public override string GetExportType(SecurityElement element)
		{
			return GetName(element);
		}


		/// <summary>
		/// Empty or null values are skipped, so the key stays absent. Otherwise five variants are
		/// stored. For key "quest.name" and value "big Fish": "big Fish", .lower "big fish", .UPPER
		/// "BIG FISH", .FirstUpper "Big Fish", .FirstLower "big Fish". The second edit only changes
		/// the first character again, so the rest of the text stays as given.
		/// </summary>
		public static void SetupStringValue(IDictionary<string, object> d, string key, string value)
		{
			if (string.IsNullOrEmpty(value))			return;
			d[key]	= value;
			d[key + ".lower"]		= value.ToLower();
			d[key + ".UPPER"]		= value.ToUpper();
			var sb = new StringBuilder(value);
			sb[0] = Char.ToUpper(sb[0]);
			d[key + ".FirstUpper"]	= sb.ToString();
			sb[0] = Char.ToLower(sb[0]);
			d[key + ".FirstLower"]	= sb.ToString();
		}


		/// <summary>
		/// When the context object is a building, its id is stored in the notification's user data
		/// under "buildingGUID". RespondToNotification reads it back to find the building.
		/// </summary>
		public override void SetupGameData(LocalNotification notification, SecurityElement element, object contextObject)
		{
			var build = contextObject as ITileBuilding;
			if (build != null)
			{
				trace("Notification", "SetupGameData for build.Name={0} buildingGUID={1}", build.Name, build.id);
				notification.UserData.SetValue("buildingGUID", build.id);
			}
		}
		#endregion


		/// <summary>
		/// Forwards every AddNotif call to the real context, first recording non-null parameter
		/// dictionaries for the post-processing in PrepareToShedule.
		/// </summary>
		private class SheduleContextWrap : ISheduleContext
		{
			private ISheduleContext										_context;


			public SheduleContextWrap(ISheduleContext context)
			{
				_context									= context;
				parametersSet = new List<Dictionary<string, object>>();
			}


			public List<Dictionary<string, object>> parametersSet		{ get; private set; }


			public INotifContext AddNotif(LocalNotificationHandler handler, Dictionary<string, object> parameters, object contextObject)
			{
				if (parameters != null)
				{
					parametersSet.Add(parameters);
				}

				return _context.AddNotif(handler, parameters, contextObject);
			}
		}

        protected struct QuestRemainingToGoal
        {
            public IQuestTask Task;
            public IQuest Quest;
            public int Remain;
        }

        private static readonly char[] Separator = new[] { ',' };


		/// <summary>
		/// Writes one log block per dictionary, headed by the entry's id, handler and priority
		/// attributes.
		/// </summary>
		private void printParameters(SecurityElement element, Dictionary<string, object> parameters)
		{
			string handlerName	= element.Attribute("handler");
			string id = element.Attribute("id");
			string priority = element.Attribute("priority");

			Log.LogContext context = Log.Enter(string.Format("Parameters for #{0} {1} priority {2}", id, handlerName, priority));

			foreach (var par in parameters)
			{
				context.AppendFormatLine("\t{0} = {1}", par.Key, par.Value);
			}

			Log.Leave(context);
		}


		/// <summary>
		/// Waits frame by frame until loading has finished and rendering is initialized, then looks
		/// up the building by id and ends if it is gone. It then waits half a second and polls
		/// every half second until the window controller is free. Only then does it move the camera
		/// to the building and draw an arrow at it.
		/// </summary>
		private static IEnumerator ShowArrow(string uniqueId)
		{
			while (AquapolisGameRules.isLoading || AquapolisGameRules.waitForPostLoadingFinished || !Render.IsInitialized)
			{
				yield return new WaitForEndOfFrame();
			}

			trace("ShowArrow", "Show arrow to building with id = '{0}'", uniqueId);

			var buildings		= Render.Getlayer_Buildings();
			var tileBuilding		= buildings.FindFirstTile<ITileBuilding>(x => x.id == uniqueId);
			if (tileBuilding == null)
			{
				trace("ShowArrow", "Building '{0}' not found.", uniqueId);
				yield break;
			}

			yield return new WaitForSeconds(0.5f);

			while (!WindowsController.Instance.isWindowsControllerFree())
			{
				trace("ShowArrow", "Show arrow to '{0}'. Wait for GUI.", tileBuilding.Name);
				yield return new WaitForSeconds(0.5f);
			}

			trace("ShowArrow", "Show arrow to '{0}'!", tileBuilding.Name);

			SceneControl.Instance.MoveCamToPosition(tileBuilding.Transform.position);
			Render.Instance.MakeArrowForTile(tileBuilding);
		}


		public override void RespondToNotification(LocalNotification notification, SecurityElement element)
		{
			// Null arguments and a missing PersistentGameObject throw. Below player level 2 the
			// notification is ignored.
			if (notification == null)			{ throw new ArgumentNullException("notification"); }
			if (notification.UserData == null)	{ throw new ArgumentException("notification.UserData == null", "notification"); }
			if (PersistentGameObject.Instance == null) { throw new InvalidOperationException("PersistentGameObject.Instance == null"); }

			if (DataCore.Instance != null && DataCore.Instance.level < 2)
			{
				return;
			}

			trace("RespondToNotification", "RespondToNotification for building.");
			string buildingGuid		= notification.UserData.GetString("buildingGUID");
			// The coroutine runs on PersistentGameObject because this handler is not a
			// MonoBehaviour.
			PersistentGameObject.Instance.StartCoroutine(ShowArrow(buildingGuid));
		}

		#region Helpers
		/// <summary>
		/// Lazily yields remaining-task records for every quest except mini quests, filtered by the
		/// predicate.
		/// </summary>
		protected static IEnumerable<QuestRemainingToGoal> GetQuestRemainingTasks(Predicate<IQuestTask> where)
		{
			var dataCore = DataCore.Instance;
			foreach (IQuest quest in dataCore.questManager.quests)
			{
				if (quest != null && quest.isMiniQuest)															continue;
				foreach (var task in GetQuestRemainingTasks(quest, where))
				{
					yield return task;
				}
			}

		}


		protected static IEnumerable<QuestRemainingToGoal> GetQuestRemainingTasks(IQuest quest, Predicate<IQuestTask> where)
		{
			foreach (IQuestTask task in quest.tasks)
			{
                // A task with count zero or less counts as needing one action. For example, count
                // 0 and progress 0 give remain 1, while count 5 and progress 3 give remain 2.
                var goal = task.count > 0 ? task.count : 1;
                var remain = goal - task.progress;

                if (@where(task))
				{
					yield return new QuestRemainingToGoal { Task = task, Remain = remain, Quest = quest};
				}
			}
		}


		protected static bool IsTaskForProduct(IQuestTask data)
		{
			if (data == null || string.IsNullOrEmpty(data.destID))		return false;
			return DataCore.Instance.productData.ContainsKey(data.destID);
		}


		protected static bool IsTaskForBuilding(IQuestTask data)
		{
			if (data == null || string.IsNullOrEmpty(data.destID))		return false;
			return DataCore.Instance.buildData.ContainsKey(data.destID)
							|| DataCore.Instance.hiddenBuildData.ContainsKey(data.destID);
		}


		/// <summary>
		/// Returns the first quest with a matching-kind task for destId whose remaining count is at
		/// most remainCount. With the default of 1, this means one more action finishes the task;
		/// for example, count 3 and progress 2 match.
		/// </summary>
		protected static IQuest IsActionCompleteQuest(Predicate<IQuestTask> where, string destId, int remainCount = 1)
		{
			foreach (var task in GetQuestRemainingTasks(where))
			{
				if (task.Task.destID == destId && task.Remain <= remainCount)
				{
					return task.Quest;
				}
			}

			return null;
		}

        /// <summary>
        /// Case-insensitive string equality. Retention builds its parameter dictionary with it.
        /// </summary>
        protected static readonly IEqualityComparer<string> Comparer = new CaseInsensitiveComparer();

	    private class CaseInsensitiveComparer : IEqualityComparer<string>
	    {
	        public CaseInsensitiveComparer()
	        {
	        }


	        public bool Equals(string x, string y)
	        {
	            return 0 == string.Compare(x, y, true);
	        }

	        public int GetHashCode(string obj)
	        {
	            // Lowercasing before hashing gives keys that differ only in case the same hash,
	            // matching Equals.
	            return obj.ToLower().GetHashCode();
	        }
	    }

        #endregion
    }

	/// <summary>
	/// Registers nothing. Retention derives from it, so its entry adds no candidates and only acts
	/// through IRemindNotifGenerator.
	/// </summary>
	private class StubHandlerImpl : LocalNotificationHandlerImpl
	{
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
		}
	}


	/// <summary>
	/// Serves "buildings" entries. The state attribute selects one of four candidate builders; type
	/// only has to parse to something other than None for scheduling to go ahead.
	/// </summary>
	private class ConstructionCompleted : LocalNotificationHandlerImpl
	{
		#region Construction
		public ConstructionCompleted()
		{
		}
		#endregion

		#region Private
		[Flags]
		protected enum BuildingType : uint
		{
			None		= 0,
			Residence	= 1 << 0,
			Production	= 1 << 1,
			Decor		= 1 << 2,
			VIP			= 1 << 3,
			Seasonal	= 1 << 4,
            Business    = 1 << 5,
            /// <summary>
            /// Entertainment is the same bit as Business. Any sets all 32 bits.
            /// </summary>
            Entertainment = Business,
			Service		= 1 << 6,
			Undefined	= 1 << 7,	// Ни в одном из предыдущих псевдонимов нет.
			Any			= 0xFFFFFFFF
		}

		private static BuildingType FromEnum(BuildingTypeEnum e)
		{
			switch (e)
			{
			case BuildingTypeEnum.BUSINESS:					return BuildingType.Business;
			case BuildingTypeEnum.DECOR:					return BuildingType.Decor;
			case BuildingTypeEnum.PRODUCTION:				return BuildingType.Production;
			case BuildingTypeEnum.RESIDENCE:				return BuildingType.Residence;
			case BuildingTypeEnum.SEASONAL:					return BuildingType.Seasonal;
			case BuildingTypeEnum.VIP:						return BuildingType.VIP;
			case BuildingTypeEnum.SERVICE:					return BuildingType.Service;
			}

			return BuildingType.Undefined;
		}
		#endregion

		#region LocalNotificationHandler impl
		/// <summary>
		/// Builds names such as "buildings_Production_PRODUCTION" from the handler, type and state
		/// attributes. A missing attribute leaves its segment empty.
		/// </summary>
		public override string GetExportType(SecurityElement element)
		{
			return string.Format("{0}_{1}_{2}", GetName(element), element.Attribute("type"), element.Attribute("state"));
		}


		/// <summary>
		/// Returns false when type is None or the buildings layer does not exist. An empty state
		/// gives null, so PreShedule schedules nothing. PRODUCTION is the default value passed to
		/// TryToEnum. A priority attribute is parsed with int.Parse and throws if it is not
		/// numeric.
		/// </summary>
		private static bool ReadParams(SecurityElement element,
										out BuildingType type,
										out BuildingState? state,
										out int? priority)

		{
			type			= element.Attribute("type").TryToEnum(BuildingType.None);
			state			= null;
			priority		= null;

			if (type == BuildingType.None)											return false;
			string strState	= element.Attribute("state");
			state			= string.IsNullOrEmpty(strState) ? null : (BuildingState?)strState.TryToEnum(BuildingState.PRODUCTION);

			TileLayerBuildings	buildingsLayer	= Render.Getlayer_Buildings();
			if (buildingsLayer == null)												return false;
			string priorityStr	= element.Attribute("priority");
			if (!String.IsNullOrEmpty(priorityStr))
			{
				priority	= int.Parse(priorityStr);
			}
			return true;
		}


		/// <summary>
		/// Sums rent over all residences and reports the longest wait, clamped at zero. For
		/// example, wait times of 120 and 300 give maxWaitTime 300, and the profit is the total
		/// rent of both.
		/// </summary>
		private static int GetTotalResidenceProfit(out int maxWaitTime)
		{
			TileLayerBuildings buildingsLayer = Render.Getlayer_Buildings();
			IEnumerable<ITileBuilding>	residences	= buildingsLayer.FindTiles<ITileBuilding>(t => t.BuildType == BuildingTypeEnum.RESIDENCE);

			if (residences.Count() > 0)
			{
				maxWaitTime					= Math.Max(residences.Max(build => (int)build.WaitTime), 0);
				return residences.Sum(build => Utilities.GetRentForHappiness(build.Happiness, build));
			}
			else
			{
				maxWaitTime					= 0;
				return		0;
			}
		}


		/// <summary>
		/// Adds the quest's xp and threads a running total so a chain of notifications can mark the
		/// one that crosses the level boundary. Example: xpToLevelUp 100, totalXp 80, earnExp 30
		/// gives levelup and returns 110. A later call with 110 gets no levelup.
		/// </summary>
		private int AddQuestAttributes(INotifContext context, IQuest quest, int totalXp = 0)
		{
			int xpToLevelUp		= DataCore.Instance.questManager.gameProgress.xpRemainingOnCurrentLevel;

			if (quest != null && quest.earnExp > 0)
			{
				context.AddAttribute(NotifAttributes.xp, quest.earnExp);

				if (totalXp < xpToLevelUp && totalXp + quest.earnExp >= xpToLevelUp)
				{
					context.AddAttribute(NotifAttributes.levelup);
				}
				return totalXp + quest.earnExp;
			}

			return totalXp;
		}


		private void AddQuestParameters(Dictionary<string, object> parameters, IQuest quest)
		{
			if (quest != null)
			{
				SetupStringValue(parameters, "quest.name",		quest.localizedName);
				SetupStringValue(parameters, "quest.desc",		quest.localizedDescription);
				// The quest's internal name is stored as a key with a null value, so an if element
				// can test which quest this is.
				parameters[quest.name]	= null;
			}
		}


		/// <summary>
		/// Adds one notification for when the slowest residence is ready, carrying the total rent
		/// as its coins value. It is added only if both the total and the wait are positive.
		/// </summary>
		private void PreSheduleRentCollection(ISheduleContext context, int? priority)
		{
			int maxWaitTime;
			int overrallResidenceProfit		= GetTotalResidenceProfit(out maxWaitTime);

			if (overrallResidenceProfit > 0 && maxWaitTime > 0)
			{
				var parameters				= new Dictionary<string, object>();
				parameters["overrallResidenceProfit"]	= overrallResidenceProfit;

				var notifContext			= context.AddNotif(this, parameters);
				notifContext.AddAttribute(NotifAttributes.when, DateTime.Now.AddSeconds(maxWaitTime))
							.AddAttribute(NotifAttributes.coins, overrallResidenceProfit);
				if (priority != null)
				{
					notifContext.AddAttribute(NotifAttributes.priority, priority.Value);
				}
			}
		}


		private void PreSheduleResearch(ISheduleContext context, int? priority)
		{
			var tiles	= Render.Getlayer_Buildings().FindTiles<ITileBuilding>(t => t.BuildState == BuildingState.RESEARCH);

			foreach (var tile in tiles)
			{
				// Only buildings whose research finishes a quest task with at most one action left
				// get a notification. It fires when that building's wait time ends.
				var quest		= IsActionCompleteQuest(IsTaskForBuilding, tile.QuestBuildingDataKey);

				if (quest != null)
				{
					var parameters				= new Dictionary<string, object>();
					AddQuestParameters(parameters, quest);
					SetupBuilding(parameters, tile);

					var notifContext			= context.AddNotif(this, parameters, tile);
					notifContext.AddAttribute(NotifAttributes.when, DateTime.Now.AddSeconds(tile.WaitTime));
					AddQuestAttributes(notifContext, quest);
					if (priority != null)
					{
						notifContext.AddAttribute(NotifAttributes.priority, priority.Value);
					}
				}
			}
		}


		private void PreSheduleConstructUpgrade(ISheduleContext context, BuildingState state, int? priority)
		{
			var tiles	= Render.Getlayer_Buildings().FindTiles<ITileBuilding>(t => t.BuildState == state);

			foreach (var t in tiles)
			{
				var raiseAttribute	= NotifAttributes.none;
				// Only production, business and residence buildings are handled; every other type
				// is skipped.
				switch (t.BuildType)
				{
					case BuildingTypeEnum.PRODUCTION:	raiseAttribute	= NotifAttributes.production;	break;
					case BuildingTypeEnum.BUSINESS:		raiseAttribute	= NotifAttributes.attraction;	break;
					case BuildingTypeEnum.RESIDENCE:	raiseAttribute	= NotifAttributes.residence;	break;
					default:	continue;
				}

				var parameters				= new Dictionary<string, object>();
				var quest					= IsActionCompleteQuest(IsTaskForBuilding, t.Name);
				AddQuestParameters(parameters, quest);
				SetupBuilding(parameters, t);

				// Смотрим сколько зданий в текущем состоянии.
				var total					= tiles.Aggregate(0, (x, y) => y.Name == t.Name ? x + 1 : x);
				
				var notifContext			= context.AddNotif(this, parameters, t);
				notifContext.AddAttribute(NotifAttributes.when, DateTime.Now.AddSeconds(t.WaitTime))
							.AddAttribute(raiseAttribute, total == 1 ? 1 : 0);
				AddQuestAttributes(notifContext, quest);
				if (priority != null)
				{
					notifContext.AddAttribute(NotifAttributes.priority, priority.Value);
				}
			}
		}


		/// <summary>
		/// Builds a chain of production notifications from the buildings sorted by remaining time.
		/// Coins accumulate from the first building with a positive wait onward. A notification is
		/// made at each building whose product finishes a quest, and at the last building, which
		/// also carries the totals.
		/// </summary>
		private void PreSheduleProductionComplete(ISheduleContext context, int? priority)
		{
			List<ITileBuilding> tiles		= Render.Getlayer_Buildings().FindTiles<ITileBuilding>(t => (t.BuildState == BuildingState.PRODUCTION || t.BuildState == BuildingState.PRODUCTION_COMPLETE) && t.ActiveProduct != null).ToList();
			// Nothing is scheduled unless at least one building is still producing. Completed
			// buildings stay in the list and count toward completeProductionCount.
			if (tiles.Count(t => t.BuildState == BuildingState.PRODUCTION) == 0)							return;
			tiles.Sort((a, b) => (int)(a.WaitTime - b.WaitTime));

			int totalCoins					= 0;
			int totalXp						= 0;
			List<INotifContext> contexts	= new List<INotifContext>();
			for (int i = tiles.FindIndex(t => t.WaitTime > 0); i < tiles.Count; ++i)
			{
				var build					= tiles[i];
				var quest					= IsActionCompleteQuest(IsTaskForProduct, build.ActiveProduct.Name);
				totalCoins					+= build.ActiveProduct.getSellPrice();
				if (quest != null || i + 1 == tiles.Count)
				{
					var parameters				= new Dictionary<string, object>();
					AddQuestParameters(parameters, quest);
					SetupBuilding(parameters, build);

					if (i + 1 == tiles.Count)
					{
						parameters["totalProductProfit"]			= totalCoins;
						// i + 1 equals tiles.Count here. For example, wait times 0, 60, 200 and
						// 500 start the loop at index 1, yet the count is 4.
						parameters["completeProductionCount"]		= i + 1;
					}

					var notifContext			= context.AddNotif(this, parameters, build);
					notifContext.AddAttribute(NotifAttributes.when, DateTime.Now.AddSeconds(build.WaitTime))
								.AddAttribute(NotifAttributes.coins, totalCoins);
					// The running xp total lets AddQuestAttributes mark the notification where the
					// sum of quest xp crosses the level boundary.
					totalXp						= AddQuestAttributes(notifContext, quest, totalXp);
					if (priority != null)
					{
						notifContext.AddAttribute(NotifAttributes.priority, priority.Value);
					}

					contexts.Add(notifContext);
				}
			}

			// делаем цепочку уведомлений
			for (int i = contexts.Count - 1; i >= 1; --i)
			{
				contexts[i].AddChild(contexts[i - 1]);
			}
		}


		/// <summary>
		/// States other than the four handled cases produce no candidates.
		/// </summary>
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			BuildingType type;
			BuildingState? state;
			int? priority;
			if (!ReadParams(element, out type, out state, out priority))		return;

			if (state != null)
			{
				switch (state.Value)
				{
				case BuildingState.RENT_COLLECTION:
					PreSheduleRentCollection(context, priority);
					break;

				case BuildingState.RESEARCH:
					PreSheduleResearch(context, priority);
					break;

				case BuildingState.UPGRADING:
				case BuildingState.CONSTRUCTING:
					PreSheduleConstructUpgrade(context, state.Value, priority);
					break;

				case BuildingState.PRODUCTION:
					PreSheduleProductionComplete(context, priority);
					break;
				}
			}
		}
		#endregion

		#region Static helpers
		/// <summary>
		/// Fills the template parameters for a building. The name is stored as a null-valued key
		/// for if tests, along with product name and price, happiness, localized building names and
		/// the collections for the current and next level. When this is the only building of its
		/// name on the map, a random product allowed by technology is added under newProduct.
		/// </summary>
		private static void SetupBuilding(IDictionary<string, object> parameters, ITileBuilding building)
		{
			if (building != null)
			{
				parameters[building.Name]	= null;
				if (building.ActiveProduct != null)
				{
					SetupStringValue(parameters, "product.name",			building.ActiveProduct.localizedName);
					parameters["product.price"]								= building.ActiveProduct.getSellPrice();
					parameters[building.ActiveProduct.Name]					= null;
				}
				if (building.Happiness > 0)
				{
					parameters["building.hapiness"]							= building.Happiness;
				}
				if (building.BuildData != null)
				{
					SetupStringValue(parameters, "building.name",			building.BuildData.localizedName);
					SetupStringValue(parameters, "building.description",	building.BuildData.localizedDescription);
					SetupCollection(building.Level, building, parameters, "collection.name");
					SetupCollection(building.Level + 1, building, parameters, "nextCollection.name");

					// Выбираем случайный продукт из доступных по технологиям.

					if (!Render.Getlayer_Buildings().AllTiles.Any(b => b.Name == building.Name && building != b))
					{
						var products		= new List<ProductData>();
						foreach (var p in building.BuildData.Productions)
						{
							if (!DataCore.Instance.CanProduseProductByTech(p))				continue;
							ProductData product;
							if (!DataCore.Instance.productData.TryGetValue(p, out product))	continue;
							products.Add(product);
						}

						ProductData winner;
						if (products.TryGetRandomElement(out winner))
						{
							parameters[string.Concat("newProduct.", winner.Name)]	= null;
							SetupStringValue(parameters, "newProduct.name", winner.localizedName);
						}
					}
				}
			}
		}


		private static void SetupCollection(int level, ITileBuilding building, IDictionary<string, object> parameters, string key)
		{
			CollectionData coll;
			// level indexes BuildData.Items. For example, Level 2 reads Items[2] for
			// collection.name and Items[3] for nextCollection.name, and a level beyond the list
			// adds nothing.
			if (level < building.BuildData.Items.Count
					&& DataCore.Instance.collectionData.TryGetValue(building.BuildData.Items[level], out coll))
			{
				SetupStringValue(parameters, key, coll.localizedName);
			}
		}
		#endregion
	}


	private class ContractHandler : LocalNotificationHandlerImpl
	{
		#region Construction
		public ContractHandler()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			// Adds one exact-time notification for the moment the contract's time runs out, with
			// its reward as coins. Contracts that are absent or already over are skipped.
			Contract answer	= DataCore.isDataCoreCreated() ? DataCore.Instance.Contract : null;
			if (answer == null || answer.SecondsLeft <= 0)	return;

			DateTime when				= DateTime.Now.AddSeconds(answer.SecondsLeft);
			var parameters				= new Dictionary<string, object> { { "profit", answer.Reward } };
			var notifContext			= context.AddNotif(this, parameters);
			notifContext.AddAttribute(NotifAttributes.exactTime)
						.AddAttribute(NotifAttributes.when, when)
						.AddAttribute(NotifAttributes.coins, answer.Reward);

		}
		#endregion
	}


	private class SaleHandler : LocalNotificationHandlerImpl
	{
		#region Construction
		public SaleHandler()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			// Applies only while a bank action runs and nothing has been bought.
			if (!StoreKit.bankActionPresent || StoreKit.bankPaysCount != 0) return;

			int delayMinutes				= element.Attribute("beforeMinutes").TryToInt32(15);

			// The start time is compared with UtcNow, so it is treated as UTC. By default the
			// notification comes 15 minutes before the action ends.
			DateTime when					= StoreKit.bankActionStartTime.AddSeconds(StoreKit.bankActionTotalTimeSeconds).AddMinutes(-delayMinutes);

			if (when < DateTime.UtcNow)	return;

			var notifContext				= context.AddNotif(this, null);
			notifContext.AddAttribute(NotifAttributes.exactTime)
						.AddAttribute(NotifAttributes.when, when + (DateTime.Now - DateTime.UtcNow))
						.AddAttribute(NotifAttributes.expires, StoreKit.bankActionStartTime.AddSeconds(StoreKit.bankActionTotalTimeSeconds));
		}


		public override void RespondToNotification(LocalNotification notification, SecurityElement element)
		{
			// Tapping the notification opens the bank window.
			GUIWndBank.ShowBank();
		}
		#endregion
	}

	
	/// <summary>
	/// Скидка
	/// </summary>
	private class SaleHandler2 : SaleHandler
	{
		#region Construction
		public SaleHandler2()
		{
		}
		#endregion
	}


	private class InitialHandler : LocalNotificationHandlerImpl
	{
		#region Construction
		public InitialHandler()
		{
		}
		#endregion

		#region LocalNotificationHandler impl
		/// <summary>
		/// Stays true until the tutorial has started.
		/// </summary>
		public static bool IsActual
		{
			get
			{
				return !Tutorial.IsTutorStarted();
			}
		}

		#endregion

		#region LocalNotificationHandlerImpl impl
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			if (IsActual)
			{
                // The delay comes from the offset attribute, in seconds. Without it,
                // Random.Range(1, 5) returns 1 to 4, so the delay is 60, 120, 180 or 240 seconds.
                // The random value is drawn even when offset is present.
                context.AddNotif(this).AddAttribute(NotifAttributes.exactTime)
                    .AddAttribute(NotifAttributes.when, DateTime.Now.AddSeconds(element.Attribute("offset").TryToInt32(UnityEngine.Random.Range(1, 5) * 60)));
            }
		}
		#endregion
	}


	private abstract class BaseDailyBonusReady : LocalNotificationHandlerImpl
	{
		#region Construction
		protected BaseDailyBonusReady()
		{
		}
		#endregion

		#region Properties
		protected int			coinsProfit		{ get;			private set; }
		#endregion

		#region Protected
		/// <summary>
		/// Returns whether the upcoming bonus, or the current one if it is already available, is of
		/// dayType. For a money day it also stores the coin amount in coinsProfit and returns false
		/// when that is zero or less. The handler instance is shared, so coinsProfit only holds for
		/// the call that just set it.
		/// </summary>
		protected bool IsReady(eDBNextDayType dayType, out DateTime? nextBonus)
		{
			nextBonus = DailyBonusLoader.GetTimeToNextBonus();
			if (nextBonus != null)
			{
				// DailyBonus
				if (nextBonus.Value > DateTime.Now)
				{
					// Будет доступен в будущем
					if (DailyBonusLoader.GetNextDayType() == eDBNextDayType.MONEY)
					{
						coinsProfit			= DailyBonusLoader.GetNextDayCoinsProfit();
						if (coinsProfit <= 0)
						{
							return false;
						}
					}
					return DailyBonusLoader.GetNextDayType() == dayType;
				}

				// Доступен сейчас
				if (DailyBonusLoader.curDayType == eDBNextDayType.MONEY)
				{
					coinsProfit				= DailyBonusLoader.curDayCoinsProfit;
					if (coinsProfit <= 0)																return false;
				}
				return DailyBonusLoader.curDayType == dayType;
			}
			return false;
		}
		#endregion
	}


	private class DailyBonusReady : BaseDailyBonusReady
	{
		#region Construction
		public DailyBonusReady()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			DateTime? nextBonus;
			if (IsReady(eDBNextDayType.MONEY, out nextBonus))
			{
				var parameters				= new Dictionary<string, object> { { "DailyBonusProfit", coinsProfit } };
				var notifContext			= context.AddNotif(this, parameters);
				// The periodic flag keeps this out of reminder candidates. GetSheduled moves a
				// past bonus time to the start of the next interval.
				notifContext.AddAttribute(NotifAttributes.periodic)
							.AddAttribute(NotifAttributes.when, nextBonus.Value)
							.AddAttribute(NotifAttributes.coins, coinsProfit);
			}
		}


		#endregion
	}


	private class DailyBonusReadyKey : BaseDailyBonusReady
	{
		#region Construction
		public DailyBonusReadyKey()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			DateTime? nextBonus;
			if (IsReady(eDBNextDayType.KEY, out nextBonus))
			{
				var notifContext		= context.AddNotif(this);
				notifContext.AddAttribute(NotifAttributes.periodic)
							.AddAttribute(NotifAttributes.when, nextBonus.Value);
			}
		}
		#endregion
	}


	private class DailyBonusReadyChest : BaseDailyBonusReady
	{
		#region Construction
		public DailyBonusReadyChest()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			DateTime? nextBonus;
			if (IsReady(eDBNextDayType.CHEST, out nextBonus))
			{
				var notifContext		= context.AddNotif(this);
				notifContext.AddAttribute(NotifAttributes.periodic)
							.AddAttribute(NotifAttributes.when, nextBonus.Value);
			}
		}
		#endregion
	}


	private class DailyBonusExpires : LocalNotificationHandlerImpl
	{
		#region Construction
		public DailyBonusExpires()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			// The expiry warning is skipped while either dolphin action is offered.
			bool dolphinPurchaseIsAvailable	= SelnoMex.Actions.GetActionById(SelnoMex.ActionType.ActionDolphin) != null
														|| SelnoMex.Actions.GetActionById(SelnoMex.ActionType.ActionDolphinPropose) != null;
			var nextBonus					= DailyBonusLoader.GetTimeToNextBonus();
			if (nextBonus != null)
			{
			// The warning fires 12 hours after the bonus becomes available, only if that moment is
			// still ahead. For example, a bonus at 09:00 gives 21:00.
			if (DateTime.Now < nextBonus.Value.AddHours(12) && !dolphinPurchaseIsAvailable)
				{
					var notifContext		= context.AddNotif(this);
					notifContext.AddAttribute(NotifAttributes.periodic)
								.AddAttribute(NotifAttributes.when, nextBonus.Value.AddHours(12));
				}
			}
		}
		#endregion
	}


	private class RubyProductionComplete : LocalNotificationHandlerImpl
	{
		#region Construction
		public RubyProductionComplete()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			var rubyReady = DailyBonusLoader.GetTimeRubyReady();
			if (rubyReady != null)
			{
				// The ruby farm tile is the context object, so the default SetupGameData stores
				// its id and a tap shows an arrow to it.
				var notifContext = context.AddNotif(this, null, DailyBonusLoader.GetRubyFarmTile());
				notifContext.AddAttribute(NotifAttributes.periodic)
							.AddAttribute(NotifAttributes.when, rubyReady.Value);
			}
		}
		#endregion
	}


	private class ActionDolphinProposeExpire : LocalNotificationHandlerImpl
	{
		#region Construction
		public ActionDolphinProposeExpire()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			var timeLeft = SelnoMex.Actions.GetTimeToEndOfActionById(SelnoMex.ActionType.ActionDolphinPropose);
			if (timeLeft != null)
			{
				// Applies only with more than two hours (7200 s) left. It fires two hours before
				// the end and expires at the end. For example, 10000 s left gives when = now +
				// 2800 s.
				if (timeLeft > 7200)
				{
					var notifContext = context.AddNotif(this);
					notifContext.AddAttribute(NotifAttributes.exactTime)
								.AddAttribute(NotifAttributes.when, DateTime.Now.AddSeconds(timeLeft.Value - 7200))
								.AddAttribute(NotifAttributes.expires, DateTime.Now.AddSeconds(timeLeft.Value));
				}
			}
		}
		#endregion
	}


	private class ActionDolphinContentExpireRubies : LocalNotificationHandlerImpl
	{
		#region Construction
		public ActionDolphinContentExpireRubies()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			// The four dolphin handlers split on the prize mix, so at most one matches a given
			// dolphin. This one needs rubies, no coins and no items; the coins variant needs coins
			// too; the inventory variants need items, with or without coins.
			var dolphin = (ActionDolphin)SelnoMex.Actions.GetActionById(SelnoMex.ActionType.ActionDolphin);

			if (dolphin != null)
			{
				var nextBonus				= DailyBonusLoader.GetTimeToNextBonus();
				bool hasPrizeItems			= dolphin.prizeItems != null && dolphin.prizeItems.Count > 0;

				if (nextBonus != null && dolphin.prizeCoins <= 0 && dolphin.prizeRubies > 0 && !hasPrizeItems)
				{
					DateTime? timeLeft = null;

					// While time remains today the notification fires at the next bonus. With more
					// than one day left it fires a day after that. Otherwise nothing is added. The
					// notification expires 24 hours after it fires.
					if (dolphin.timeLeft > 0)
					{
						timeLeft = nextBonus;
					}
					else if (dolphin.daysLeft > 1)
					{
						timeLeft = nextBonus.Value.AddSeconds(86400);
					}

					if (timeLeft != null && timeLeft > DateTime.Now)
					{
						var parameters			= new Dictionary<string, object> { { "actiondolphinprofit_rubies", dolphin.prizeRubies } };
						var notifContext		= context.AddNotif(this, parameters);
						notifContext.AddAttribute(NotifAttributes.exactTime)
									.AddAttribute(NotifAttributes.when, timeLeft.Value);
						notifContext.AddAttribute(NotifAttributes.expires, timeLeft.Value.AddSeconds(86400));
					}
				}
			}			
		}
		#endregion

	}

	private class ActionDolphinContentExpireRubiesCoins : LocalNotificationHandlerImpl
	{
		#region Construction
		public ActionDolphinContentExpireRubiesCoins()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			var dolphin = (ActionDolphin)SelnoMex.Actions.GetActionById(SelnoMex.ActionType.ActionDolphin);

			if (dolphin != null)
			{
				var nextBonus				= DailyBonusLoader.GetTimeToNextBonus();
				bool hasPrizeItems			= dolphin.prizeItems != null && dolphin.prizeItems.Count > 0;

				if (nextBonus != null && dolphin.prizeCoins > 0 && dolphin.prizeRubies > 0 && !hasPrizeItems)
				{
					DateTime? timeLeft = null;

					if (dolphin.timeLeft > 0)
					{
						timeLeft = nextBonus;
					}
					else if (dolphin.daysLeft > 1)
					{
						timeLeft = nextBonus.Value.AddSeconds(86400);
					}

					if (timeLeft != null && timeLeft > DateTime.Now)
					{
						var parameters			= new Dictionary<string, object> { { "actiondolphinprofit_rubies", dolphin.prizeRubies }, { "actiondolphinprofit_silver", dolphin.prizeCoins } };
						var notifContext		= context.AddNotif(this, parameters);
						notifContext.AddAttribute(NotifAttributes.exactTime)
									.AddAttribute(NotifAttributes.when, timeLeft.Value);
						notifContext.AddAttribute(NotifAttributes.expires, timeLeft.Value.AddSeconds(86400));
					}
				}
			}
		}
		#endregion
	}


	private class ActionDolphinContentExpireInventoryRubies : LocalNotificationHandlerImpl
	{
		#region Construction
		public ActionDolphinContentExpireInventoryRubies()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			var dolphin = (ActionDolphin)SelnoMex.Actions.GetActionById(SelnoMex.ActionType.ActionDolphin);

			if (dolphin != null)
			{
				var nextBonus				= DailyBonusLoader.GetTimeToNextBonus();
				bool hasPrizeItems			= dolphin.prizeItems != null && dolphin.prizeItems.Count > 0;

				if (dolphin != null && nextBonus != null && hasPrizeItems && dolphin.prizeCoins <= 0)
				{
					DateTime? timeLeft = null;

					if (dolphin.timeLeft > 0)
					{
						timeLeft = nextBonus;
					}
					else if (dolphin.daysLeft > 1)
					{
						timeLeft = nextBonus.Value.AddSeconds(86400);
					}

					if (timeLeft != null && timeLeft > DateTime.Now)
					{
						var parameters			= new Dictionary<string, object> { { "actiondolphinprofit_inventory", dolphin.prizeItems.Count }, { "actiondolphinprofit_rubies", dolphin.prizeRubies } };
						var notifContext		= context.AddNotif(this, parameters);
						notifContext.AddAttribute(NotifAttributes.exactTime)
									.AddAttribute(NotifAttributes.when, timeLeft.Value);
						notifContext.AddAttribute(NotifAttributes.expires, timeLeft.Value.AddSeconds(86400));
					}
				}
			}
		}
		#endregion
	}

	private class ActionDolphinContentExpireInventoryRubiesCoins : LocalNotificationHandlerImpl
	{
		#region Construction
		public ActionDolphinContentExpireInventoryRubiesCoins()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			var dolphin = (ActionDolphin)SelnoMex.Actions.GetActionById(SelnoMex.ActionType.ActionDolphin);

			if (dolphin != null)
			{
				var nextBonus				= DailyBonusLoader.GetTimeToNextBonus();
				bool hasPrizeItems			= dolphin.prizeItems != null && dolphin.prizeItems.Count > 0;

				if (dolphin != null && nextBonus != null && hasPrizeItems && dolphin.prizeCoins > 0)
				{
					DateTime? timeLeft = null;

					if (dolphin.timeLeft > 0)
					{
						timeLeft = nextBonus;
					}
					else if (dolphin.daysLeft > 1)
					{
						timeLeft = nextBonus.Value.AddSeconds(86400);
					}

					if (timeLeft != null && timeLeft > DateTime.Now)
					{
						var parameters			= new Dictionary<string, object> { { "actiondolphinprofit_inventory", dolphin.prizeItems.Count }, { "actiondolphinprofit_rubies", dolphin.prizeRubies }, { "actiondolphinprofit_silver", dolphin.prizeCoins } };
						var notifContext		= context.AddNotif(this, parameters);
						notifContext.AddAttribute(NotifAttributes.exactTime)
									.AddAttribute(NotifAttributes.when, timeLeft.Value);
						notifContext.AddAttribute(NotifAttributes.expires, timeLeft.Value.AddSeconds(86400));
					}
				}
			}
		}
		#endregion
	}

	private class Retention : StubHandlerImpl, IRemindNotifGenerator
	{
		#region Construction
		public Retention()
		{
		}
		#endregion

		#region IRemindNotifGenerator impl
		IEnumerable<NotificationTemplate> IRemindNotifGenerator.Generate(List<NotificationTemplate> sheduled,
                                                                         LocalNotificationEntry entry)
		{
			// Ids start at the startId attribute, default 30, and increase by one per reminder.
			int startId = entry.XmlNode.Attribute("startId").TryToInt32(30);

		    TextSelector textSelector = new TextSelector(this, sheduled, entry);

			Dictionary<string, object> param = new Dictionary<string, object>(Comparer);

            // The countdown is not reset after a success, so the tenth null selection over the
            // whole run ends generation. GetSheduled also stops pulling once intervals pass its
            // seven-day limit.
            int failCountDown = 10;

			while (true)
			{
				TextSelection selection = textSelector.GetNextText(param);

				if (selection == null)
				{
				    failCountDown--;
                    if(failCountDown <= 0)
                        break;
                    continue;
				}

				// Формируем нотификацию
				var ln = new LocalNotification(startId++, selection.text)
							{
								EntryId			= entry.Id,
								Title			= entry.MakeHeader(selection.text),
								Image			= selection.image,
								Tag				= selection.locId
							};
				// Priority tune is 0, and no context object is given, so SetupGameData receives
				// null.
				yield return new NotificationTemplate(entry, ln, null, 0);
			}
		}
		#endregion
		
		#region Private
		private class TextSelection
		{
			public string								locId;
			public string								text;
			public string								image;
		}


		/// <summary>
		/// Chooses reminder texts. In continuous mode it walks the scheduled candidates once,
		/// highest priority first, and writes each one's message into "rest". After that, or from
		/// the start when no candidates exist, it uses random mode.
		/// </summary>
		private class TextSelector
		{
			private List<NotificationTemplate>				_shedule;
			private List<TextSelection>						_alreadySelected;

			LocalNotificationEntry							_entry;
			private bool									_randomMode;
			private int										_textNum;

			public TextSelector(Retention retention, List<NotificationTemplate> shedule, LocalNotificationEntry entry)
			{
				_alreadySelected			= new List<TextSelection>();

				_entry						= entry;
				// ExactTime here is the entry's exactTime XML attribute. Candidates from entries
				// marked that way are left out.
				_shedule					= new List<NotificationTemplate>(shedule.Where(x => !x.ExactTime));
				_shedule.Sort((x, y) => y.Priority - x.Priority);
				_randomMode					= _shedule.Count == 0;
			}

			public TextSelection GetNextText(Dictionary<string, object> param)
			{
				return getNextTextUnique(param) ?? getNextText(param);
			}


			/// <summary>
			/// Makes up to five attempts to find a selection that Contains reports as not yet used,
			/// and records it. If all fail, GetNextText falls back to a plain selection.
			/// </summary>
			private TextSelection getNextTextUnique(Dictionary<string, object> param, int trials = 5)
			{
				for (int i = 0; i != trials; ++i)
				{
					TextSelection ret = getNextText(param);
                    if (ret != null)
					{
                        if (_alreadySelected.Contains(ret) == false)
						{
							_alreadySelected.Add(ret);
							return ret;
						}
					}
				}
				return null;
			}


			private TextSelection getNextText(Dictionary<string, object> param)
			{
				return _randomMode ? getRandomText(param) : getContunuosText(param);
			}


			private TextSelection getRandomText(Dictionary<string, object> param)
			{
				// Half the time it tries the continuous path first. With no candidates that path
				// returns null, and the random choice below runs.
				if (UnityEngine.Random.value > 0.5)
				{
					TextSelection ret			= getContunuosText(param);
					if (ret != null)			return ret;
				}

				NotificationTemplate nnotif;
				// With no candidates, "rest" keeps whatever an earlier call stored in the shared
				// parameter dictionary.
				if (_shedule.TryGetRandomElement(out nnotif))
				{
					SetupStringValue(param, "rest", nnotif.Notification.Message);
				}

				var templates = new List<LocIdStringTemplate>(_entry.GetTextTemplates().Where(x => x.Template.IsValid(param)));
				// If any valid template has placeholders, placeholder-free ones are dropped, so
				// texts that can use the parameters win.
				if (templates.Any(t => t.Template.CountTemplates > 0))
				{
					templates.RemoveAll(t => t.Template.CountTemplates == 0);
				}

				LocIdStringTemplate selection;
				if ( ! templates.TryGetRandomElement(out selection))
				{
					return null;
				}

				// Image order: the picked candidate's image, then the template's, then the
				// entry's.
				string image = FirstNotEmpty(nnotif != null ? nnotif.Notification.Image : null, selection.Image, _entry.Image);

				return new TextSelection
					{
						locId = selection.LocId,
						text = selection.Template.ToString(param),
						image = image
					};
			}


			private TextSelection getContunuosText(Dictionary<string, object> param)
			{
				if (_shedule.Count == 0)													return	null;
				// Cycles through the candidates in priority order. For example, with three
				// candidates the calls pick 0, 1 and 2, and after the third _textNum is 3, which
				// switches to random mode.
				NotificationTemplate nnotif			= _shedule[_textNum++ % _shedule.Count];
				if (_textNum >= _shedule.Count)	_randomMode	= true;

				SetupStringValue(param, "rest", nnotif.Notification.Message);

				LocIdStringTemplate selection		= SelectTemplate(_entry.GetTextTemplates(), param);
				if (selection == null)														return null;

				string image		= FirstNotEmpty(nnotif.Notification.Image, selection.Image, _entry.Image);

				return new TextSelection
					{
						locId		= selection.LocId,
						text		= selection.Template.ToString(param),
						image		= image
					};
			}
		}
		#endregion
	}


	private class Crash : LocalNotificationHandlerImpl
	{
		public const string								ENTRY_NAME = "crash";

		#region Construction
		public Crash()
		{
		}
		#endregion

		#region Private
		protected override void PreShedule(ISheduleContext context, SecurityElement element)
		{
			// Defaults: two notifications, the first 12 hours out, the next 12 hours later, each
			// shifted by a random 0 to 7200 seconds. For example, from 10:00 they fall within
			// 22:00–24:00 and the next day's 10:00–12:00.
			int count		= element.Attribute("count").TryToInt32(2);
			int offset		= element.Attribute("offset").TryToInt32(43200);			// 12 часов
			int interval	= element.Attribute("interval").TryToInt32(43200);			// 12 часов
			float scatter	= element.Attribute("scatter").TryToInt32(7200);			// 2 часа

			DateTime when	= DateTime.Now + TimeSpan.FromSeconds(offset);
			for (int i = 0; i < count; ++i)
			{
				var notifContext		= context.AddNotif(this);
				// scatter is a float, so the float Random.Range overload returns any value in the
				// range. These have no exactTime attribute, so GetSheduled still places them in
				// intervals.
				notifContext.AddAttribute(NotifAttributes.when, when + TimeSpan.FromSeconds(UnityEngine.Random.Range(0, scatter)));
				when					+= TimeSpan.FromSeconds(interval);
			}
		}
		#endregion
	}


	#region IntervalInfo

	/// <summary>
	/// Time window read from an interval element. begin and end are offsets from midnight (today)
	/// or from the scheduling moment (now). A positive period makes the window repeat.
	/// </summary>
	[DebuggerDisplay("name={name}, relative={relative}, begin={begin}, end={end}, repeat={repeat}")]
	private class IntervalInfo
	{
		public enum Relatives
		{
			today,
			now
		}

		#region Construction
		public IntervalInfo()
		{

		}
		#endregion

		#region Properties
		public string name			{ get; private set; }
		public Relatives relative	{ get; private set; }
		public TimeSpan begin		{ get; private set; }
		public TimeSpan end			{ get; private set; }
		public TimeSpan period		{ get; private set; }

		public bool isPeriodic		{ get { return period > TimeSpan.Zero; } }
		#endregion

		#region Public
		public const string TagName = "interval";

		public static List<IntervalInfo> LoadFrom(SecurityElement element)
		{
			var intervals		= new List<IntervalInfo>();
			foreach (SecurityElement child in element.Children)
			{
				if (child.Tag != TagName)													continue;

				intervals.Add(FromElement(child));
			}

			return intervals;
		}
		#endregion

		#region Private
		private static IntervalInfo FromElement(SecurityElement element)
		{
			var info	= new IntervalInfo();

			info.name		= element.Attribute("name");
			info.relative	= element.Attribute("relative").TryToEnum(Relatives.today);
			// TimeSpan.Parse throws when begin or end is missing or badly formed.
			info.begin		= TimeSpan.Parse(element.Attribute("begin"));
			info.end		= TimeSpan.Parse(element.Attribute("end"));
			var period		= element.Attribute("period");
			if ( ! string.IsNullOrEmpty(period))
			{
				info.period	= TimeSpan.Parse(period);
			}

			return info;
		}
		#endregion
	}
	#endregion

	#region NotifAttributeInfo

	/// <summary>
	/// Declares an attribute name usable by handlers. AddAttribute rejects names not declared here.
	/// </summary>
	[DebuggerDisplay("{name}: {type}")]
	private class NotifAttributeInfo
	{
		public enum Types
		{
			/// <summary>
			/// Да - нет, наличие атрибута
			/// </summary>
			flag,

			/// <summary>
			/// Время
			/// </summary>
			time,

			/// <summary>
			/// Целое число
			/// </summary>
			integer
		}

		#region Public fields
		public NotifAttributes name;
		public Types type;
		#endregion

		#region Construction

		public NotifAttributeInfo()
		{

		}
		#endregion

		#region Public
		public const string TagName = "attribute";

		/// <summary>
		/// Unknown names, and the name none, throw NotificationConfigConsistencyException.
		/// </summary>
		public static NotifAttributes ToName(string strName)
		{
			NotifAttributes name = strName.TryToEnum(NotifAttributes.none);
			if (name == NotifAttributes.none)
				throw new NotificationConfigConsistencyException("Unknown attribute " + strName);
			return name;
		}


		public static List<NotifAttributeInfo> LoadFrom(SecurityElement element)
		{
			var priorities	= new List<NotifAttributeInfo>();
			foreach (SecurityElement child in element.Children)
			{
				if (child.Tag != TagName)								continue;

				priorities.Add(FromElement(child));
			}

			return priorities;
		}


		private static NotifAttributeInfo FromElement(SecurityElement element)
		{
			var info			= new NotifAttributeInfo();
			info.name			= ToName(element.Attribute("name"));
			info.type			= element.Attribute("type").TryToEnum(Types.flag);
			return info;
		}
		#endregion
	}
	#endregion

	#region SheduleContext

	/// <summary>
	/// Collects candidates from handlers and turns them into dated templates. The constructor gives
	/// each attribute a rank: priority-tree leaves get 0, 1, 2… in document order, and the other
	/// declared attributes continue from leaf count plus 1000. Example: leaves xp, coins, when
	/// become 0, 1, 2, and undeclared-in-tree levelup, periodic become 1003, 1004. A lower rank
	/// sorts first.
	/// </summary>
	private class SheduleContext : ISheduleContext
	{
		#region Construction
		public SheduleContext(Config config, Predicate<LocalNotificationEntry> filter = null, int startDelaySeconds = 0)
		{
			this.config				= config;
			this.filter				= filter;
			// The crash path passes 60 seconds, so its schedule starts a minute ahead.
			this.now				= DateTime.Now + TimeSpan.FromSeconds(startDelaySeconds);
			attributePriorities		= new Dictionary<NotifAttributes, int>();
			namedAttributes			= config.attributes.ToDictionary(a => a.name, a => a);

			int priority = 0;
			foreach (string attributeName in config.priorityTree.GetLeaves().Select(n => n.name))
			{
				attributePriorities[NotifAttributeInfo.ToName(attributeName)] = priority++;
			}

			priority += 1000;
			foreach (NotifAttributeInfo attr in config.attributes)
			{
				if (!attributePriorities.ContainsKey(attr.name))
				{
					attributePriorities[attr.name] = priority++;
				}
			}
		}
		#endregion

		#region Properties
		public Config									config						{ get; private set; }
		public Dictionary<NotifAttributes, int>			attributePriorities			{ get; private set; }
		#endregion

		#region Implementation of ISheduleContext
		INotifContext ISheduleContext.AddNotif(LocalNotificationHandler handler, Dictionary<string, object> parameters,
                                               object contextObject)
		{
			// The entry comes from _curEntry, which GetSheduled sets while each entry's handler
			// runs. A null parameter dictionary becomes an empty one.
			var nc = new NotifContext(this, _curEntry, parameters ?? new Dictionary<string, object>(), contextObject);
			notifContexts.Add(nc);
			return nc;
		}
		#endregion
		#region Collecting notifications

		/// <summary>
		/// Lazy iterator: nothing runs until enumeration. First every selected entry's handler
		/// registers candidates. Exact-time candidates are then emitted at once. The rest are
		/// placed one per interval, in rank order, until the candidates or intervals run out or
		/// seven days pass. Finally the reminder generator fills remaining non-morning intervals.
		/// </summary>
		public IEnumerable<NotificationTemplate> GetSheduled()
		{
			notifContexts.Clear();

			LocalNotificationEntry	remindNofication		= null;
			var				entries							= filter != null ? config.entries.Where(e => filter(e)) : config.entries;
			foreach (var entry in entries)
			{
				_curEntry							= entry;
				entry.PrepareToShedule(this);

				// If several entries use a reminder generator, the last one wins.
				if (entry.Handler is IRemindNotifGenerator)
				{
					remindNofication						= entry;
				}
			}
			_curEntry								= null;

			// Генерируем нотификации с точными данными.
			foreach (var notifContext in notifContexts.Where(n => n.HasAttribute(NotifAttributes.exactTime)))
			{
				var template			= notifContext.GenerateTemplate();
				if (template != null)
				{
					yield return template;
				}
			}
			// Exact-time candidates are removed only after the consumer has taken them, which is
			// why this removal follows the loop.
			notifContexts.RemoveAll(n => n.HasAttribute(NotifAttributes.exactTime));

			if (notifContexts.Count == 0)
			{
				yield break;
			}

			var intervals			= GenerateIntervals();
			var curNow				= now;
			var maxDate				= now + MAXIMUM_PERIOD;
			var remideCandidates	= new List<NotificationTemplate>(notifContexts.Count);
			while (notifContexts.Count > 0 &&
					intervals.Count > 0 &&
					curNow < maxDate)
			{
				// Intervals are recomputed from the fixed now, cut to start no earlier than
				// curNow, and sorted, so intervals[0] is the "first" interval or else the
				// earliest.
				UpdateInterval(intervals, now, curNow);

				var curInterval						= intervals[0];
				if (curInterval.begin > maxDate)
				{
					curNow							= curInterval.end;
					break;
				}

				// Уведомления, которые должны выстрелить в период периодических уведомлений (вечернее окно), помечаются атрибутом periodic_evening
				// Периодические уведомления не помещаются в оставшиеся, если выбор уведомлений был из вечернего окна.
				UpdatePeriodicEvening(notifContexts, curInterval);

				// The sort uses NotifContext.CompareTo on rank-ordered attribute lists. Example:
				// with xp rank 0 and coins rank 1, [xp, when] sorts before [coins, when]. Two xp
				// values sort larger first, and two when values sort earlier first.
				notifContexts.Sort();
				foreach (var n in notifContexts)
				{
					// Candidates due before the window are moved to its start so they can still
					// compete. For example, 14:00 in an 18:00–21:00 window becomes 18:00.
					if (n.when < curInterval.begin)
					{
						n.when						= curInterval.begin;
					}
				}

				// убираем все уведомления, которые уже не имеют смысла
				notifContexts.RemoveAll(nc => nc.expires != default(DateTime) && nc.when >= nc.expires);

				// The list is sorted, so this finds the highest-ranked candidate due inside the
				// window.
				var winNC							= notifContexts.Find(nc => curInterval.begin <= nc.when && nc.when < curInterval.end);
                if (winNC != null)
                {
                    // The "first" interval only accepts candidates with xp. If it has none,
                    // nothing is sent there and the interval is used up.
                    if (curInterval.info.name != INTERVAL_FIRST ||
                        winNC.HasAttribute(NotifAttributes.xp))
                    {
                        var template                    = winNC.GenerateTemplate();
                        if (template != null)
                        {
                            if (!winNC.HasAttribute(NotifAttributes.periodic))
                            {
                                // Periodic candidates are never reminder candidates.
                                remideCandidates.Add(template);
                            }
                            yield return template;
                        }

                        notifContexts.Remove(winNC);

                        // Removing the chained children stops superseded parts of a production
                        // chain from being sent later.
                        foreach (var wnr in winNC.GetChildrenRecuresive())
                        {
                            notifContexts.Remove(wnr);
                        }
                        // When no text fits, the winner is already removed and the same interval
                        // is tried again with the next candidate.
                        if (template == null)
                            continue;
                    }
                }
				curNow								= curInterval.end;
				// Periodic intervals stay; the next UpdateInterval moves them past curNow.
				if (!intervals[0].info.isPeriodic)
				{
					intervals.RemoveAt(0);
				}
			}

			if (curNow >= maxDate)
			{
				yield break;
			}

			// Дошлем оставшиеся по регламенту.
			// "В следующие дни сервис отправляет напоминания с историями и советами в любое время на свой выбор в диапазоне между утром и вечером"
			List<Interval> remindIntervals	= intervals.Where(i => i.info.name != INTERVAL_MORNING).ToList();
			if (remindIntervals.Count > 0 && remindNofication != null)
			{
				UpdateInterval(remindIntervals, now, curNow);
				var remider						= remindNofication.Handler as IRemindNotifGenerator;
				foreach (var remindNC in remider.Generate(remideCandidates, remindNofication))
				{
					var remindInterval			= remindIntervals[0];
					if (remindInterval.begin > maxDate)								break;
					// Random.Range with ints excludes the maximum. For example, a 10:00–20:00
					// window gives a random minute from 0 to 599 after 10:00.
					remindNC.Notification.When	= remindInterval.begin + TimeSpan.FromMinutes(UnityEngine.Random.Range(0, (int)(remindInterval.end - remindInterval.begin).TotalMinutes));
					yield return remindNC;
					// curNow jumps to midnight after the window ends, and intervals are recomputed
					// before the next reminder.
					curNow						= (remindInterval.end + TimeSpan.FromDays(1)).Date;
					UpdateInterval(remindIntervals, now, curNow);
				}
			}
		}
		#endregion

		#region Static helpers
		/// <summary>
		/// The result of UpdatePeriodic is not checked, so intervals that ended stay in the list
		/// with their last begin.
		/// </summary>
		private static void UpdateInterval(List<Interval> intervals, DateTime baseNow, DateTime curNow)
		{
			foreach (var interval in intervals)
			{
				interval.UpdatePeriodic(baseNow, curNow);
			}
			intervals.Sort();
		}


		/// <summary>
		/// Periodic candidates due inside the evening window get the periodic_evening flag and lose
		/// it otherwise. Since the flag has a rank, it changes how they sort.
		/// </summary>
		private static void UpdatePeriodicEvening(IEnumerable<NotifContext> notifContexts, Interval curInterval)
		{
			foreach (var nc in notifContexts.Where(n => n.HasAttribute(NotifAttributes.periodic)))
			{
				if (curInterval.info.name == INTERVAL_EVENING && curInterval.begin <= nc.when && nc.when < curInterval.end)
				{
					if ( ! nc.HasAttribute(NotifAttributes.periodic_evening))
					{
						nc.AddAttribute(NotifAttributes.periodic_evening);
					}
				}
				else
				{
					nc.RemoveAttribute(NotifAttributes.periodic_evening);
				}
			}
		}
		#endregion

		#region Private
		/// <summary>
		/// Генерируем интервалы. Использование классов было вызвано необходимостью иметь член класса,
		/// который будет обновлять время относительно текущего. Мы вначале работы со всеми нужными
		/// переменными, устанавливаем время 'now', после чего пересчитываем интервалы. Теперь можно
		/// пользоваться.
		/// </summary>
		private List<Interval> GenerateIntervals()
		{
			// Each interval starts from its config and is fixed against now before use.
			var intervals	= new List<Interval>(config.intervals.Count);
			foreach (var intervalInfo in config.intervals)
			{
				var interval	= new Interval(intervalInfo);
				interval.UpdatePeriodic(now, now);
				intervals.Add(interval);
			}
			return intervals;
		}
		#endregion

		private List<NotifContext> notifContexts = new List<NotifContext>();
		private readonly TimeSpan MAXIMUM_PERIOD = TimeSpan.FromDays(7.0d);

		#region Intervals
		private const string INTERVAL_FIRST			= "first";
		private const string INTERVAL_MORNING		= "morning";
		private const string INTERVAL_EVENING		= "evening";
		#endregion


		#region Private
		/// <summary>
		/// One attribute on a candidate. Values of the same attribute compare ascending for
		/// DateTime and descending otherwise, so earlier times and larger amounts come first.
		/// Different attributes compare by rank. Flag values are all true and compare equal.
		/// </summary>
		[DebuggerDisplay("name={attibute.name}, value={value}")]
		private class NotifAttributeValue : IComparable
		{
			public SheduleContext					context;
			public NotifAttributeInfo				attibute;
			public object							value;

			public NotifAttributeValue()
			{
			}
			#region IComparable impl
			public int CompareTo(object obj)
			{
				NotifAttributeValue other = (NotifAttributeValue)obj;
				if (attibute.name == other.attibute.name)
				{
					if (value is DateTime)
					{
						return ((IComparable)value).CompareTo((IComparable)other.value);
					}
					else
					{
						return ((IComparable)other.value).CompareTo((IComparable)value);
					}
				}
				else
				{
					return context.attributePriorities[attibute.name] - context.attributePriorities[other.attibute.name];
				}
			}
			#endregion
		}

		/// <summary>
		/// One candidate notification. when and expires are taken from their attributes as they are
		/// added. The attribute list is kept sorted by rank so that CompareTo can walk it in order.
		/// </summary>
		[DebuggerDisplay("name={entry.Handler.GetType().Name}, when={when}, expires={expires}, priorValue={priorValue}")]
		private class NotifContext : INotifContext, IComparable<NotifContext>
		{
			private SheduleContext									owner;
			private List<NotifContext>								children;
			private HashSet<NotifAttributes>						hasAttributes		= new HashSet<NotifAttributes>();
			private List<NotifAttributeValue>						attributes			= new List<NotifAttributeValue>();

			public NotifContext(SheduleContext owner, LocalNotificationEntry entry, Dictionary<string, object> parameters, object contextObject)
			{
				this.owner				= owner;
				this.entry				= entry;
				this.parameters			= parameters;
				this.contextObject		= contextObject;
			}

			public LocalNotificationEntry							entry					{ get; private set; }
			public Dictionary<string, object>						parameters				{ get; private set; }
			public object											contextObject			{ get; private set; }

			public DateTime											when					{ get; set; }
			public DateTime											expires					{ get; private set; }

			public NotifAttributeValue								priorValue				{ get { return attributes.Count > 0 ? attributes[0] : null; } }


			/// <summary>
			/// Returns null when no when was set or no text template is valid. The entry id used
			/// here is replaced by a sequence id in SheduleNotifications.
			/// </summary>
			public NotificationTemplate GenerateTemplate()
			{
				if (when == default(DateTime))
				{
					return null;
				}

				var template			= SelectTemplate(entry.GetTextTemplates(), parameters);
				if (template == null)
				{
					return null;
				}

				if (template.Template == null)
					throw new NullReferenceException("template.Template");
				string text				= template.Template.ToString(parameters);
				string title			= entry.MakeHeader(text, parameters);
				string image			= FirstNotEmpty(template.Image, entry.Image);
				LocalNotification ln	= new LocalNotification(entry.Id, text)
											{
												EntryId		= entry.Id,
												Image		= image
											};
				ln.Title				= title;
				ln.When					= when;
				ln.Tag					= template.LocId;

				if (expires != default(DateTime))
				{
					ln.ExpirationTime	= expires;
				}
				return new NotificationTemplate(entry, ln, contextObject);
			}


			/// <summary>
			/// Undeclared and repeated attributes are reported and ignored. A missing value becomes
			/// true. Returns this so calls can be chained.
			/// </summary>
			public INotifContext AddAttribute(NotifAttributes attributeName, object attributeValue = null)
			{
				NotifAttributeInfo attributeInfo;
				if (!owner.namedAttributes.TryGetValue(attributeName, out attributeInfo))
				{
					LogMonitor.ReportError("Undefined attribute " + attributeName, true);
				}
				else if (!hasAttributes.Contains(attributeName))
				{
					hasAttributes.Add(attributeName);
					Add(new NotifAttributeValue
					{
						context		= owner,
						attibute	= attributeInfo,
						value		= attributeValue ?? true
					});
				}
				else
				{
					LogMonitor.ReportError(string.Format("Attribute {0} is already added. Ignored", attributeName), true);
				}
				return this;
			}


			public void AddChild(INotifContext child)
			{
				if (children == null)
				{
					children = new List<NotifContext>(1);
				}
				// The cast accepts only NotifContext instances.
				children.Add((NotifContext)child);
			}


			/// <summary>
			/// Depth-first: each child is yielded before its own descendants.
			/// </summary>
			public IEnumerable<NotifContext> GetChildrenRecuresive()
			{
				if (children != null)
				{
					foreach (var child in children)
					{
						yield return child;

						foreach (var grch in child.GetChildrenRecuresive())
						{
							yield return grch;
						}
					}
				}
			}


			public bool HasAttribute(NotifAttributes name)
			{
				return hasAttributes.Contains(name);
			}


			public void RemoveAttribute(NotifAttributes name)
			{
				if (hasAttributes.Remove(name))
				{
					attributes.RemoveAll(av => av.attibute.name == name);
				}
			}

			/// <summary>
			/// when and expires must be DateTime values or the cast throws. BinarySearch's
			/// complement gives the insert position that keeps the list sorted.
			/// </summary>
			void Add(NotifAttributeValue value)
			{
				if (value.attibute.name == NotifAttributes.when)
				{
					when			= (DateTime)value.value;
				}
				else if (value.attibute.name == NotifAttributes.expires)
				{
					expires			= (DateTime)value.value;
				}
				int position		= attributes.BinarySearch(value);
				if (position < 0)
				{
					attributes.Insert(~position, value);
				}
				else
				{
					LogMonitor.ReportError(string.Format("Attribute with name {0} is already added", value.attibute.name), true);
					attributes[position]	= value;
				}
			}


			/// <summary>
			/// A candidate without attributes sorts after one with attributes. Otherwise the first
			/// differing pair decides, and when one list is a prefix of the other, the shorter list
			/// comes first.
			/// </summary>
			public int CompareTo(NotifContext other)
			{
				if (other.attributes.Count == 0)									return -1;
				if (attributes.Count == 0)											return +1;

				int count			= Mathf.Min(attributes.Count, other.attributes.Count);
				for (int i = 0; i < count; ++i)
				{
					int result		= attributes[i].CompareTo(other.attributes[i]);
					if (result != 0)												return result;
				}

				return attributes.Count.CompareTo(other.attributes.Count);
			}
		}

		/// <summary>
		/// Concrete dates for one IntervalInfo, recomputed against a base time and a cursor.
		/// </summary>
		[DebuggerDisplay("name={info.name}, begin={begin}, end={end}")]
		private class Interval : IComparable<Interval>
		{
			public Interval(IntervalInfo info)
			{
				this.info = info;
			}

			public IntervalInfo info					{ get; private set; }
			public DateTime		begin					{ get; private set; }
			public DateTime		end						{ get; private set; }

			public bool UpdatePeriodic(DateTime baseNow, DateTime curNow)
			{
				Initialize(baseNow);

				if (info.isPeriodic)
				{
					if (end <= curNow)
					{
						// Moves end forward by the fewest whole periods that put it after curNow.
						// Example: a daily 18:00–21:00 window, base Monday, curNow Tuesday 22:00.
						// The difference is 25 h, (25 h + 24 h) / 24 h = 2 in integer division, so
						// end becomes Wednesday 21:00 and begin Wednesday 18:00.
						long nextCycle	= ((curNow - end).Ticks + info.period.Ticks) / (info.period.Ticks);
						end				+= new TimeSpan(info.period.Ticks * nextCycle);
					}
					begin				= end - (info.end - info.begin);
				}
				else if (end <= curNow)
				{
					// Returns false for a one-off window that has ended, leaving begin unchanged.
					return false;
				}

				if (begin < curNow) begin = curNow;
				return true;
			}


			/// <summary>
			/// The "first" interval sorts ahead of all others. The rest sort by begin, then by end.
			/// </summary>
			public int CompareTo(Interval other)
			{
				if (info.name == INTERVAL_FIRST)			return -1;
				if (other.info.name == INTERVAL_FIRST)		return 1;
				if (begin < other.begin)					return -1;
				else if (begin > other.begin)				return 1;
				if (end < other.end)						return -1;
				else if (end > other.end)					return 1;
				return 0;
			}


			private void Initialize(DateTime now)
			{
				// For example, relative now with begin 0:10 and end 1:00 at 10:00 gives
				// 10:10–11:00. Relative today uses midnight of that date instead.
				DateTime baseTime	= info.relative == IntervalInfo.Relatives.today ? now.Date : now;
				begin				= baseTime + info.begin;
				end					= baseTime + info.end;
			}
		}
		#endregion

		#region Private
		private DateTime										now;

		private Dictionary<NotifAttributes, NotifAttributeInfo>	namedAttributes;
		private Predicate<LocalNotificationEntry>				filter;
		#endregion

		private LocalNotificationEntry	_curEntry;
	}
	#endregion

	#region PriorityNode

	/// <summary>
	/// Tree copy of the lines element. A node's name is its tag, and leaves have null children.
	/// </summary>
	[DebuggerDisplay("name={name}, count={debuggerChildrenCount}")]
	private class PriorityNode
	{
		#region Construction
		private PriorityNode()
		{
		}
		#endregion

		#region Properties
		public string name						{ get; private set; }
		public List<PriorityNode> children		{ get; private set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int debuggerChildrenCount		{ get { return children != null ? children.Count : 0; } }
		#endregion

		#region Public
		/// <summary>
		/// Depth-first search for the first node whose tag equals name.
		/// </summary>
		public PriorityNode Find(string name)
		{
			if (this.name == name)				return this;

			foreach (var ch in children)
			{
				var node						= ch.Find(name);
				if (node != null)				return node;
			}

			return null;
		}


		/// <summary>
		/// Yields leaves in document order below this node, never the node itself. SheduleContext
		/// ranks attributes in this order.
		/// </summary>
		public IEnumerable<PriorityNode> GetLeaves()
		{
			foreach (var ch in children)
			{
				if (ch.children == null)
				{
					yield return ch;
					continue;
				}

				foreach (var leaf in ch.GetLeaves())
				{
					yield return leaf;
				}
			}
		}


		public static PriorityNode FromElement(SecurityElement element)
		{
			var node		= new PriorityNode();

			node.name		= element.Tag;
			if (element.Children != null && element.Children.Count > 0)
			{
				node.children	= new List<PriorityNode>();
				foreach (SecurityElement ch in element.Children)
				{
					node.children.Add(FromElement(ch));
				}
			}

			return node;
		}
		#endregion
	}
	#endregion

	#region Private
	private interface ISheduleModifier
	{
		void Modify(List<NotificationTemplate> shedule, LocalNotificationEntry entry);
	}

	private class NotificationConfigConsistencyException : Exception
	{
		public NotificationConfigConsistencyException(string message)
			: base(message)
		{
		}
	}


	#region INotifPrecedence

	/// <summary>
	/// The only view of a candidate that handlers get: attributes plus chaining.
	/// </summary>
	private interface INotifContext
	{
		INotifContext AddAttribute
			(NotifAttributes attributeName, object attributeValue = null);


		void AddChild(INotifContext child);
	}
	#endregion

	#region IRemindNotifGenerator

	/// <summary>
	/// Yields reminder templates lazily. The caller sets When on each one and stops pulling when it
	/// runs out of room.
	/// </summary>
	private interface IRemindNotifGenerator
	{
		IEnumerable<NotificationTemplate> Generate(List<NotificationTemplate> sheduleCore, LocalNotificationEntry entry);
	}
	#endregion

	#region ISheduleContext

	private interface ISheduleContext
	{
		INotifContext AddNotif(LocalNotificationHandler handler, Dictionary<string, object> parameters = null, object contextObject = null);
	}
	#endregion

	/// <summary>
	/// Each value is a single bit; periodic_evening is 2048, that is 1 &lt;&lt; 11. Scheduling
	/// order comes from config ranks, not from these values.
	/// </summary>
	[Flags]
	private enum NotifAttributes : uint
	{
		none				= 0,
		exactTime			= 1 << 0,
		when				= 1 << 1,
		expires				= 1 << 2,
		levelup				= 1 << 3,
		xp					= 1 << 4,
		rubies				= 1 << 5,
		coins				= 1 << 6,
		production			= 1 << 7,
		residence			= 1 << 8,
		attraction			= 1 << 9,
		periodic            = 1 << 10,
		periodic_evening = 1024 * 2,
		priority            = 1 << 12
	}
	#endregion

    #region WWWLocalCache
    /// <summary>
    /// Downloads notification images into a folder under persistentDataPath. Each file is named by
    /// the MD5 of its URL plus the URL's extension, and loadedUrls records which URLs have a local
    /// file.
    /// </summary>
    private class WWWLocalCache
    {
        public WWWLocalCache(string folderName)
        {
            this.folderName = folderName;
        }


        public string folderName    { get; private set; }


        public string folderPath
        {
            get
            {
                return Path.Combine(Application.persistentDataPath, folderName);
            }
        }


        public bool IsLoaded(string url)
        {
            return loadedUrls.Contains(url);
        }


        public string GetFilePath(string url)
        {
            // For example, ".../a.png" maps to "<md5>.png" in the folder. Backslashes are replaced
            // so the path uses forward slashes.
            return Path.Combine(folderPath, Digest.MD5(url) + GetExt(url)).Replace('\\', '/');
        }


        public string GetLocalUrl(string url)
        {
            return "file://" + GetFilePath(url);
        }


        public void UpdateCache(IEnumerable<string> urls)
        {
            CoroutineHelper.StartCoroutineWrapper(UpdateCacheRoutine(urls));
        }


        /// <summary>
        /// Retries until every URL is stored. While the network is down it checks every 10 seconds.
        /// A failed download is skipped for this pass, and after a pass with failures it waits 60
        /// seconds before retrying only the missing URLs. A failed save stops the whole routine.
        /// </summary>
        private IEnumerator UpdateCacheRoutine(IEnumerable<string> urls)
        {
            UpdateLoadedUrls(urls);

            while (true)
            {
                bool allSucceeded = true;

                foreach (var url in urls)
                {
                    if (IsLoaded(url))
                    {
                        continue;
                    }

                    while (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        yield return new WaitForSeconds(10.0f);
                    }

                    string filePath = GetFilePath(url);
                    Log.Write("WWWLocalCache", "Loading url='{0}' to filePath='{1}'", url, filePath);
                    WWW www = new WWW(url);
                    yield return www;

                    if (!string.IsNullOrEmpty(www.error))
                    {
                        allSucceeded = false;
                        Log.Write("WWWLocalCache", "FAILED loading '{0}' with error: {1}", url, www.error);
                        continue;
                    }

                    if (!SaveFile(filePath, www.bytes))
                    {
                        LogMonitor.ReportError(string.Format("Cannot save '{0}' to file '{1}'. Caching is STOPPED", url, filePath), true);
                        yield break;
                    }

                    loadedUrls.Add(url);
                }

                if (allSucceeded)
                {
                    break;
                }

                yield return new WaitForSeconds(60.0f);
            }
        }


        private void UpdateLoadedUrls(IEnumerable<string> urls)
        {
            bool connected      = Application.internetReachability != NetworkReachability.NotReachable;

            // While online, a folder created more than a day ago is deleted so images download
            // again. Offline, old files are kept.
            bool oldCache       = Directory.Exists(folderPath) && (new DirectoryInfo(folderPath)).CreationTimeUtc.AddDays(1) < DateTime.UtcNow;

            if (connected && oldCache)
            {
                Directory.Delete(folderPath, true);
            }

            Directory.CreateDirectory(folderPath);

            foreach (var url in urls)
            {
                var filePath = GetFilePath(url);
                if (File.Exists(filePath))
                {
                    loadedUrls.Add(url);
                }
            }
        }


        /// <summary>
        /// Any exception while writing returns false, which stops UpdateCacheRoutine.
        /// </summary>
        private bool SaveFile(string filePath, byte[] data)
        {
            try
            {
                File.WriteAllBytes(filePath, data);
            }
            catch (Exception)
            {
                Log.Write("WWWLocalCache", "SaveFile({0},..) - cannot save file. Return false", filePath);
                return false;
            }
            return true;
        }


        private string GetExt(string url)
        {
            var tokens = url.Split('.');
            // Takes the text after the last dot in the whole URL, or an empty string if the URL
            // has no dot.
            return tokens.Length > 1 ? "." + tokens[tokens.Length - 1] : string.Empty;
        }


        private HashSet<string>     loadedUrls      = new HashSet<string>();
    }
    #endregion


    public class ExportNotificationEntry
	{
		public string id;
		public string name;
		public string lang;
		public string type;
		public string image;
		public string header;
		public string text;
	}


	private const string							FileName				= "NotificationConfig";
	/// <summary>
	/// Checked first by Config.LoadFrom; the asset named FileName is the fallback.
	/// </summary>
	private static readonly string					PathToFile				= Application.dataPath + "/Textures/Buildings/Resources/NotificationConfig.xml";

	/// <summary>
	/// Created once by UpdateConfig and read by NotificationTemplate.Shedule to swap image URLs for
	/// local files.
	/// </summary>
	static WWWLocalCache							_imageCache;

	/// <summary>
	/// Нотификации запланированы.
	/// </summary>
	private static bool								_sheduled				= false;

	/// <summary>
	/// Maps a config handler attribute to the shared instance that serves it. Config.Load drops
	/// entries whose name is not a key here.
	/// </summary>
	private static Dictionary<string, LocalNotificationHandler>
													_handlers				= new Dictionary<string, LocalNotificationHandler>
		{
			{ "buildings",						new ConstructionCompleted()								},
			{ "contract",						new ContractHandler()									},
			{ "sale",							new SaleHandler()										},
			{ "sale_2",							new SaleHandler2()										},
			{ "retention",						new Retention()											},

			{ "initial",						new InitialHandler()									},
			{ "dailybonusready",				new DailyBonusReady()									},
			{ "dailybonuskey",					new DailyBonusReadyKey()								},
			{ "dailybonuskeychest",				new DailyBonusReadyChest()								},
			{ "dailybonusexpires",				new DailyBonusExpires()									},
			{ "rubyproductioncomplete",			new RubyProductionComplete()							},

            //Action's notifs
            { "actiondolphinproposeexpire",		new ActionDolphinProposeExpire()						},
			{ "actiondolphinexpirerubies",		new ActionDolphinContentExpireRubies()					},
			{ "actiondolphinexpirerubiescoins", new ActionDolphinContentExpireRubiesCoins()				},
			{ "actiondolphinexpireinventoryrubies",	    new ActionDolphinContentExpireInventoryRubies()			},
			{ "actiondolphinexpireinventoryrubiescoins", new ActionDolphinContentExpireInventoryRubiesCoins()		},

            // Ресурс недоступен.
            { "crash",							new Crash()												}
		};

	private static Config							_config;
	private static Timer.IControl					_crashTimout;


	#region Shedule keys

	/// <summary>
	/// Kept in PlayerPrefs, so it outlives the process and shows at next launch whether a full
	/// schedule is still pending.
	/// </summary>
	private const string							LOCAL_NOTIF_SCHEDULED_KEY	= "local_notif_scheduled";
	#endregion


	#region Public
	/// <summary>
	/// Stored in DataVault with a default of true. When it is false, both scheduling paths return
	/// at once.
	/// </summary>
	public static bool NeedShedule
	{
		get
		{
			return ((IInfoStorage)DataVault.Vault).GetBoolean("needShedule", true);
		}
		set
		{
			((IInfoStorage)DataVault.Vault).SetValue("needShedule", value);
		}
	}
	#endregion

	#region Construction
	/// <summary>
	/// Runs on first access to the class, which Init exists to trigger. It hooks the game events,
	/// loads the config and, unless a full schedule is persisted, arms the crash fallback.
	/// </summary>
	static LocalNotificationSheduler()
	{
		Core.GameplayStartedEvent						+= Core_GameplayStartedEvent;
		SceneControl.BeforeSceneOnApplicationPause		+= OnPause;
		SceneControl.BeforeSceneOnApplicationQuit		+= OnQuit;

		UpdateConfig();

		if (!IsScheduled)
		{
			SheduleCrashNotifications();
		}
		else
		{
			trace("Notification", "LocalNotificationSheduler(): IsScheduled={0}. SheduleCrashNotifications() SKIPPED", IsScheduled);
		}
	}
	#endregion

	/// <summary>
	/// Вызывать только для загрузки модуля. В шедуле есть BackEnd запросы, синглтоны.
	/// </summary>
	public static void Init()
	{
		// Делает что-нибудь при создании объекта. Потом и так всё будет в порядке.
		GC.KeepAlive(null);
	}

    #region Properties

    #region Scheduled flag
    /// <summary>
    /// Set after Shedule and deleted after Unshedule. Unlike _sheduled, it survives a restart.
    /// </summary>
    private static bool IsScheduled
	{
		get
		{
			return PlayerPrefs.GetInt(LOCAL_NOTIF_SCHEDULED_KEY, 0) != 0;
		}
		set
		{
			if (value)
			{
				PlayerPrefs.SetInt(LOCAL_NOTIF_SCHEDULED_KEY, 1);
			}
			else
			{
				PlayerPrefs.DeleteKey(LOCAL_NOTIF_SCHEDULED_KEY);
			}
		}
	}
	#endregion

	#region Game started flag
	private static bool IsGameStarted
	{
        get
        {
            return SceneControl.Instance != null && !AquapolisGameRules.isLoading;
        }
	}
    #endregion


    /// <summary>
    /// Remember the last notification answered so the same launch reason is not handled twice.
    /// Shedule clears them.
    /// </summary>
    private static LocalNotification            lastReason      = null;
    private static LocalNotificationEntry       lastHandle      = null;
    #endregion


	private static void TrySheduleWhenOut()
	{
		// During loading with a schedule already persisted, the existing notifications are left as
		// they are.
		if (IsGameStarted || !IsScheduled)
		{
			Shedule();
		}
		else
		{
			trace("Notification", "IsGameStarted={0}, IsScheduled={1}. Shedule() SKIPPED", IsGameStarted, IsScheduled);
		}
	}


	/// <summary>
	/// With the Conditional attribute, calls and their argument evaluation are removed unless the
	/// AQUALOG symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("AQUALOG")]
	private static void trace(string header, string format, params object[] a)
	{
		Log.Write(header, format, a);
	}

	#region Game events
	private static void OnQuit()
	{
		trace("Notification", "LocalNotificationSheduler.OnQuit");
		TrySheduleWhenOut();
	}


	private static void OnPause(bool pause)
	{
		trace("Notification", "LocalNotificationSheduler.OnPause " + pause);
		// Pausing schedules everything. Resuming during gameplay first handles the notification
		// that brought the player back, then cancels the schedule.
		if (pause)
		{
			TrySheduleWhenOut();
		}
		else
		{
			if (IsGameStarted)
			{
				OnGamePlayStart(LocalNotification.StartReasonNotificationId);
				Unshedule();
			}
			else
			{
				trace("Notification", "OnPause(false): IsGameStarted=false. OnGamePlayStart(...) & Unshedule() SKIPPED");
			}
		}
	}


	/// <summary>
	/// Планирует все нотификации при уходе из игры.
	/// </summary>
	private static void Shedule()
	{
		// The in-memory guard stops a pause followed by a quit from scheduling twice. The crash
		// fallback and its timer are cancelled first so they do not stay alongside the full
		// schedule.
		if (_sheduled) return;
		_sheduled					= true;

		UnsheduleCrashNotifications();
		SheduleNotifications();

		IsScheduled					= true;
        lastHandle                  = null;
        lastReason                  = null;
    }


	/// <summary>
	/// Удаляет все запланированные нотификации и запускает нотификации, как бы, вернулись в игру.
	/// </summary>
	private static void Unshedule()
	{
		// Cancels every scheduled notification and re-arms the crash fallback for the running
		// session.
		if (!_sheduled) return;
        _sheduled = false;

        LocalNotification.UnsheduleAll();
		SheduleCrashNotifications();
		IsScheduled					= false;
	}


	private static void UpdateConfig()
	{
		// Reloads only when the language changed, so the pruning below changes the kept config and
		// removed entries stay removed until the next reload.
		if (_config == null || _config.language != Localize.Instance.CurrentLanguage)
		{
			_config					= Config.LoadFrom(PathToFile, FileName);
		}

        TileLayerBuildings buildings = Render.Getlayer_Buildings();
	    TileBuilding bld = null;
        if (buildings != null)
        {
            bld = buildings.FindFirstTile<TileBuilding>(tile => tile.Name == "quest_house23");
            // Включаем уведомленя о получении ежедневного бонуса, если выполнено два условия:
            // трактир достиг 5 уровня;
            // кнопка получения бонуса не порвана.
            if (DataCore.Instance.level < 5 ||
                (bld != null && bld.ActiveBreakdown != null))
            {
                // Удаляем уведомления о бонусе, если нет 5 уровня.
                _config.entries.RemoveAll(e => e.Name == "dailybonusready");

                // Удаляем у bonusretention сообщения по ежедневному бонусу, если трактир рухнул бабахнул.
                LocalNotificationEntry entry = _config.entries.Find(e => e.Name == "retention");
                if (entry != null)
                {
                    entry.RemoveTextTemplate("retention_5");
                }
            }
        }


		// The cache is built once from every entry image and template image, and only when at
		// least one exists.
		if (_imageCache == null)
		{
			_imageCache				= new WWWLocalCache("LocalNotifImages");
			var images				= _config.entries.Where(ln => !string.IsNullOrEmpty(ln.Image)).Select(ln => ln.Image).ToList();
			foreach (var ln in _config.entries)
			{
				images.AddRange(ln.GetTextTemplates().Where(t => !string.IsNullOrEmpty(t.Image)).Select(t => t.Image));
			}
			if (images.Count > 0)
			{
				_imageCache.UpdateCache(images);
			}
		}
	}


	private static void Core_GameplayStartedEvent()
	{
		trace("Notification", "Core_GameplayStartedEvent");

		OnGamePlayStart(LocalNotification.StartReasonNotificationId);
		Unshedule();
		// Called even if Unshedule skipped, so the crash timer always restarts with gameplay.
		ResheduleCrashNotifications();
	}


	private static void OnGamePlayStart(int reasonId)
	{
		trace("Notification", "OnGamePlayStart reason = {0}", reasonId);

        LocalNotification reason        = LocalNotification.FindSheduled(reasonId);
        if (reason == null && reasonId > 0)
        {
            trace("Notification", "OnGamePlayStart - WARNING: Not found serialized notification for reason = {0}", reasonId);
        }

        LocalNotificationEntry lh        = null;
        if (reason != null)
        {
            // A scheduled notification's EntryId leads back to its config entry.
            lh                          = _config.entries.Find(e => e.Id == reason.EntryId);
            if (lh == null)
            {
                trace("Notification", "OnGamePlayStart - WARNING: Not found notification handle for reason = {0}", reasonId);
            }
        }

		// Cancelled after the lookup, because FindSheduled reads the pending notifications.
		LocalNotification.UnsheduleAll();

        // The response runs only if both the notification and its entry differ from the last ones
        // handled. For example, a second notification from the same entry is not answered.
        if (reason != null && lh != null && reason != lastReason && lh != lastHandle)
        {
            lh.RespondToNotification(reason);
            lastReason                  = reason;
            lastHandle                  = lh;
        }
	}
	#endregion


	#region Config shedule
	private static void SheduleNotifications()
	{
		if (!NeedShedule)
			return;

        UpdateConfig();
		// Crash entries are excluded. The candidates are sorted by time so ids 1, 2, 3… follow
		// firing order, replacing the entry ids.
		SheduleContext				context		= new SheduleContext(_config, e => !(e.Handler is Crash));
		var sortedShedule			= context.GetSheduled().ToList();
		sortedShedule.Sort((a, b) => (a.When < b.When ? -1 : (a.When > b.When ? 1 : 0)));

		int id						= 1;
		var notifStats				= new List<Analytics.NotificationStatEntry>();
		foreach (var s in sortedShedule)
		{
			s.Id					= id;
			s.Shedule();

			notifStats.Add(new Analytics.NotificationStatEntry
				{
					id				= id,
					type			= s.Notification.Tag,
					when			= s.When
				});

			++id;
		}

		LocalNotification.PostSheduleAll();
		Analytics.NotificationStatCreated(notifStats);

		// Sends the queued one-way requests, including the statistics, before the app leaves the
		// foreground.
		BackEndRequest.SendAllOneWayNow();
	}
	#endregion

	#region Crash notifications
	private static void ResheduleCrashNotifications()
	{
		UnsheduleCrashNotifications();
		SheduleCrashNotifications();
	}


	/// <summary>
	/// During gameplay, the normal schedule, starting a minute ahead, is set as a fallback in case
	/// the process dies, and the earliest time is tracked. Otherwise only crash entries are
	/// scheduled.
	/// </summary>
	private static void SheduleCrashNotifications()
	{
		if (!NeedShedule)
			return;

        UpdateConfig();

		var now				= DateTime.Now;
		var earliestFallback			= DateTime.MaxValue;

		// При уведомлениях в фоне таймер не сможет корректно таймаутить.
		bool gameStarted	= SceneControl.Instance != null && !AquapolisGameRules.isLoading;
		if (gameStarted)
		{
			SheduleContext	context			= new SheduleContext(_config, e => !(e.Handler is Crash), 60);
			foreach (var shedule in context.GetSheduled())
			{
				shedule.Shedule();
				if (shedule.When < earliestFallback)
				{
					earliestFallback					= shedule.When;
				}
			}
		}
		else
		{
			SheduleContext context = new SheduleContext(_config, e => e.Handler is Crash, 60);
			foreach (var shedule in context.GetSheduled())
			{
				shedule.Shedule();
			}
		}

		if (earliestFallback == DateTime.MaxValue)
		{
			earliestFallback		= now + TimeSpan.FromSeconds(60);
		}

		// The fallback is rebuilt 10 seconds before the earliest one would fire. For example, an
		// earliest time of now + 60 s gives a timer of 50 s. At 10 seconds or less, everything is
		// cancelled and rebuilt after 10 seconds. With nothing scheduled the 60-second default
		// applies.
		double timeLeft	= (earliestFallback - now - TimeSpan.FromSeconds(10)).TotalSeconds;
		if (timeLeft <= 0)
		{
			UnsheduleCrashNotifications();
			_crashTimout		= Timer.DelayControlled(10, SheduleCrashNotifications);
		}
		else
		{
			_crashTimout		= Timer.DelayControlled((float)timeLeft, ResheduleCrashNotifications);
		}

		LocalNotification.PostSheduleAll();
	}


	/// <summary>
	/// Stops the refresh timer first so it cannot re-arm notifications that have just been
	/// cancelled.
	/// </summary>
	private static void UnsheduleCrashNotifications()
	{
		if (_crashTimout != null)
		{
			_crashTimout.Stop();
			_crashTimout		= null;
		}

		LocalNotification.UnsheduleCrash();
	}
	#endregion

	#region Static helpers
	/// <summary>
	/// Groups valid templates by priority and returns a random one from the highest group. Example:
	/// priorities 0, 2, 2 and 1 return one of the two priority-2 templates.
	/// </summary>
	private static LocIdStringTemplate SelectTemplate(LocIdStringTemplate[] stringTemplate, IDictionary<string, object> parameters)
	{
        Dictionary<int, List<LocIdStringTemplate>> templates = new Dictionary<int, List<LocIdStringTemplate>>();

		foreach (var template in stringTemplate.Where(x => x.Template.IsValid(parameters)))
		{
			List<LocIdStringTemplate> priority;
			if (!templates.TryGetValue(template.priority, out priority))
			{
				priority		= new List<LocIdStringTemplate>();
				templates.Add(template.priority, priority);
			}
			priority.Add(template);
		}

		List<LocIdStringTemplate> selection	=  null;
		foreach (var group in templates)
		{
			if (selection == null)
			{
				selection		= group.Value;
				continue;
			}
			if (selection[0].priority < group.Key)
			{
				selection		= group.Value;
			}
		}

        LocIdStringTemplate ret;
        if (selection.TryGetRandomElement(out ret))
			return ret;
		return null;
	}
	#endregion

	#region Exports
	/// <summary>
	/// For each language it switches the current language, which forces a config reload, and yields
	/// one row per text template. The type is the export type plus the entry id. The saved language
	/// is restored only when enumeration runs to the end.
	/// </summary>
	public static IEnumerable<ExportNotificationEntry> ExportNotificationEntries()
	{
		string savedLang = Localize.Instance.CurrentLanguage;

		foreach (var lang in Localize.LanguageCodes)
		{
			Localize.Instance.CurrentLanguage	= lang.Key;
			UpdateConfig();

			foreach (var ne in _config.entries)
			{
				foreach (var template in ne.GetTextTemplates())
				{
					var type		= string.Format("{0}_{1}", ne.Handler.GetExportType(ne.XmlNode), ne.Id);
					var header		= ne.GetHeader().Template.ToString();
					var text		= template.Template.ToString();
					var image		= FirstNotEmpty(template.Image, ne.Image);
					yield return new ExportNotificationEntry
						{
							id		= template.LocId,
							name	= template.LocId,
							lang	= lang.Value,
							type	= type,
							image	= image,
							header	= header,
							text	= text,
						};
				}
			}
		}

		Localize.Instance.CurrentLanguage		= savedLang;
	}


	/// <summary>
	/// Returns a unless it is null or empty, then b. The three-argument form chains the same rule.
	/// </summary>
	private static string FirstNotEmpty(string a, string b)
	{
		return string.IsNullOrEmpty(a) ? b : a;
	}


	private static string FirstNotEmpty(string a, string b, string c)
	{
		return FirstNotEmpty(FirstNotEmpty(a, b), c);
	}
	#endregion
}
