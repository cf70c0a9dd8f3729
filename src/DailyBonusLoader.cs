/*
 * Drives the daily bonus flow. It decides whether the bonus may be shown, fetches the user profile
 * and the server's reward table, turns that table into per-day display records and pushes them
 * into the bonus window, and claims the bonus. Loads go through one static lock, inProgressFunc:
 * TryStartProgress takes it and StopProgress releases it. The lock is a scene-alive condition, so
 * it also lapses once that condition turns false. The next and current day types, coin amounts and
 * next bonus date are kept in DataVault. GetBonus arms onCameraStoped, and ShowRubyFarmOnMap later
 * hands it to the camera.
 */
using System;
using ALNOMEX;
using UnityEngine;
using System.Collections.Generic;


public class DailyBonusLoader : MonoBehaviour
{
	/// <summary>
	/// Building tile name that GetRubyFarmTile matches when it searches the buildings layer.
	/// </summary>
	public const string RUBY_FARM_TILE_NAME = "quest_house22";

	/// <summary>
	/// Player level needed before CanShowDailyBonus allows the bonus, unless the caller passes
	/// showBeforeMinLvl or the bonus was already shown.
	/// </summary>
	private const int MIN_LEVEL = 5;
	
	#region статические переменные

	/// <summary>
	/// Set once by CheckAndShowDailyBonus, so the UserProfile.Received handler is attached only one
	/// time for the lifetime of the static class.
	/// </summary>
	static bool userProfileHooked;
	
	private static readonly Func<bool> FALSE_FUNC = () => false;
	/// <summary>
	/// Holds either FALSE_FUNC, meaning no load holds the lock, or the owner's validity delegate.
	/// That delegate stays in place until StopProgress compares it by reference and puts FALSE_FUNC
	/// back.
	/// </summary>
	private static Func<bool> inProgressFunc = FALSE_FUNC;
	
	/// <summary>
	/// Set by StopRequest when the loading overlay is cancelled, and OnTotalDailyBonusData then
	/// refuses to fill the window. Each new show, check or test call clears it again.
	/// </summary>
	private static bool progressCanceled = false;
	
	/// <summary>
	/// Pending profile request of ShowDailyBonus, kept so StopRequest can cancel it.
	/// </summary>
	private static WaitingOperation waitingOperation;

    private const string DAILY_BONUS_PREDIALOG_ID = "DailyBonus_Predialog";
    private const string DAILY_BONUS_SKIP_DAY_DIALOG_ID = "DailyBonus_skip1day";

    #endregion
    
    #region классовые события
    
    static Action<JsonObject> onGotBonusSuccess;
    static Action<JsonObject> onTakenBonusSuccess;
    static Action onGotBonusError;
    static Action<BackEndResult> onTakeBonusError;
    static Action<UserProfile> onUserProfileAcceptActionOpenWindow;
    
    #endregion

    #region свойства

    /// <summary>
    /// True while a load holds the lock and its scene-alive condition still returns true.
    /// </summary>
    public static bool isInProgress { get { return inProgressFunc(); } }

    public static DateTime NextDailyBonusDate
    {
        get
        {
            // DateTime.MinValue when no date has been stored yet.
            return DataVault.GetDateTime("dailyBonus.NextDailyBonusDate", DateTime.MinValue);
        }
        set
        {
            var v = value;
            // A date already in the past is pushed forward by one day, once. For example, a value
            // ten seconds ago is stored as ten seconds before this time tomorrow, while a value
            // more than a day old stays in the past.
            if(v < DateTime.Now)
                v = v.AddSeconds(DataCore.SECONDS_IN_DAY);

            DataVault.SetValue("dailyBonus.NextDailyBonusDate",v);
        }
    }

    public static bool DailyBonusShown
    {
        // Stored as 1 or 0. Any other stored number reads as false.
        get { return DataVault.GetInt32("dailyBonus.shown", 0) == 1; }
        set { DataVault.SetValue("dailyBonus.shown", value ? 1 : 0); }
    }

    public static int nextDayCoinsProfit
    {
        get { return DataVault.GetInt32("dailyBonus.nextDayCoinsCount"); }
        set { DataVault.SetValue("dailyBonus.nextDayCoinsCount", value); }
    }

    public static int curDayCoinsProfit
    {
        get { return DataVault.GetInt32("dailyBonus.curDayCoinsCount"); }
        set { DataVault.SetValue("dailyBonus.curDayCoinsCount", value); }
    }

