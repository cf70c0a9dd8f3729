/*
 * Ties social-network logins to the game's server account. Login, Toggle and silent-login requests
 * become Tasks in a queue, and only one Task is current at a time. A provider's LoginStateChanged
 * event feeds OnLoginInternal, which calls "social.login" and branches on the returned status.
 * Depending on that status it restarts the session, switches to another server user, starts a new
 * game or relates the account, sometimes after asking the player. Every path must end in
 * CompleteCurrentTask, which records the login, fires the caller's callback and starts the next
 * queued Task. OnSessionStart runs any step that is deferred until a new network session begins.
 */
using System;
using System.Collections.Generic;
using ALNOMEX;

public class SocialRelation : ISocialRelateService
{
	#region ISocialRelateService

	#region static CreateService

	/// <summary>
	/// Collaborators supplied through CreateService: saving progress, starting another user's
	/// session and starting a new game.
	/// </summary>
	private IStoreSaveService storeSaveService;
	private IUserChangeSevice userChangeSevice;
	private INewGameService newGameService;

	private SocialRelation( IStoreSaveService storeSaveService, IUserChangeSevice userChangeSevice, INewGameService newGameService )
	{
		this.storeSaveService = storeSaveService;
		this.userChangeSevice = userChangeSevice;
		this.newGameService = newGameService;
	}

	/// <summary>
	/// The constructor is private, so instances are only made through this factory.
	/// </summary>
	public static ISocialRelateService CreateService( IStoreSaveService storeSaveService, IUserChangeSevice userChangeSevice, INewGameService newGameService )
	{
		return new SocialRelation( storeSaveService, userChangeSevice, newGameService );
	}

	/// <summary>
	/// Implements the interface with no queue and no server calls. It never reports busy or GUI
	/// showing, ignores AddProvider, and forwards Login and Toggle straight to a non-null provider.
	/// </summary>
	private class StubSocialRelation : ISocialRelateService
	{
		#region ISocialRelateService

		public StubSocialRelation()
		{
		}

		bool ISocialRelateService.isBusy
		{
			get
			{
				return false;
			}
		}

		bool ISocialRelateService.isGUIShowing
		{
			get
			{
				return false;
			}
		}

		void ISocialRelateService.AddProvider( SocialProvider provider )
		{
		}

		void ISocialRelateService.Login( SocialProvider provider,Action< bool > onComplete )
		{
			if( provider != null ) provider.Login( onComplete );
		}

		void ISocialRelateService.Toggle( SocialProvider provider, bool enable, Action< bool > onComplete )
		{
			if( provider != null ) provider.Toggle( enable, onComplete );
		}

		#endregion
	}
	#endregion //static CreateService

	#region static Debug menu

	/// <summary>
	/// Debug helper: logs the stub provider out and sets which test user it should pose as. It then
	/// runs a full login through the core service with the loading screen shown.
	/// </summary>
	private static void LoginTest( SocialRelationTest.StubProvider provider, string userIndex )
	{
		WindowsController.ShowLoading();
		provider.Logout();
		provider.userIndex = userIndex;
		// The loading screen is hidden whatever the login result.
		Core.SocialRelationService.Login( provider, (bool a) => { WindowsController.ShowLoading(false); } );
	}

	[DebugMenu( "Social/Relation", "Login(test_user1)", true )]
	public static void DebugMenu_LoginTest_user1()
	{
		LoginTest( Core.SocialManager.GetProvider< SocialRelationTest.TestProvider >(), "1" );
	}

	[DebugMenu( "Social/Relation", "Login(test2_user1)", true )]
	public static void DebugMenu_LoginTest2_user1()
	{
		LoginTest( Core.SocialManager.GetProvider< SocialRelationTest.Test2Provider >(), "1" );
	}

	[DebugMenu( "Social/Relation", "Login(test_user2)", true )]
	public static void DebugMenu_LoginTest_user2()
	{
		LoginTest( Core.SocialManager.GetProvider< SocialRelationTest.TestProvider >(), "2" );
	}

