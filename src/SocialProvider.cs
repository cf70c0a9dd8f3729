/*
 * Defines the abstract base for a social network provider. Subclasses supply identity, login and
 * availability; the base adds an enabled flag, a per-id activity registry, a first-login reward
 * flag persisted in PlayerPrefs, and deferred sending of the user's email until the server
 * relation exists. Friend queries go through graph: private workers call it with callbacks, and
 * public IEnumerator wrappers turn those callbacks into coroutines by yielding each end of frame
 * until a callback clears a local inProgress flag. Availability also passes through
 * exclusiveProviderId.
 */
#define AQUALOG

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ALNOMEX;
using UnityEngine;

	#region SocialProvider
	public abstract class SocialProvider : ScriptableObject {
		#region Properties
        /// <summary>
        /// Created in the constructor, so graph is non-null and isSupportFriends is true unless a
        /// subclass overrides graph.
        /// </summary>
        private NoFriendsSocialGraph mGraph;

		public abstract SocialCaps caps { get; }
		public abstract string UserId { get; }

		public abstract void UserToken(Action<string> callback);

		public abstract string UserName { get; }

		public abstract string providerId { get; }
		
		public abstract void Login(Action<bool> onLogin);
		public abstract void Logout();

		public abstract bool IsLogined { get; }
        [Flags]
        protected enum Permissions
        {
            /// <summary>
            /// Flag values combine bitwise: Friends | UploadImage is 3.
            /// </summary>
            Friends = 1 << 0,
            UploadImage = 1 << 1,
        }
		#endregion
		#region Child Objects
		/// <summary>
		/// One SocialActivity per id, filled by AddActivity and read by StartActivity.
		/// </summary>
		readonly Dictionary<uint, SocialActivity> activities = new Dictionary<uint, SocialActivity>();
		#endregion

		/// <summary>
		/// Returns null here, so the exclusivity check in IsAvailable never rejects. A non-empty id
		/// would make every provider with another providerId unavailable.
		/// </summary>
		public static string exclusiveProviderId { get { return null; } }
		/// <summary>
		/// Calls to this method compile only where AQUALOG is defined; the define at the top of
		/// this file keeps every trace call below active.
		/// </summary>
		[System.Diagnostics.Conditional("AQUALOG")]
		static void trace(string format, params object[] p) {
			ALNOMEX.Log.Write("SocialProvider", format, p);
		}
		/// <summary>
		/// Starts uninitialized and enabled. Nothing in this class sets IsInitialized to true, so
		/// StartActivity stays blocked until a subclass does.
		/// </summary>
		public SocialProvider() {
			IsInitialized = false;
			IsEnabled = true;
            mGraph = new NoFriendsSocialGraph(this);
		}

		#region Proporty From ISocialGraph
		virtual public ISocialGraph graph { get {return mGraph;}}
		virtual public string sex { get { return string.Empty; } }
		/// <summary>
		/// Gates every graph worker: when false, the workers throw InvalidOperationException
		/// instead of calling the graph.
		/// </summary>
		public bool isSupportFriends { get { return graph != null; } }
        virtual public bool isCompatibleWithSocialRelation { get { return true; }}
		#endregion

		#region Availability properties
		public bool isNativeAppInstalledCached { get; protected set; }
		protected abstract bool IsAvailableInternal { get;}
		public bool IsAvailable
		{
			get
			{
				if(!string.IsNullOrEmpty(exclusiveProviderId)) // exclusiveProviderId != null
				{
					if(this.providerId != exclusiveProviderId) // exclusiveProviderId != this.providerId
					{
						return false;
					}
				}
				return IsAvailableInternal;
			}
		}
		#endregion

		#region Events
		public event Action<SocialProvider> LoginStateChanged;
		#endregion

		#region Localization
        /// <summary>
        /// The localization key is social_net_ plus the id, so an id of fb looks up social_net_fb.
        /// </summary>
        public string locName { get { return GetLocName(providerId); } }

        public static string GetLocName(string providerId)
        {
            return Localize.Text("social_net_" + providerId);
        }
		#endregion

		#region Event firing
		protected void IssueLoginStateChanged(){
			LoginStateChanged.Fire(this);
		}
		#endregion
		

		#region First login
		virtual public Price GetRewardForFirstLogin()
		{
			return DataCore.Instance.GetRewardForSocialPost(SocialRewardType.Login);
		}
		
		virtual public bool IsLoginedBefore
		{
			get {return false;}
		}
		protected virtual bool GetNeedRewardFirstLogin()
		{
			return true;
		}
		bool firstLoginPended
		{
			// Stored per provider id, so it survives restarts. A missing key reads as 0, which
			// means not pending.
			get {return ALNOMEX.PlayerPrefs.GetInt("OnFirstLoginPended_"+providerId, 0) != 0;}
			set {
				var key = "OnFirstLoginPended_"+providerId;
				// True writes 1; false deletes the key rather than writing 0.
				if(value) ALNOMEX.PlayerPrefs.SetInt(key,1);
				else ALNOMEX.PlayerPrefs.DeleteKey(key);
			}
		}
		virtual public void OnFirstLogin()
		{
			// Only marks the reward as pending; CheckLoginReward pays it later.
			firstLoginPended = true;
		}
		public void CheckLoginReward()
		{
			if(firstLoginPended) 
			{
				// The flag is cleared before the other checks. When the subclass declines the
				// reward or server data is not yet actual, a later call finds nothing pending.
				firstLoginPended = false;
				if(GetNeedRewardFirstLogin()) {
					if(DataCore.AllDataIsActual) {
						//уже должны быть загружены данные сервера
						Price price  = DataCore.Instance.GetRewardForSocialPost(SocialRewardType.Login);
						price.GiveMoneyToPlayer();
						// Analytics are sent only after the reward has been given.
						SendFirstLoginAnalytics();
					}
				}
			}
		}
		#endregion
		virtual public void UploadImage(Texture2D image, ALNOMEX.AsyncCallback callback = null, string fileName = "ScreenShot.png")
        {
            // The base behaviour throws, with the provider id in the message.
            throw new System.NotImplementedException(string.Format("Not overriden for '{0}'", providerId));
        }
	
		#region Enable flag
		public bool IsEnabled {get;protected set;}
		#endregion
		#region Initializing flag
		protected bool IsInitialized { get; set; }
		#endregion

		#region Initialization
		#region Activities
		public void AddActivity(uint activityId, SocialActivity activity)  {
		    // On a duplicate id the first activity stays and the new one is discarded with an
		    // error.
		    if (activities.ContainsKey(activityId)) {
		        ALNOMEX.Log.Error("Activity ID: "+activityId+" already used.");
		        return;
		    }
		    activities.Add(activityId, activity);
		}
		#endregion
		#endregion

		#region Methods
		public void StartActivity(uint activityId, Dictionary<string, string> parameters, bool? enabledOverride = null) {
			// A non-null enabledOverride replaces IsEnabled: with IsEnabled false and override
			// true the activity proceeds, and with IsEnabled true and override false it does not.
			// Beyond that it needs login, initialization and a registered id, and returns quietly
			// otherwise.
			if((enabledOverride == null && IsEnabled) || (enabledOverride != null && (bool)enabledOverride)) {
				if (IsLogined) {
		            if (!IsInitialized) {
		                ALNOMEX.Log.Trace("Provider does not initialized.");
		                return;
		            }
		            if (!activities.ContainsKey(activityId)) {
		                ALNOMEX.Log.Trace("Activity ID: "+activityId+" does not exist.");
		                return;
		            }
		            activities[activityId].StartActivity(parameters);
				}
			}
		}
		public void Toggle(bool enable, Action<bool> onComplete = null) {
			// Stays true unless the provider is unavailable; the finally block reports it even on
			// the early return.
			bool result = true;
			try {
				if (!IsAvailable) {
					result = false;
					return;
				}
				if (!IsLogined) {
					// Login takes over the callback, and the local is nulled so finally does not
					// invoke it again. The enable argument is not applied on this path.
					Login(onComplete);
					onComplete=null;
				} else {
					SetEnabled(enable);
				}
			} finally {
				if(onComplete != null) onComplete(result);
			}
		}
		public void SetEnabled(bool isEnabled) {
			// Setting the same value does nothing, and no event is raised either way.
			if (IsEnabled == isEnabled) {
				return;
			}
			IsEnabled = isEnabled;
		}
		/// <summary>
		/// Called by SocialManager.AddProvider before the provider is stored; empty here.
		/// </summary>
		virtual public void Initialize() {
		}
		virtual public string GetUserEmail() {
			return null;
		}
		#endregion
		//  Частичная реализация
		// ================================
		#region Helpers
		protected static bool checkPackageAppIsPresent(string package)
	    {
			try
			{
		    // Walks the Android package manager's installed packages through JNI and compares each
		    // packageName with the requested one. Any exception, including running off Android, is
		    // swallowed and yields false.
		    AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		    AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
		    AndroidJavaObject pm = ca.Call<AndroidJavaObject>("getPackageManager");
		    AndroidJavaObject installed = pm.Call<AndroidJavaObject>("getInstalledPackages", 0);
		
		    int numInstalled = installed.Call<int>("size");
		    for (int i = 0; i < numInstalled; i++)
		    {
		        AndroidJavaObject app = installed.Call<AndroidJavaObject>("get", i);
		        string packageNew = app.Get<string>("packageName");
				if(packageNew.CompareTo(package) == 0) {
		            return true;
		        }
		    }
			}
			catch{}
		    return false;
		}
		#endregion
		#region UI (Default implementation is no UI at all)
		public virtual void ShowInviteModal() {}
		#endregion

		#region IQueryableProvider
        public IEnumerator GetNotAppFriendIds(Action<IList<string>> onComplete, Action onFailed)
        {
            trace("GetNotAppFriendIds+");
            // Either callback clears this, ending the loop below. If the worker completes
            // synchronously the loop never yields; if no callback fires, the coroutine never
            // finishes.
            bool inProgress = true;
            // The worker throws InvalidOperationException when friends are unsupported, which
            // surfaces on the coroutine's first MoveNext.
            GetNotAppFriendIdsWorker(
                list =>
                {
                    inProgress = false;
                    onComplete.Fire(list);
                }, 
                () =>
                {
                    inProgress = false;
                    onFailed.Fire();
                });

            while (inProgress)
            {
                yield return new WaitForEndOfFrame();
            }
            trace("GetNotAppFriendIds-");
        }

        /// <summary>
        /// Chains two graph requests: not-app ids first, then app ids. A failure in the first stage
        /// calls onFailed and skips the second.
        /// </summary>
        protected virtual void GetFriendIdsWorker(Action<IList<string>> onComplete, Action onFailed)
        {
            var result = new List<string>();
            
            Action<IList<string>> appFriends = list =>
            {
                trace("GetFriendIdsWorker:appFriends");
                // Drops ids also present among app friends before appending them, so each appears
                // once and app friends come last: not-app [a, b] with app [b, c] gives [a, b, c].
                result.RemoveAll(list.Contains);
                result.AddRange(list);
                onComplete.Fire(result);
            };
            Action<IList<string>> notAppFriends = list =>
            {
                trace("GetFriendIdsWorker:notAppFriends");
                result.AddRange(list);
                GetAppFriendIdsWorker(appFriends, onFailed);
            };
            GetNotAppFriendIdsWorker(notAppFriends, onFailed);
        }

        /// <summary>
        /// Uses the same end-of-frame wait, wrapping the two-stage GetFriendIdsWorker.
        /// </summary>
        public IEnumerator GetFriendIds(Action<IList<string>> onComplete, Action onFailed)
        {
            trace("GetFriendIds+");
            bool inProgress = true;
            GetFriendIdsWorker(
                list =>
                {
                    inProgress = false;
                    onComplete.Fire(list);
                }, 
                () =>
                {
                    inProgress = false;
                    onFailed.Fire();
                });
            
            while (inProgress)
            {
                yield return new WaitForEndOfFrame();
            }
            trace("GetFriendIds-");
        }

        public IEnumerator GetAppFriendIds(Action<IList<string>> onComplete, Action onFailed)
        {
            bool inProgress = true;
            GetAppFriendIdsWorker(
                list =>
                {
                    inProgress = false;
                    onComplete.Fire(list);
                }, 
                () =>
                {
                    inProgress = false;
                    onFailed.Fire();
                });
            
            while (inProgress)
            {
                yield return new WaitForEndOfFrame();
            }
        }
		#endregion

        /// <summary>
        /// Traces each friend's id, names, avatar URL and hasApp, bracketed by start and end lines
        /// tagged with ctx and providerId.
        /// </summary>
        void dump_friends(string ctx, IList<ISocialFriend> l)
        {
            trace("dump_friends_{1}:{0}+", ctx, providerId);
            foreach (var f in l)
				trace("#{0} {1} {2} {3} {4}", f.id, f.firstName, f.lastName, f.avatarUrl, f.hasApp);
            trace("dump_friends_{1}:{0}-", ctx, providerId);
        }

        public IEnumerator GetFriendsByIds(IList<string> ids, Action<IList<ISocialFriend>> onSucceeded, Action onFailed)
        {
            trace("GetFriendsByIds+\n"+ids.ToCSV(","));
            bool inProgress = true;
            GetFriendsByIdsWorker(
                ids, 
                (list) =>
                {
                    inProgress = false;
                    onSucceeded.Fire(list);
                    dump_friends("GetFriendsByIds", list);
                },
                () =>
                {
                    inProgress = false;
					onFailed.Fire();
                });
            
            while (inProgress)
            {
                yield return new WaitForEndOfFrame();
            }
            trace("GetFriendsByIds-");
        }

        /// <summary>
        /// Passes title and ids through to graph.InviteToApplication; onSuccess receives the list
        /// the graph reports.
        /// </summary>
        public IEnumerator AppRequest(string message, Action<IList<string>> onSuccess, Action onFailed = null, string title = null, string[] ids = null)
        {
            trace("AppRequest+");
            bool inProgress = true;
			AppRequestWorker(
				message, 
				(list) =>
				{
					inProgress = false;
					onSuccess.Fire(list);
				}, 
				() =>
				{
					inProgress = false;
					onFailed.Fire();
				}, 
				title, 
				ids);
            
            while (inProgress)
            {
                yield return new WaitForEndOfFrame();
            }
            trace("AppRequest-");
        }

        /// <summary>
        /// Returns full records of friends not using the app, waiting the same way as the id
        /// queries.
        /// </summary>
        public IEnumerator GetNotAppFriends(Action<IList<ISocialFriend>> onSuccess, Action onFail)
        {
            trace("GetNotAppFriends+");
            bool inProgress = true;
            GetNotAppFriendsWorker(
                list =>
                {
                    inProgress = false;
                    onSuccess.Fire(list);
                    dump_friends("GetNotAppFriends", list);
                }, 
                () =>
                {
                    inProgress = false;
                    onFail.Fire();
                });
            while (inProgress)
            {
                yield return new WaitForEndOfFrame();
            }
            trace("GetNotAppFriends-");
        }

		#region BackEnd data

        /// <summary>
        /// Becomes true at the first UpdateServerRelation and is never reset here.
        /// </summary>
        bool _isServerRelated = false;
        /// <summary>
        /// Set when SendUserEmail runs before the server relation exists, so UpdateServerRelation
        /// can replay it.
        /// </summary>
        bool _SendUserEmailPended = false;

        public void UpdateServerRelation()
        {
            _isServerRelated = true;
            // After the replay the flag is clear, so later calls resend nothing.
            if (_SendUserEmailPended)
            {
                SendUserEmail();
            }
        }

        protected void SendUserEmail()
        {
            // Before the relation exists the send is only deferred, and several early calls still
            // lead to a single replay.
            if (!_isServerRelated)
            {
                ALNOMEX.Log.Write("SendUserEmail", "Server is not related yet. Pended");
                _SendUserEmailPended = true;
                return;
            }
            _SendUserEmailPended = false;
            
            // Pending is already cleared; an empty email then makes no request and leaves only the
            // log line.
            var email = GetUserEmail();
            var infoStr = string.Format("SendUserEmail() providerId={0} email={1}", providerId, email);
            ALNOMEX.Log.Write("SendUserEmail", infoStr);
			// Waits for the backend session to start, then calls user.setSocialEmail with
			// providerId and email. Success and error are only logged.
			if (!string.IsNullOrEmpty(email))
			BackEndRequest.WaitForSessionStart(()=>
			BackEndRequest.Call("user.setSocialEmail",new { providerId = providerId, email = email }, 
                onRequest: a =>
                {
                    ALNOMEX.Log.Write("SendUserEmail", infoStr + " Success");
                },
                onError: (r) =>
                {
                    ALNOMEX.Log.Write("SendUserEmail", infoStr + " Failed with:" + r.fatalError.Message);
                })
			);
        }

		
		/// <summary>
		/// Called only from CheckLoginReward, right after the reward is paid.
		/// </summary>
		protected abstract void SendFirstLoginAnalytics();
		
		#endregion

        #region Graph workers
        private void GetNotAppFriendsWorker(Action<IList<ISocialFriend>> onSuccess, Action onFail)
        {
            // Each worker shares this guard, which throws before any graph call.
            if (!isSupportFriends)
                throw new InvalidOperationException("Friend not supported for: " + providerId);
            // Error messages from the graph are traced and reduced to a bare onFail call.
            graph.GetFriendsInfo(FriendType.NotUseApp, onSuccess, m => 
                {
                    trace("GetNotAppFriendsWorker error: {0}", m);
                    onFail.Fire();
                });
        }

        private void AppRequestWorker(string message, Action<IList<string>> onSuccess, Action onFailed = null, string title = null, string[] ids = null)
        {
            if (!isSupportFriends)
                throw new InvalidOperationException("Friend not supported for: " + providerId);
            graph.InviteToApplication(message, onSuccess, m => 
                {
                    trace("AppRequestWorker error: {0}", m);
                    onFailed.Fire();
                }, title, ids);
        }

        private void GetFriendsByIdsWorker(IList<string> ids, Action<IList<ISocialFriend>> onSucceeded, Action onFailed)
        {
            trace("GetFriendsByIdsWorker\n"+ids.ToCSV(","));
            if (!isSupportFriends)
                throw new InvalidOperationException("Friend not supported for: " + providerId);
            Action<IList<ISocialFriend>> filterByIds = data =>
            {
                dump_friends("GetFriendsByIdsWorker", data);
                // Fetches all friends (FriendType.Both) and filters locally. The result keeps
                // graph order, and requested ids with no match are dropped silently.
                var found = data.Where(user => ids.Contains(user.id));
                IList<ISocialFriend> selected = new List<ISocialFriend>(found);
                onSucceeded.Fire(selected);
            };
            graph.GetFriendsInfo(FriendType.Both, filterByIds, m => 
                {
                    trace("GetFriendsByIdsWorker error: {0}", m);
                    onFailed.Fire();
                });
        }

        private void GetAppFriendIdsWorker(Action<IList<string>> onComplete, Action onFailed)
        {
            if (!isSupportFriends)
                throw new InvalidOperationException("Friend not supported for: " + providerId);
            // Differs from the not-app worker below only in FriendType.AppUser.
            graph.GetFriendsId(FriendType.AppUser, onComplete, m => 
                {
                    trace("GetAppFriendIdsWorker error: {0}", m);
                    onFailed.Fire();
                });
        }

        private void GetNotAppFriendIdsWorker(Action<IList<string>> onComplete, Action onFailed)
        {
            if (!isSupportFriends)
                throw new InvalidOperationException("Friend not supported for: " + providerId);
            graph.GetFriendsId(FriendType.NotUseApp, onComplete, m => 
                {
                    trace("GetNotAppFriendIdsWorker error: {0}", m);
                    onFailed.Fire();
                });
        }
        #endregion
    }
	#endregion