    public static eDBNextDayType nextDayType
    {
        get { return (eDBNextDayType) DataVault.GetInt32("dailyBonus.nextDayType"); }
        set { DataVault.SetValue("dailyBonus.nextDayType", (int) value); }
    }

    public static eDBNextDayType curDayType
    {
        // Defaults to KEY until ParseServerData writes a current-day type; the setter is private
        // and only that method writes it.
        get { return (eDBNextDayType) DataVault.GetInt32("dailyBonus.curDayType", (int) eDBNextDayType.KEY); }
        private set { DataVault.SetValue("dailyBonus.curDayType", (int) value); }
    }

    static bool DBPredialogViewed
	{
		get
		{
			return DataVault.GetBoolean("DBPredialogViewed");
		}
		set
		{
			DataVault.SetValue("DBPredialogViewed", value);
		}
	}

    /// <summary>
    /// A counter rather than a flag: the skip-day dialog is shown only while it is zero or below,
    /// and each showing increments it.
    /// </summary>
    static int skipDayDialogueViewed
    {
        get
        {
            return DataVault.GetInt32("dailyBonus.skipDialogueShown");
        }
        set
        {
            DataVault.SetValue("dailyBonus.skipDialogueShown", value);
        }
    }

    #endregion

    #region Debug

    public static void TestNextDay()
	{
        progressCanceled = false;

        // Test call that advances the bonus by a day. Its reply invalidates the profile and
        // recomputes the icon state.
        BackEndRequest.CallWithSession("test.bonus.dailyNextDay", null, delegate(JsonObject Json)
		{
			Debug.LogWarning("DBNextDay successfull:" + Json);

            UserProfile.Invalidate();
            GUIDailyBonusIcon.UpdateIconState(CanShowDailyBonus());
		});
	}

	public static void TestNextDays(int days)
	{
		BackEndRequest.CallWithSession("test.bonus.dailyNextDays", new { days = days }, delegate(JsonObject Json)
		{
			Debug.LogWarning("DBNextDays days = " + days + " successfull:" + Json);
	        
            // After the server jumps the requested number of days, TestNextDay advances once more
            // and refreshes the profile and the icon.
            TestNextDay();
		}); 
	}

	public static void TestSkipDay()
	{
		BackEndRequest.CallWithSession("test.bonus.dailyFailDay", null, delegate(JsonObject Json)
		{
			Debug.LogWarning("DBDayMissed successfull:" + Json);
		});

        UserProfile.Invalidate();
    }

    #endregion
 
    #region показ бонуса
    