	/// <summary>
	/// Debug helper. With a provider, it only acts if that provider is logged in, and sends its id
	/// and user id to "test.social.deleteRelation". With null, it logs out all providers and sends
	/// the request with no parameters.
	/// </summary>
	private static void DeleteSocialRelation( SocialProvider p )
	{
		string uid = string.Empty;
		if( p != null )
		{
			if( p.IsLogined )
			{
				// UserId is read before Logout so the request still carries it.
				uid = p.UserId;
				p.Logout();
			}
			else
			{
				return;
			}
		}
		else
		{
			Core.SocialManager.LogoutAllExceptProvider( null, null );
		}
		WindowsController.ShowLoading();
		BackEndRequest.CallWithSession( "test.social.deleteRelation",
		                                p != null ? new
		                                {
			social_net = p.providerId,
			social_id = uid
		}
		                                : null,
		                                (JsonObject a) => { Log( "social.forget" ); WindowsController.ShowLoading(false); },
		                                (BackEndResult a) => { LogError( "social.forget" ); WindowsController.ShowLoading(false); } );
	}

	[DebugMenu( "Social/Relation", "Delete test & test2 all relations", true )]
	public static void DebugMenu_DeleteTestRelations()
	{
		DeleteSocialRelation( null );
	}

	[DebugMenu( "Social/Relation", "Delete current Google relation", true )]
	public static void DebugMenu_DeleteRelation_Google()
	{
		DeleteSocialRelation( Core.SocialManager.GetProvider< GooglePlayGamesProvider >() );
	}

	[DebugMenu( "Social/Relation", "Delete current FB relation", true )]
	public static void DebugMenu_DeleteRelation_FB()
	{
		DeleteSocialRelation( Core.SocialManager.GetProvider< FacebookProvider >() );
	}

	[DebugMenu( "Social/Relation", "Delete current VK relation", true )]
	public static void DebugMenu_DeleteRelation_VK()
	{
		DeleteSocialRelation( Core.SocialManager.GetProvider< VkontakteProvider >() );
	}

	[DebugMenu( "Social/Relation", "Ask user change", true )]
	public static void DebugMenu_ShowAskUserChange()
	{
		// Fills the conflict window with made-up names and two stub saves, one a day old and one
		// current, with different levels and currencies.
		ShowAskUserChange( new OldNewUserParams{ user_name_old = "Vasya", user_name_new = "Petya", social_net_old = Core.SocialManager.GetProvider("google").locName, social_net_new = Core.SocialManager.GetProvider("fb").locName },
		                   new StubSaveInfo( System.DateTime.Now - TimeSpan.FromDays( 1 ), 17, 1234, 321, 10000 ),
		                   new StubSaveInfo( System.DateTime.Now, 19, 2345, 432, 20000 ), null );
	}

	[DebugMenu( "Social/Relation", "Ask new game", true )]
	public static void DebugMenu_ShowAskNewGame()
	{
		ShowAskNewGame( new OldNewUserParams{ user_name_old = "Vasya", user_name_new = "Petya", social_net_old = Core.SocialManager.GetProvider("google").locName, social_net_new = Core.SocialManager.GetProvider("fb").locName }, null );
	}

	[DebugMenu( "Social/Relation", "Ask social relate", true )]
	public static void DebugMenu_ShowAskSocialRelate()
	{
		ShowAskSocialRelate( new OldNewUserParams{ user_name_old = "Vasya", user_name_new = "Petya", social_net_old = Core.SocialManager.GetProvider("google").locName, social_net_new = Core.SocialManager.GetProvider("fb").locName }, null );
	}

	[DebugMenu( "Social/Relation", "Ask user switch", true )]
	public static void DebugMenu_AskUserSwitch()
	{
		// Opens the choice window directly, outside the login flow, with a callback of null.
		GUIWndSocialChoice.AskUserChange( new[]{ "vk", "fb" }, new SaveInfo[]{
			new SaveInfo( System.DateTime.Now - TimeSpan.FromDays( 1 ), 17, 1234, 321, 10000 ),
			new SaveInfo( System.DateTime.Now, 19, 2345, 432, 20000 ) }, null );
	}

	#endregion //static Debug menu

	// ISocialRelateService.isBusy
	bool ISocialRelateService.isBusy
	{
		get
		{
			// True from the moment a Task is dequeued until CompleteCurrentTask clears it. This
			// includes time spent waiting on server replies or player dialogs.
			return ( currentTask != null );
		}
	}

	// ISocialRelateService.isGUIShowing
	bool ISocialRelateService.isGUIShowing
	{
		get
		{
			// Set just before a choice or question window opens and cleared in that window's
			// callback.
			return _isGUIShowing;
		}
	}

	// ISocialRelateService.AddProvider
	void ISocialRelateService.AddProvider( SocialProvider provider )
	{
		if( provider == null ) return;
		AddProvider( provider );
	}

	private void AddProvider( SocialProvider provider )
	{
		SocialProvider p;
		// Providers are keyed by providerId. Adding the same instance again does nothing. A
		// different instance with the same id replaces the old one, which is unsubscribed first so
		// only one instance per id drives OnLoginStateChanged.
		if( providers.TryGetValue( provider.providerId, out p ) )
		{
			if( p == provider ) return;
			p.LoginStateChanged -= OnLoginStateChanged;
		}
		providers[ provider.providerId ] = provider;
		Log( "AddProvider - hooked LoginStateChanged for " + provider.providerId );
		provider.LoginStateChanged += OnLoginStateChanged;
	}

	// ISocialRelateService.Login
	void ISocialRelateService.Login( SocialProvider provider, Action< bool > onComplete )
	{
		if( provider == null ) return;
		// A null provider is dropped silently, and onComplete is not called.
		TryNextTask( new Task{ type = TaskTypes.Login, provider = provider, onComplete = onComplete } );
	}

	// ISocialRelateService.Toggle
	void ISocialRelateService.Toggle( SocialProvider provider, bool enable, Action< bool > onComplete )
	{
		if( provider == null ) return;
		// Toggle tasks are always valid to start, so they run even if the provider's state already
		// matches enable.
		TryNextTask( new Task{ type = TaskTypes.Toggle, provider = provider, onComplete = onComplete, enable = enable }, enable );
	}

	#endregion //ISocialRelateService

	#region OnSessionStart

	private void OnSessionStart()
	{
		// Handler for UserNetworkSessionController.SessionStarted, hooked only while a Task waits
		// on a new session. It unhooks itself and runs the deferred action once.
		if( currentTask != null )
		{
			UnhookSessionStart();
			var action = currentTask.sessionStartAction;
			// The action is reset before dispatch so a later session start does not repeat it.
			currentTask.sessionStartAction = Task.SessionStartActions.None;
			switch( action )
			{
			case Task.SessionStartActions.None:
				break;
			case Task.SessionStartActions.Relate:
				RelateUserWithSocialAccount();
				break;
			case Task.SessionStartActions.CompleteTask:
				CompleteCurrentTask( true );
				break;
			default:
				LogError( "OnSessionStart() action is not supported: " + currentTask.sessionStartAction );
				break;
			}
		}
	}

	private void HookSessionStart()
	{
		// The flag keeps the handler from being subscribed twice when several paths call
		// HookSessionStart.
		if( !sessionStartHooked )
		{
			UserNetworkSessionController.SessionStarted += OnSessionStart;
			sessionStartHooked = true;
		}
	}

	private void UnhookSessionStart()
	{
		if( sessionStartHooked )
		{
			UserNetworkSessionController.SessionStarted -= OnSessionStart;
			sessionStartHooked = false;
		}
	}
	#endregion //OnSessionStart

	private static void Log( string message )
	{
		ALNOMEX.Log.Trace( "SocialRelation: " + message );
	}

	private static void LogError( string message )
	{
		ALNOMEX.Log.Error( "SocialRelation: " + message );
	}

	#region Task

	private enum TaskTypes
	{
		Login,
		Toggle,
		SilentLogin
	}

	/// <summary>
	/// One queued request. sessionStartAction records what OnSessionStart should do when the
	/// session the Task is waiting on begins.
	/// </summary>
	private class Task
	{
		public TaskTypes type;
		public SocialProvider provider;
		public Action< bool > onComplete;
		public bool enable = true;

		public enum SessionStartActions
		{
			None,
			Relate,
			CompleteTask
		}

		public SessionStartActions sessionStartAction;

		public Task()
		{
		}