    public static void ShowDailyBonus()
	{
        // With no network or during server maintenance, the method shows the loading error before
        // touching any window.
        if(Application.internetReachability == NetworkReachability.NotReachable || NetworkService.isServerMaintenance)
        {
            GUIErrorPopup.ShowLoadingError();
            return;
        }

		// Passes true so players below MIN_LEVEL can still open the window by hand.
		if(CanShowDailyBonus(true))
        {
			// показываем окно с лоадингом
			progressCanceled = false;
			
			// The window is queued at once and a loading overlay covers it. The overlay's callback
			// cancels the request and closes the window if it has already opened.
			WindowsController.EnqueueWindow( Prefabs.WndDailyBonus, null);
			WindowsController.ShowLoading(true, () => {
				StopRequest();
				if(WindowsController.Instance.IsOpened(Prefabs.WndDailyBonus))
					WindowsController.Instance.GetIfOpened(Prefabs.WndDailyBonus).CloseSelf();
				WindowsController.ShowLoading(false);
			});
			
		    Func<bool> validCond;
		    // Only one load may run at a time. If another holds the lock, only the icon is
		    // refreshed.
		    if( TryStartProgress( out validCond ) )
		    {
				// The callback handed to WaitingOperation with 15 undoes the whole attempt. It
				// releases this lock, hides the overlay, and closes the window or removes it from
				// the queue, depending on whether it has opened yet.
				waitingOperation = new WaitingOperation(15, ()=>{
                    StopProgress(validCond);
                    WindowsController.ShowLoading(false);

					if(WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.WndDailyBonus))
					{
						if(WindowsController.Instance.IsOpened(Prefabs.WndDailyBonus))
                            WindowsController.Instance.GetIfOpened(Prefabs.WndDailyBonus).CloseSelf();
						else
							WindowsController.Instance.RemoveFromQueue(Prefabs.WndDailyBonus);
					}
                }, false);
                
				waitingOperation.RunNext (()=>{
					UserProfile.Request(profile => {
						waitingOperation.Finish ();

                        // If the scene has gone, only the loading error is shown. The lock needs
                        // no release, because validCond itself now returns false.
                        if( !validCond() )
                        {
                            FailShowWindow();
                            return;
                        }

                        // Passing true makes OnCurrentDailyBonusData fall back to the profile's
                        // day counters and report failures, because this path has already queued
                        // the window.
                        OnCurrentDailyBonusData(profile, validCond, true);
					},
					() => {
						// Profile failure path: releases the lock, removes the window whether it
						// is still queued or already open, then shows the loading error.
						waitingOperation.Finish ();
		                StopProgress( validCond );
						WindowsController.Instance.RemoveFromQueue(Prefabs.WndDailyBonus);
						var wnd = WindowsController.Instance.GetIfOpened(Prefabs.WndDailyBonus);
						if( wnd != null )
							wnd.CloseSelf();
						FailShowWindow();
					});
				}, false);
            }
            else
            {
                GUIDailyBonusIcon.UpdateIconState();
            }
		}
	}
	
	public static void StopRequest()
	{
		if( waitingOperation!=null )
			waitingOperation.Cancel();

		// The flag stays set until the next show or check clears it, so a late server answer
		// cannot fill a window that was dismissed.
		progressCanceled = true;
	}

	static bool isFarmStatusInProgress = false;
	public static void UpdateRubyFarmStatus()
	{
		TileBuilding rubyFarm = GetRubyFarmTile();
		// isFarmStatusInProgress prevents overlapping status requests and is cleared in both the
		// success and the error callback. Nothing is requested when the farm tile is not on the
		// map.
		if(rubyFarm != null && !isFarmStatusInProgress)
		{
			isFarmStatusInProgress = true;
			BackEndRequest.CallWithSession("bonus.rubiesProduction.status", null, delegate(JsonObject json) {
				rubyFarm.RubyStatusGot(json);
				isFarmStatusInProgress = false;
			}, delegate(BackEndResult res) {
				isFarmStatusInProgress = false;
			});
		}
	}
	
	static void FailShowWindow()
	{
		WindowsController.ShowLoading(false);
  		GUIErrorPopup.ShowLoadingError();
	}

    // проверяет ивент на бонус
    // при полноте данных - обновим статус иконки бонуса
    public static void CheckAndShowDailyBonus()
	{
		if(CanShowDailyBonus())
		{
			// The handler is attached once. After that, each profile that arrives re-checks
			// eligibility and requires reward entries, a created but not open or queued window,
			// and a free lock. The conditions are evaluated in order, so TryStartProgress takes
			// the lock only after all the others pass.
			if(!userProfileHooked)
			{
				progressCanceled = false;

				userProfileHooked = true;
				UserProfile.Received += (profile =>
				{
					Func<bool> validCond;

                    if(
						CanShowDailyBonus() &&

						// получили данные
						profile.dailyBonuses.Count > 0 &&

						// не показано окно
						WindowsController.isCreated &&
						!WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.WndDailyBonus) &&

						// не в прогрессе
						TryStartProgress( out validCond ) )
					{
			            OnCurrentDailyBonusData( profile, validCond );
					}
				});
			}

            // Starts a profile request whose answer goes through the same data path. The icon
            // update below does not wait for it.
            LoadData();
            
            GUIDailyBonusIcon.UpdateIconState();
        }

        // Runs whether or not the daily bonus itself qualifies.
        UpdateRubyFarmStatus();
    }

	public static bool CanShowDailyBonus(bool showBeforeMinLvl = false)
	{
        // && binds tighter than ||, so DailyBonusShown alone returns true. Otherwise the tutorial
        // must be finished, the data actual, and the level at least MIN_LEVEL or showBeforeMinLvl
        // set. For example, level 3 with showBeforeMinLvl true passes when the other two hold.
        return DailyBonusShown || DataCore.tutorialFinished && DataCore.AllDataIsActual && (DataCore.Instance.level >= MIN_LEVEL || showBeforeMinLvl);
	}

	#endregion
	
	#region Получение бонуса
	
	public static void GetBonus(Action onSuccess, Action onError)
	{
        // Captured before the request so every later callback can tell whether the scene it
        // started in is still alive.
        var validator = SceneControl.Instance.GetThisAliveCondition();

        // Request failures both notify the caller and show the loading error. The refusals below
        // only call onError.
        Action failAction = () => {
            onError.Fire();
            GUIErrorPopup.ShowLoadingError();
        };

        Action<UserProfile> onUserProfileReceived = profile =>
        {
            if (!validator())
            {
                onError.Fire();
                return;
            }

            // No pending reward entries means there is nothing to accept.
            if (profile.dailyBonuses.Count == 0)
            {
                onError.Fire();
                return;
            }

            var wo = new WaitingOperation(15, failAction, false);
            wo.RunNext(() =>
            {
                profile.acceptDailyBonuses(json =>
                {
                    wo.Finish();

                    if (!validator())
                    {
                        onError.Fire();
                        return;
                    }

                    var rubyFarm = GetRubyFarmTile();
                    if(rubyFarm != null && rubyFarm.Transform != null)
                    {
						// Queued for ShowRubyFarmOnMap: once the camera stops, the farm status
						// from this reply is applied and the particles play, and the handler
						// clears itself so it runs once. ShowRubyFarmOnMap passes the delegate as
						// it stands at call time, so it must be called after this point for the
						// handler to run.
						onCameraStoped += delegate {
							rubyFarm.RubyStatusGot(json.GetObject("rubiesProduction", null));
							foreach(var ps in rubyFarm.Transform.GetComponentsInChildren<ParticleSystem>())
								ps.Play();
							onCameraStoped = null;
						};
                    }

                    // time_start is the number of seconds until the next bonus. A missing or zero
                    // value leaves the stored date unchanged; for example, 3600 stores now plus
                    // one hour.
                    var secondsToNext = json.GetInt("time_start", 0);
                    if(secondsToNext > 0)
                        NextDailyBonusDate = DateTime.Now.AddSeconds(secondsToNext);

                    // The is_progress flag in the reply decides success. A reply without it counts
                    // as failure.
                    var isSuccess = json.GetBoolean("is_progress", false);
                    if (isSuccess)
                    {
                        onSuccess.Fire();

                        GUIDailyBonusIcon.UpdateIconState();
                    }
                    else
                        onError.Fire();
                }, () =>
                {
                    wo.Finish();
                    failAction();
                });
            }, false);
        };
        UserProfile.Request(onUserProfileReceived, failAction, false);
    }

	#endregion

	public static TileBuilding GetRubyFarmTile()
	{
        var layer = Render.Getlayer_Buildings();
		// Null when the buildings layer is absent or no tile has the farm name. Only the first
		// match is returned.
		return layer == null ? null : layer.FindFirstTile<TileBuilding>(t => t.Name == RUBY_FARM_TILE_NAME);
	}
	
	static string[] bundleNames { get { return new []{ tk2dABSpriteCollectionData.ToCurrentPlatformSpecificName("dailybonus") }; } }
    public static void PreloadBundles()
    {
    }

	static bool TryStartProgress( out Func<bool> validCond )
	{
		// A lock whose owner's condition now returns false counts as free, so a dead scene never
		// blocks new loads. On refusal the out value is FALSE_FUNC, which every later validity
		// check rejects.
		if( inProgressFunc() )
		{
			validCond = FALSE_FUNC;
			return false;
		}

		// The same delegate becomes both the lock and the caller's validity check. StopProgress
		// compares it by reference to release the lock.
		inProgressFunc = validCond = SceneControl.Instance.GetThisAliveCondition();
		return true;
	}

    static void StopProgress( Func<bool> validCond )
    {
        WindowsController.ShowLoading(false);
        // Only the current owner can release the lock, so an older load finishing late leaves a
        // newer lock untouched. The overlay is hidden in either case.
        if( inProgressFunc == validCond )
			inProgressFunc = FALSE_FUNC;
	}

    // получение текущих данных по ежедневным бонусам
    static void OnCurrentDailyBonusData( UserProfile profile, Func<bool> validCond, bool showWindowAnyway = false ) {
        IList<UserProfile.DailyBonus> db = profile.dailyBonuses;

        // An error handler exists only for window requests; background refreshes pass null to
        // ServerData.GetData.
        Action onError = null;
        
        if (showWindowAnyway)
            onError = () => {
                StopProgress(validCond);
                WindowsController.Instance.RemoveFromQueue(Prefabs.WndDailyBonus);

                var wnd = WindowsController.Instance.GetIfOpened(Prefabs.WndDailyBonus);
                if( wnd != null )
                    wnd.CloseSelf();
                
                GUIErrorPopup.ShowLoadingError();
            }
            ;
        
        if (db.Count > 0)
		{
            int currentDayIndex = 0;
            int nextDayIndex = 1;

			currentDayIndex = db[0].day - 1;   // так как нумерация в игре идет с 1, а у нас с 0
			nextDayIndex = db[0].nextDay - 1;  //  так как номер следующего дня с сервера приходит как 2-й-день-в-игре минус 1

			// The reward table is fetched separately and combined with these day indices in
			// OnTotalDailyBonusData.
			ServerData.GetData(obj => { OnTotalDailyBonusData(obj, profile, currentDayIndex, nextDayIndex, validCond); }, true, onError);
		}
        else if (showWindowAnyway)
        {
            // Without pending entries the profile's own counters are used. For example,
            // dailyBonusDay 4 and nextDailyBonusDay 5 give indices 3 and 4. A zero day means no
            // data, so the lock is released and nothing is shown.
            if(profile.dailyBonusDay > 0)
            {
                int currentDayIndex = profile.dailyBonusDay - 1;
                int nextDayIndex = profile.nextDailyBonusDay - 1;

                ServerData.GetData(obj => { OnTotalDailyBonusData(obj, profile, currentDayIndex, nextDayIndex, validCond); }, true, onError);
            }
            else
                StopProgress(validCond);
        }
        else
            StopProgress(validCond);
	}

	public static void LoadData()
	{
	    Func<bool> validCond;
        if( TryStartProgress( out validCond ) )
        {
            UserProfile.Request(profile => {
				// Returning without StopProgress is enough, because the lock is validCond itself,
				// which now returns false.
				if( !validCond() ) return;

                OnCurrentDailyBonusData( profile, validCond );
            }
            , () => { StopProgress(validCond); });
        }
	}
    
	// обработка данных по наградам за ежедневку
	static void OnTotalDailyBonusData(IDictionary<string, object> data, UserProfile profile, int currentDayIndex, int nextDayIndex, Func<bool> validCond)
    {
        // Timer.WaitWhile is given SceneControl.Instance, so nothing happens without a scene.
        if (SceneControl.Instance == null)
            return;

		var db = data["bonusDaily"] as IList<object>;
        // data must hold bonusDaily as a list. Parsing also writes the day types and coin amounts
        // to DataVault, before the window is filled.
        var dbData = ParseServerData(currentDayIndex, db);

        // Текст диалога "DailyBonus_skip1day" не должен отображаться при первом входе
        Timer.WaitWhile(SceneControl.Instance, () => {

            // The lambda returns true to keep waiting for the window to open. It returns false to
            // stop, either after filling the window or once the scene condition fails.
            if( !validCond() ) {
                StopProgress( validCond );
                return false;
            }

            if (WindowsController.Instance != null && !progressCanceled && WindowsController.Instance.IsOpened(Prefabs.WndDailyBonus))
            {
                ((WindowsController.Instance.GetIfOpened(Prefabs.WndDailyBonus)) as GUIWndDailyBonus).SetData(
	            	dbData,
	            	profile.isRubiesProductionConstructed,
	            	currentDayIndex,
	            	nextDayIndex,
	            	profile.dailyBonuses.Count == 0);

                WindowsController.ShowLoading(false);

                // The skip-day dialog is checked before the pre-dialog flag is set, so it stays
                // hidden on the very first opening even if days were skipped. It also needs the
                // dialog text to exist.
                if (profile.dailyBonuses != null && profile.dailyBonuses.Count > 0 && profile.dailyBonuses[0].daysSkipped > 0 && skipDayDialogueViewed <= 0)
	            {
                    if (DataCore.Instance.dialogData.ContainsKey(DAILY_BONUS_SKIP_DAY_DIALOG_ID) && DBPredialogViewed) {
                        GUIWndDialog.ShowOver(DAILY_BONUS_SKIP_DAY_DIALOG_ID, DAILY_BONUS_SKIP_DAY_DIALOG_ID, 0, null);
                        ++ skipDayDialogueViewed;
                    }
		        }

                if(!DBPredialogViewed)
	            {
	                GUIWndDialog.ShowOver(DAILY_BONUS_PREDIALOG_ID, DAILY_BONUS_PREDIALOG_ID, 0, null);
	                DBPredialogViewed = true;
	            }
                
                // The lock is released only after the window has been filled and the dialogs
                // requested.
                StopProgress(validCond);
                
                return false;
            }

            return true;
        }, 2.0f);
    }
    
    /// <summary>
    /// currentDayIndex must lie within the parsed list, or the indexing after the loop throws; an
    /// empty list always throws there. Each numeric field must arrive as a boxed long, or the
    /// (int)(long) unboxing throws.
    /// </summary>
    static List<DailyBonusDay> ParseServerData(int currentDayIndex, IList<object> db)
    {
        var parsedList = new List<DailyBonusDay>();

        // порядковый индекс дня в списке
        int dayIndex = 0;

        // счетчик сундуков
        int displayedDayNumber = 0;

        // счетчик для вычисления количества ключей у каждого дня
        int boxLocksCount = 1;

        // количество ключей, собираемых в одном сундуке
        int containerKeysCount = 0;

        // переменная для хранения количества ключей, накопленных на текущий день
        int preCalculatedKeysCount = 0;

        // Flipped by XOR at the selected day. With currentDayIndex 2, days 0 and 1 come out
        // completed, and day 2 and all later days do not.
        bool isCompleted = true;

        foreach (var item in db)
        {
            var bonusInfoData = item as IDictionary<string, object>;
            var bonusDay = new DailyBonusDay();
            			
			bonusDay.day = (int)((long)bonusInfoData["day"]);
			bonusDay.boxLocks = (int)((long)bonusInfoData["locks"]);

            var bonuses = bonusInfoData["bonuses"] as IDictionary<string, object>;
			// Money is multiplied by 10 when the price test value is "b" in any letter case, so 50
			// becomes 500.
			if (bonuses.ContainsKey("money"))
				bonusDay.bonusMoney = (int)((long)bonuses["money"]) * (ABTester.GetValue("price").ToLower().Equals("b") ? 10 : 1);
			if (bonuses.ContainsKey("key"))
				bonusDay.bonusKey = (int)((long)bonuses["key"]);
			if (bonuses.ContainsKey("rubies"))
				bonusDay.bonusRubies = (int)((long)bonuses["rubies"]);
            if (bonusInfoData.ContainsKey("box"))
            {
                // Only a List<object> is accepted for box; anything else leaves chestContent
                // unset. Entries that are not dictionaries are skipped.
                var chestContentInfo = bonusInfoData["box"] as List<object>;
                if (chestContentInfo != null)
                {
                    var chestContentObjectsList = new List<DailyBonusChestContentItem>();
                    foreach (var chestItem in chestContentInfo)
                    {
                        var chestObject = chestItem as IDictionary<string, object>;
                        if (chestObject != null)
                        {
                            chestContentObjectsList.Add(new DailyBonusChestContentItem(chestObject));
                        }
                    }
                    bonusDay.chestContent = chestContentObjectsList;
                }
            }
            

            bonusDay.selected = currentDayIndex == dayIndex;

            isCompleted = isCompleted ^ (currentDayIndex == dayIndex);

            bonusDay.displayedDay = dayIndex + 1;
            bonusDay.completed = isCompleted;

            if (isCompleted) // накопление ключей за текущий день подсчитываем только если день "закрыт", чтобы избежать отображения ключей от будущих дней накопления
            {
                preCalculatedKeysCount += bonusDay.bonusKey;
            }

            // A change in boxLocks starts a new chest group, and the running key total restarts
            // from zero.
            if (bonusDay.boxLocks != boxLocksCount)
            {
                displayedDayNumber++;
                boxLocksCount = bonusDay.boxLocks;
                preCalculatedKeysCount = 0;
            }

            if (bonusDay.selected) // накопление ключей после расчета ключей на текущий день подсчитываем, если элемент выделен
            {
                containerKeysCount = preCalculatedKeysCount;
            }

            parsedList.Add(bonusDay);
            dayIndex++;
        }

        displayedDayNumber = parsedList[currentDayIndex].boxLocks - 1;// сколько ключей должно быть в день выбранный (текущий)
        // Walks backwards, comparing each day's boxLocks with the current day's. For boxLocks
        // 1,1,2,2,2 with current index 3, days 0 and 1 belong to an earlier chest and are marked
        // opened with userKeysCount 1. Days 2 to 4 share the current chest and get
        // containerKeysCount.
        for (var i = parsedList.Count - 1; i >= 0; i--)
        {
            /// Если ключей в выбранном (текущем дне) и в проверяемом дне разное количество, следовательно сундук открыт
            if (i < currentDayIndex && displayedDayNumber != (parsedList[i].boxLocks - 1))
            {
                parsedList[i].chestOpened = true;
                parsedList[i].userKeysCount = parsedList[i].boxLocks;
            }
            else
                parsedList[i].chestOpened = false;

            /// Если ключей в выбранном (текущем дне) и в проверяемом дне разное количество, следовательно отображается 0 (количество ключей в прошедшем циклепроверяемого дня не отображается)
            if (i > currentDayIndex && displayedDayNumber != (parsedList[i].boxLocks - 1))
            {
                parsedList[i].userKeysCount = 0;
            }

            /// отображение ключей в текущем дне (будущем/настоящем/прошедшем)
            if (displayedDayNumber == (parsedList[i].boxLocks - 1))
            {
                parsedList[i].userKeysCount = containerKeysCount;
            }
        }

        // The next day counts as a chest when it starts a new boxLocks group, as a key when it
        // gives keys, and as coins otherwise. On the last day it is MONEY. nextDayCoinsProfit is
        // written only in the coins branch and otherwise keeps its stored value.
        if (currentDayIndex < parsedList.Count - 1)
        {
            if (parsedList[currentDayIndex + 1].boxLocks != parsedList[currentDayIndex].boxLocks)
                nextDayType = eDBNextDayType.CHEST;
            else if (parsedList[currentDayIndex + 1].bonusKey > 0)
                nextDayType = eDBNextDayType.KEY;
            else {
                nextDayType = eDBNextDayType.MONEY;
                nextDayCoinsProfit = parsedList[currentDayIndex + 1].bonusMoney;
            }
        }
        else
            nextDayType = eDBNextDayType.MONEY;

        // The same rule, looking back: the first day of a new group counts as a chest, and index 0
        // never does. curDayCoinsProfit is written only in the coins branch.
        if (currentDayIndex > 0 && parsedList[currentDayIndex - 1].boxLocks != parsedList[currentDayIndex].boxLocks)
            curDayType = eDBNextDayType.CHEST;
        else if (parsedList[currentDayIndex].bonusKey > 0)
            curDayType = eDBNextDayType.KEY;
        else {
            curDayType = eDBNextDayType.MONEY;
            curDayCoinsProfit = parsedList[currentDayIndex].bonusMoney;
        }

        return parsedList;
	}

    #region ежедневные бонусы из дейликов


    public static eDBNextDayType GetNextDayType()
    {
        return nextDayType;
    }

    public static int GetNextDayCoinsProfit()
    {
        return nextDayCoinsProfit;
    }

	internal static bool isRubyFarmConstructed
	{
		get {
			var rubyFarm = GetRubyFarmTile();
			// Counts as constructed only in the two production states. Any other state, or a
			// missing tile, gives false.
			return rubyFarm != null && (rubyFarm.BuildState == BuildingState.RUBY_FARM_PRODUCTION || rubyFarm.BuildState == BuildingState.RUBY_FARM_PRODUCTION_COMPLETE);
		}
	}

	static Action onCameraStoped = null;
	public static void ShowRubyFarmOnMap ()
	{
		TileBuilding rubyFarm = GetRubyFarmTile();
		if(rubyFarm != null && rubyFarm.Transform != null) {
			var cameraController = Camera.main.GetComponent<CameraController>();
			// onCameraStoped is passed as its value at this moment, so a handler added later does
			// not reach this camera move.
			cameraController.ZoomMaxAndMoveTo(rubyFarm.Transform.position, onCameraStoped);
		}
	}

    public static DateTime? GetTimeToNextBonus()
    {
        // The stored date, wrapped. When none was stored this is DateTime.MinValue.
        return NextDailyBonusDate;
    }

	public static DateTime? GetTimeRubyReady()
	{
		var rubyFarm = GetRubyFarmTile();
		// Has a value only while the farm is producing: now plus WaitTime seconds. Otherwise null,
		// including when production is complete.
		return rubyFarm != null && rubyFarm.BuildState == BuildingState.RUBY_FARM_PRODUCTION ? (DateTime?)DateTime.Now.AddSeconds(rubyFarm.WaitTime) : null;
	}
	#endregion
}