		public bool isStillValidToStart
		{
			get
			{
				// Checked when the Task is dequeued. A Login for an already logged-in provider, or
				// a SilentLogin for a provider that has since logged out, is skipped.
				return 
					( type == TaskTypes.Toggle ||
					 ( type == TaskTypes.Login && !provider.IsLogined ) ||
					 ( type == TaskTypes.SilentLogin && provider.IsLogined ) );
			}
		}
	}

	/// <summary>
	/// Every provider the service has subscribed to, one per providerId.
	/// </summary>
	private Dictionary< string, SocialProvider > providers = new Dictionary< string, SocialProvider >();

	private Queue< Task > tasks = new Queue< Task >();

	private Task currentTask;

	private bool sessionStartHooked;

	private bool _isGUIShowing;

	/// <summary>
	/// Optionally enqueues a Task, then starts the next runnable one unless a current Task holds
	/// the queue. Only a current Task whose provider is compatible with social relation holds it;
	/// otherwise it is replaced.
	/// </summary>
	private void TryNextTask( Task taskToEnqueue = null, bool enable = true )
	{
		if( taskToEnqueue != null ) tasks.Enqueue( taskToEnqueue );
		if( currentTask != null && currentTask.provider.isCompatibleWithSocialRelation )
		{
			Log( "TryNextTask: currentTask != null, providerId=" + currentTask.provider.providerId );
			return;
		}
		do
		{
			// Dequeues until a Task is still valid. Skipped Tasks are discarded without firing
			// their onComplete. If the queue runs out, currentTask stays null.
			currentTask = null;
			if( tasks.Count == 0 )
			{
				Log( "TryNextTask: tasks.Count == 0" );
				return;
			}
			currentTask = tasks.Dequeue();
			Log( "TryNextTask: currentTask.isStillValidToStart=" + currentTask.isStillValidToStart + " provider=" + currentTask.provider.providerId );
		}
		while( !currentTask.isStillValidToStart );
		// Makes sure the provider's LoginStateChanged is hooked, because a successful login only
		// finishes through that event.
		AddProvider( currentTask.provider );
		Log( "TryNextTask: currentTask.type=" + currentTask.type );
		switch( currentTask.type )
		{
		case TaskTypes.Login:
			// Only a failed login completes here. On success the provider raises
			// LoginStateChanged, and OnLoginInternal continues the Task.
			currentTask.provider.Login( (bool loginOk) => {
				if( !loginOk ) CompleteCurrentTask( false );
			} );
			break;
		case TaskTypes.Toggle:
			// If the provider was logged in (turning off), or is still not logged in afterwards,
			// the toggle completes here. A toggle that newly logs in is finished by the
			// OnLoginInternal path instead.
			bool wasLogined = currentTask.provider.IsLogined;
			currentTask.provider.Toggle( currentTask.enable, (bool ok) => {
				if( wasLogined || !currentTask.provider.IsLogined ) CompleteCurrentTask( ok );
			} );
			break;
		case TaskTypes.SilentLogin:
			// The provider is already logged in, and the current Task matches it, so this goes
			// straight to the server login.
			OnLoginInternal( currentTask.provider );
			break;
		default:
			LogError( "task type is not implemented: " + currentTask.type );
			CompleteCurrentTask( false );
			break;
		}
	}

	private void CompleteCurrentTask( bool success )
	{
		// Clears currentTask before firing onComplete, so a callback that queues new work sees the
		// service as idle.
		if( currentTask != null )
		{
			Log( "CompleteCurrentTask success=" + success + " currentTask.providerId=" + currentTask.provider.providerId );
			var task = currentTask;
			currentTask = null;
			if( success && task.provider.IsLogined )
			{
				// This flag is what was_login checks. Once it is set, later logins of this
				// provider outside a Task no longer queue a SilentLogin.
				DataVault.SetValue( "was_login_" + task.provider.providerId, true );
				task.provider.CheckLoginReward();
			}
			task.onComplete.Fire( success );
		}
		// Runs even when there was no current Task, so the queue keeps moving.
		TryNextTask( null, true );
	}

	#endregion

	#region Login/Logout provider

	private void OnLoginStateChanged( SocialProvider provider  )
	{
		// Logouts are ignored; only a transition to logged in starts the server flow.
		if( provider.IsLogined )
		{
			OnLoginInternal( provider );
		}
	}

	private bool was_login(string providerId) {
		return DataVault.Contains("was_login_" + providerId);
	}

	private void OnLoginInternal( SocialProvider provider )
	{
		// A login that does not belong to the current Task is treated as silent. It is queued as a
		// SilentLogin only for a provider that has never completed a successful login here;
		// otherwise nothing more happens.
		if( currentTask == null || currentTask.provider.providerId != provider.providerId )
		{
			Log( "OnLoginInternal: is silent login of " + provider.providerId );
			if( currentTask == null ) Log( "OnLoginInternal: currentTask == null" );
			else Log( "OnLoginInternal: currentTask.provider.providerId == " + currentTask.provider.providerId );
			if( !was_login(provider.providerId) )
			{
				Log ( "OnLoginInternal: was_login is not set - create TaskTypes.SilentLogin" );
				TryNextTask( new Task{ type = TaskTypes.SilentLogin, provider = provider } );
			}
			return;
		}
		Log( "OnLoginInternal: Analytics.UserLogined(provider.providerId, provider.UserId)" );
		Analytics.UserLogined( provider.providerId, provider.UserId );
		// The success ending: first-login handling, a server relation update, then completion.
		Action onCompleteTrue = () => {
			if( !provider.IsLoginedBefore )
			{
				provider.OnFirstLogin();
			}
			provider.UpdateServerRelation();
			CompleteCurrentTask( true );
		};
		// The failure ending: logs the provider out so its state matches the failed Task.
		Action onCompleteFalse = () => {
			Log( "Logout provider " + provider.providerId );
			provider.Logout();
			CompleteCurrentTask( false );
		};
		Log( "OnLoginInternal: social.login" );
		// The token is fetched asynchronously, and the server call is made inside its callback.
		provider.UserToken( ( string userToken ) => {
			string loadPrev = string.Empty;
			BackEndRequest.CallWithSession( "social.login",
			                                new { social_net = provider.providerId,
				social_id = provider.UserId,
				social_token = userToken,
				loadprev = loadPrev
			},
			                                ( JsonObject json ) => {
				// Saves the current progress, then starts a new game for this provider. Relating
				// the account is deferred to OnSessionStart. If saving fails, the Task fails.
				Action startNewGameAction = () => {
					storeSaveService.StoreSave( () => {
						// Set before the new game starts so OnSessionStart knows to relate the
						// account.
						currentTask.sessionStartAction = Task.SessionStartActions.Relate;
						newGameService.StartNewGame( provider.providerId, () => {
							HookSessionStart();
							// Resetting the session identifier leads to a new session being
							// established, which is the event OnSessionStart is hooked to.
							NetworkService.ResetSessionIdentifier();
							Timer.WaitWhile( () => {
								if( NetworkService.IsSessionIntialized && !SaveFileCloudStorage.CanSave )
								{
									if( !provider.IsLoginedBefore )
									{
										provider.OnFirstLogin();
									}
									provider.UpdateServerRelation();
									return true;
								}
								return false;
							}, 0.1f );
						} );
					}, () => {
						onCompleteFalse.Fire();
					} );
				};

				// Switches to the server user given by the uid and token from the reply. Other
				// providers are logged out first, and the Task completes from OnSessionStart once
				// the new session starts.
				Action< string, string > startOtherSession = ( _uid, _token) => {
					currentTask.sessionStartAction = Task.SessionStartActions.CompleteTask;
					
					Core.SocialManager.LogoutAllExceptProvider( currentTask.provider.providerId, () => {
						HookSessionStart();
						userChangeSevice.StartSession( _uid, _token );
						Timer.WaitWhile( () => {
							if( NetworkService.IsSessionIntialized && !SaveFileCloudStorage.CanSave )
							{
								if( !provider.IsLoginedBefore )
								{
									provider.OnFirstLogin();
								}
								provider.UpdateServerRelation();
								return true;
							}
							return false;
						}, 0.1f );
					} );
				};

				var jsonStatus = json.GetString( "status", string.Empty );
				Log( "social.login status=" + jsonStatus );
				// An unrecognised or missing status becomes UNKNOWN and falls to the failing
				// default branch.
				LoginStatuses status = jsonStatus.TryToEnum( LoginStatuses.UNKNOWN );

				var uid = json.GetString( "uid", string.Empty );
				var token = json.GetString( "token", string.Empty );

				switch( status )
				{
				// The server re-bound the session to this social account. The predicate returns
				// true once a session is initialised while SaveFileCloudStorage.CanSave is false.
				// Until then, each call resets the session identifier and waits for a session
				// start to complete the Task.
				case LoginStatuses.SESSION_RESTART:

					if( !provider.IsLoginedBefore )
					{
						provider.OnFirstLogin();
					}
					provider.UpdateServerRelation();

					Timer.WaitWhile( () => {
						if( NetworkService.IsSessionIntialized && !SaveFileCloudStorage.CanSave )
						{
							return true;
						}
						NetworkService.ResetSessionIdentifier();
						BackEndRequest.WaitForSessionStart( onCompleteTrue );
						return false;
					}, 0.1f );
					break;

				case LoginStatuses.USER_CHANGE:
					Action doUserChange = () => {
						WindowsController.ShowLoading( true, () => {
						} );
						SaveFileCloudStorage.Initialize( CloudSaveService.Instance, () => {
							storeSaveService.StoreSave( () => {
								startOtherSession( uid, token );
							}, () => {
								onCompleteFalse();
								WindowsController.ShowLoading( false );
							} );
						} );
					};
					var socialsArr = json.GetArray( "socials", null );
					// Without a last save or a list of other socials, there is nothing to compare,
					// so the switch happens without asking.
					if( !json.Contains( "save_last" ) || socialsArr == null || socialsArr.Count < 1 )
					{
						doUserChange.Invoke();
					}
					else
					{
						SceneControl.WaitForLoadingComplete( () => {
							// Open gui to ask to select user from ways: rewrite progress OR use other social OR be stay at the one

							SaveInfo theirs = DataCore.Instance.saveInfo;
							SaveInfo mine = ( new LastSaveInfo( json ) ).info;

							_isGUIShowing = true;
							GUIWndSocialChoice.AskUserChange( new[]{ socialsArr[0].ToString(), provider.providerId }, new[] { theirs, mine }, (int selectedIndex) => {
								_isGUIShowing = false;
								// Index 1 is the second option, this provider with the server
								// save, so the switch goes ahead. Any other choice keeps the
								// current user and fails the Task.
								if( selectedIndex == 1 )
								{
									doUserChange.Invoke();
								}
								else
								{
									onCompleteFalse.Fire();
								}
							} );
						} );
					}
					break;
				
				case LoginStatuses.ASK_USER_CHANGE:
				case LoginStatuses.ASK_GAME_NEW:
				case LoginStatuses.ASK_SOCIAL_RELATE:

					// socialInfo describes the account the server already knows. Its name and
					// network fill the "old" half of the question texts.
					var socialInfo = json.GetObject( "socialInfo", null );
					var prevUserName = socialInfo.GetString( "name_first", string.Empty );
					var prevSocialNet = SocialProvider.GetLocName( socialInfo.GetString( "social_net", null ) );

					// All three questions need the new user's first name from the provider graph,
					// so without it the Task fails.
					if( provider.graph == null || provider.graph.user == null )
					{
						// be sure: it's impossible
						LogError( "No provider.graph yet - cannot ask user correctry. status=" + status + " providerId=" + provider.providerId );
						onCompleteFalse.Fire();
						return;
					}

					var newUserName = provider.graph.user.firstName;
					
					var questionParams = new OldNewUserParams {
						user_name_old = prevUserName,
						social_net_old = prevSocialNet,
						user_name_new = newUserName,
						social_net_new = provider.locName
					};

					// ASK_USER_CHANGE with a last save: the conflict resolver chooses between the
					// local save and the server one.
					if( status == LoginStatuses.ASK_USER_CHANGE )
					{
						if( json.Contains( "save_last" ) )
						{
							var oldSaveInfo = new LastSaveInfo( json );
							_isGUIShowing = true;
							Action< bool, bool > onResult = ( bool yes, bool rewrite ) => {
								_isGUIShowing = false;
								// rewrite restarts the session exactly as SESSION_RESTART does.
								// yes means the local save was picked, and leads to switching
								// users. Anything else fails the Task.
								if( rewrite )
								{
									Analytics.SocialRelationReplaceUser( LoginStatuses.ASK_USER_CHANGE.ToString(), uid, token );
									
										Timer.WaitWhile( () => {
											if( NetworkService.IsSessionIntialized && !SaveFileCloudStorage.CanSave )
											{
												return true;
											}
											NetworkService.ResetSessionIdentifier();
											BackEndRequest.WaitForSessionStart( onCompleteTrue );
											return false;
										}, 0.1f );
								}
								else if( yes )
								{
									startOtherSession( uid, token );
								}
								else
								{
									onCompleteFalse();
								}
							};
							ShowAskUserChange( questionParams, oldSaveInfo, null, onResult );
						} else {
							// With no server save to compare, the user switch happens without
							// asking.
							startOtherSession( uid, token );
						}
					}
					else if( status == LoginStatuses.ASK_GAME_NEW )
					{
						_isGUIShowing = true;
						ShowAskNewGame( questionParams, (bool yes) => {
							_isGUIShowing = false;
							if( yes )
							{
								// Accepting starts a new game under this account; declining fails
								// the Task.
								startNewGameAction();
							}
							else
							{
								onCompleteFalse();
							}
						} );
					}
					else if( currentTask.type == TaskTypes.SilentLogin && !was_login( provider.providerId ) )
					{
						// A silent login of a provider with no recorded successful login relates
						// the account without asking.
						Analytics.SocialRelationAskYesAuto(LoginStatuses.ASK_SOCIAL_RELATE.ToString());
						RelateUserWithSocialAccount();
					}
					else
					{
						_isGUIShowing = true;
						// Here yes starts a new game and no relates the current progress to the
						// account; neither answer fails the Task.
						ShowAskSocialRelate( questionParams, (bool yes) => {
							_isGUIShowing = false;
							if( yes )
							{
								startNewGameAction();
							}
							else
							{
								RelateUserWithSocialAccount();
							}
						} );
					}
					break;
				
				case LoginStatuses.SOCIAL_RELATE:
					// Relates first, then saves progress. The Task completes true or false
					// depending on the save.
					RelateUserWithSocialAccount( () => {
						storeSaveService.StoreSave( onCompleteTrue, onCompleteFalse );
					} );
					break;
				
				default:
					// invalid json status
					LogError( "social.login invalid status=" + jsonStatus );
					// Covers UNKNOWN and any status without its own case.
					onCompleteFalse.Fire();
					break;
				}
			},
			                                ( BackEndResult ber ) => {
				LogError( "social.login error: " + ( ber.fatalError != null ? ber.fatalError.Message : "unknown" ) );
				onCompleteFalse.Fire();
			} );
		} );
	}

	private void RelateUserWithSocialAccount()
	{
		// Convenience overload whose success simply completes the current Task.
		RelateUserWithSocialAccount( () => { CompleteCurrentTask( true ); } );
	}

	private void RelateUserWithSocialAccount( Action onSuccess )
	{
		// Needs the current Task's provider; without one, it fails and moves the queue on.
		if( currentTask == null || currentTask.provider == null )
		{
			CompleteCurrentTask( false );
			return;
		}
		SocialProvider provider = currentTask.provider;
		Log( "RelateUserWithSocialAccount providerId=" + provider.providerId + " started" );
		provider.UserToken( ( string userToken ) => {
			// The token is written as "***" so it does not appear in the trace log.
			Log( string.Format(
				"social.relateAccount2 social_net={0} social_id={1} social_token={2} name_fist={3} name_last={4} sex={5}",
				provider.providerId, provider.UserId, "***", provider.graph.user.firstName, provider.graph.user.lastName,
				provider.sex ) );
			BackEndRequest.CallWithSession( "social.relateAccount2",
			                                new {
				social_net = provider.providerId,
				social_id = provider.UserId,
				social_token = userToken,
				name_first = (string)provider.graph.user.firstName,
				name_last = (string)provider.graph.user.lastName,
				sex = (string)provider.sex
			},
			                                ( JsonObject a ) => {
				Log( "RelateUserWithSocialAccount providerId=" + provider.providerId + " SUCCEEDED" );
				if( !provider.IsLoginedBefore )
				{
					provider.OnFirstLogin();
				}
				provider.UpdateServerRelation();
				onSuccess.Fire();
			},
			                                ( BackEndResult r ) => {
				// On failure the provider is logged out and the Task fails; onSuccess is not
				// called.
				LogError( "RelateUserWithSocialAccount providerId=" + provider.providerId + " FAILED: " + r.fatalError );
				provider.Logout();
				CompleteCurrentTask( false );
			} );
		} );
	}

	#endregion

	#region User change

	/// <summary>
	/// Values substituted into the localized question texts.
	/// </summary>
	private class OldNewUserParams
	{
		public string user_name_old { get; set; }
		public string social_net_old { get; set; }
		public string user_name_new { get; set; }
		public string social_net_new { get; set; }
	}

	/// <summary>
	/// Mirrors the "status" strings returned by "social.login". UNKNOWN is the fallback for
	/// parsing.
	/// </summary>
	private enum LoginStatuses
	{
		UNKNOWN,
		SESSION_RESTART,
		USER_CHANGE,
		ASK_USER_CHANGE,
		ASK_GAME_NEW,
		ASK_SOCIAL_RELATE,
		SOCIAL_RELATE
	}

	/// <summary>
	/// Wraps a SaveInfo so the debug menu can feed the conflict resolver.
	/// </summary>
	private class StubSaveInfo : ISaveInfo
	{
		private SaveInfo saveInfo;

		public StubSaveInfo( System.DateTime _lastChange, int _playerLevel, int _coins, int _rubies, int _expirience )
		{
			saveInfo = new SaveInfo( _lastChange, _playerLevel, _coins, _rubies, _expirience );
		}

		public SaveInfo info
		{
			get
			{
				return saveInfo;
			}
		}

		public SaveMetadata metadata
		{
			get
			{
				// Callers that need metadata cannot use this stub.
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Waits for scene loading, then lets SaveConflictResolver pick between two saves. The old
	/// account's network and name are passed to it alongside the localized description.
	/// </summary>
	private static void ShowAskUserChange( OldNewUserParams questionParams, ISaveInfo theirs, ISaveInfo mine, Action< bool, bool > onResult )
	{
		SceneControl.WaitForLoadingComplete( () => {
			SaveConflictResolver.Instance.Resolve( theirs, mine, (ISaveInfo selected, bool rewrite) => {
				// rewrite|merge|ask info
				var isOld = selected == theirs;
				// isOld is true only if the resolver returned the theirs instance itself.
				// Analytics records the choice only when no rewrite was requested.
				if( !rewrite )
				{
					Analytics.SocialRelationAsk( LoginStatuses.ASK_USER_CHANGE.ToString(), isOld );
				}
				onResult.Fire( isOld, rewrite );
			}, Localize.Text( "Wnd_userconflict_descr", questionParams ), questionParams.social_net_old, questionParams.user_name_old
			);
		} );
	}

	/// <summary>
	/// res is true for "new game". It is passed on unchanged and logged as-is.
	/// </summary>
	private static void ShowAskNewGame( OldNewUserParams questionParams, Action< bool > onResult )
	{
		SceneControl.WaitForLoadingComplete( () => {
			WindowsController.ShowQuestion(
				Localize.Text( "social_ask_game_new", questionParams ),
				( bool res ) => {
				Analytics.SocialRelationAsk( LoginStatuses.ASK_GAME_NEW.ToString(), res );
				onResult.Fire( res );
			},
			true,
			Localize.Text( "button_new_game" ),
			Localize.Text( "button_continue_the_game" ),
			1f );
		} );
	}

	private static void ShowAskSocialRelate( OldNewUserParams questionParams, Action< bool > onResult )
	{
		SceneControl.WaitForLoadingComplete( () => {
			WindowsController.ShowQuestion( 
				Localize.Text( "social_ask_social_relate", questionParams ),
				( bool res ) => {
				// Analytics receives the inverse of res, so it records whether the player chose to
				// continue rather than start a new game.
				Analytics.SocialRelationAsk( LoginStatuses.ASK_SOCIAL_RELATE.ToString(), !res );
				onResult.Fire( res );
			},
			true,
			Localize.Text( "button_new_game" ),
			Localize.Text( "button_continue_the_game" ),
			1f );
		} );
	}

	#endregion //User change
}
