/*
 * Sends packs of server commands either as a Unity coroutine or as a blocking call, and offers
 * three calling styles on top. Call and CallWithSession deliver one command's data or an error
 * through callbacks, and CallWithSessionSync blocks until it has a result. CallOneWay queues
 * fire-and-forget commands in a static pack. A background loop sends that pack in chunks of at
 * most 100 once a session exists. Unsent commands go back to the head of the queue on a fatal
 * error, pause or quit, and the queue is saved to a file when it changed. ServerCounters takes
 * counter values from responses and announces changes from its Update. PlayDayService raises an
 * event when a countdown ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALNOMEX;
using UnityEngine;


using Object = UnityEngine.Object;

namespace ALNOMEX
{
	
	public class BackEndRequest
	{
        /// <summary>
        /// Upper bound on commands per request when OneWayProcessor drains its batch. A batch of
        /// 250 goes out as 100, then 100, then 50.
        /// </summary>
        private const int MAX_BUNCH_SIZE = 100;

        private readonly CommandsPack mPack;

        /// <summary>
        /// Written by the result callback in Process and by DoRequestSync. Process resets it to
        /// null before each send, so null after completion means no result arrived.
        /// </summary>
        private volatile BackEndResult mResult;
        private bool mAsyncCommand;
        /// <summary>
        /// Set only when the request is built from a single Command. GetCommandStatus returns null
        /// without it, and GetCommandResult throws without it.
        /// </summary>
        private Command mCommand;

        // Случай, когда сервер "делает долго"
        private const float LONG_WAIT_DURATION = 15.0f;

        public BackEndRequest( CommandsPack pack )
        {
            if ( pack == null )
            {
                throw new System.ArgumentNullException( "pack" );
            }

            mPack = pack;
        }

        public BackEndRequest( Command command )
            : this( new CommandsPack( command ) )
        {
            mCommand = command;
        }

        public BackEndRequest( string cmdName, System.Object args )
            :
            this( new Command( cmdName, args ) )
        {
            
        }

        public BackEndResult Result { get { return mResult; } }

        public override string ToString()
        {
        	return mPack.ToString();
        }

        public bool IsCommandTypeAsync { get { return mAsyncCommand; } set { mAsyncCommand = value; } }

        /// <summary>
        /// Starts the async call and yields one frame at a time until the IAsyncResult completes,
        /// then disposes it if it is disposable. The callback throws on a null result; otherwise it
        /// passes the results to ServerCounters before storing the result. If completion arrives
        /// with no stored result, that is only logged.
        /// </summary>
        private IEnumerator Process()
        {
            mResult = null;

            Action<BackEndResult> onResult = delegate( BackEndResult result ) 
                {
                    if ( result == null )
                    {
                        throw new System.ArgumentNullException("result");
                    }

                    ServerCounters.Process(result.result);
                    mResult = result;
                };

            IAsyncResult async = NetworkService.InvokeAsync( mPack, onResult, IsCommandTypeAsync );
            while( !async.IsCompleted )
            {
                yield return null;
            }

            var disp = async as IDisposable;
            if (disp != null)
            {
                disp.Dispose();
            }

            if ( mResult == null )
            {
                Log.Error( "Success signal received, but data not set." );
            }
        }

        /// <summary>
        /// Callers can yield on the returned Coroutine and then read Result.
        /// </summary>
        public Coroutine DoRequest()
        {
	    return CoroutineHelper.StartCoroutineWrapper(Process());
        }
        
        /// <summary>
        /// Stores and returns what NetworkService.Invoke gives. This skips the ServerCounters step
        /// that Process performs.
        /// </summary>
        public BackEndResult DoRequestSync()
        {
            return mResult = NetworkService.Invoke( mPack );
        }

        /// <summary>
        /// Returns null instead of throwing when there is no single command, no result yet, or no
        /// results list.
        /// </summary>
        public CommandResult GetCommandStatus()
        {
        	if ( mCommand == null || Result == null || Result.result == null )
        	{
        		return null;
        	}

        	return Result.result.GetResultById( mCommand.Id );
        }

        /// <summary>
        /// Checks, in order, that the command is set, a result exists, there is no fatal error, the
        /// command's entry is present, its status is OK and it has data; each failure throws
        /// InvalidOperationException. A fatal error first records whether it was maintenance and
        /// passes through DefaultErrorHandler. Getting past that check clears the maintenance flag.
        /// </summary>
        public JsonObject GetCommandResult()
        {
        	if ( mCommand == null )
        	{
        		throw new System.InvalidOperationException( "Command not set" );
        	}

        	if ( Result == null )
        	{
        		throw new System.InvalidOperationException( "Result not retrieved" );
        	}

        	var fatalError = Result.fatalError;
        	if ( fatalError != null )
        	{
        		NetworkService.isServerMaintenance = Result.fatalError.Code == CommandCode.SERVER_MAINTENANCE;
        		BackEndRequest.DefaultErrorHandler(Result);
				throw new System.InvalidOperationException( "Fatal error during call.\n" + Result ); 
        	}
		NetworkService.isServerMaintenance = false;

        	var cmdResult = Result.result.GetResultById( mCommand.Id );
        	if ( cmdResult == null )
        	{
				throw new System.InvalidOperationException( "Result of specified command not found.\n" + Result ); 
        	}
    		
    		if ( cmdResult.Status != CommandStatus.OK )
    		{
    			throw new System.InvalidOperationException( string.Format( "Bad result status {0} message: {1}",
    			                                                          cmdResult.Status,
    			                                                          cmdResult.Message) );
    		}
    		
    		var obj = cmdResult.data;
    		if ( obj == null )
    		{
				throw new System.InvalidOperationException( "Field data not found in response.\n" + Result ); 
    		}
    		
    		return obj;
        }

        /// <summary>
        /// Routes a finished request. A missing result becomes NET_COMM_ERROR for onError. A fatal
        /// error goes to onError unless the device change processor takes it. A missing results
        /// list on the request becomes COMMAND_NOT_DEFINED. Otherwise each results entry is wrapped
        /// in a CommandResult and passed to onCommand.
        /// </summary>
        private static void HandleErrorResult( BackEndResult result, BackEndRequest request, Action<BackEndResult> onError, Action<CommandResult> onCommand )
        {
            if ( result == null )
            {
                if ( onError != null )
                {
                    onError( new BackEndResult(  CommandStatus.ERROR, CommandCode.NET_COMM_ERROR, "Result is not delivered.\n" + request ) );
                }
                return;
            }

            if ( result.fatalError != null )
            {
                // NOT_AUTHORIZED while the client still holds a session id clears that id. Through
                // NetworkService, this also pushes queued one-way commands first.
                if ( ( result.fatalError.Code == CommandCode.NOT_AUTHORIZED )
                     && NetworkService.IsSessionIntialized )
                {
                    Log.Warning( "Session lost on server." );
                    NetworkService.ResetSessionIdentifier();
                }

                // When the processor takes the error, it keeps the onError call to run later
                // instead of running it now.
                if ( deviceChangeProcessor.Process( result, onError ) )
                {
                    return;
                }

                if ( onError != null )
                {
                    onError( result );
                }

                return;
            }

            var results = request.Result != null && request.Result.result != null ? request.Result.result : null;
            if ( results == null )
            {
                if ( onError != null )
                {
                    onError( new BackEndResult(  CommandStatus.ERROR, CommandCode.COMMAND_NOT_DEFINED, "Command result not found.\n" + request ) );
                }
                return;
            }
            foreach( IDictionary jsObj in results )
            {
                CommandResult cmdResult = new CommandResult( jsObj );
                if ( onCommand != null )
                {
                    onCommand( cmdResult );
                }
            }
        }

        /// <summary>
        /// Accepts only DEVICE_CHANGED errors while a session exists and returns false for anything
        /// else. The first accepted error creates the callback list and queues an error popup. When
        /// the window controller invokes the second handler, loading is shown, the session is
        /// cleared, and the next SessionStarted event hides loading, runs every stored callback and
        /// drops the list. Errors that arrive while the list exists only add their onError call, so
        /// one popup serves them all.
        /// </summary>
        private class DeviceChangeErrorProcessor
        {
            private List< Action > callbacks;

            public bool Process( BackEndResult result, Action< BackEndResult > onError )
            {
                if ( ( result.fatalError.Code != CommandCode.DEVICE_CHANGED ) || !NetworkService.IsSessionIntialized)
                {
                    return false;
                }

                ALNOMEX.Log.Warning( "Device was changed" );

                if ( callbacks == null )
                {
                    callbacks = new List< Action >();

                    WindowsController.EnqueueWithInitHandler< GUIWindow >(
                        Prefabs.GUIErrorPopup,
                        delegate( GUIWindow wnd )
                        {
                            ( (GUIErrorPopup)wnd ).ShowError(
                                Localize.Text( "ERR_DEVICE_CHANGED" ),
                                GUIWndSupport.SupportType.TECHNICAL,
                                true,
                                GUIErrorPopup.DecorType.none );
                        },
                        true,
                        delegate
                        {
                            WindowsController.ShowLoading( true );
                            Action onSessionStarted = null;
                            onSessionStarted = delegate()
                            {
                                WindowsController.ShowLoading( false );
                                try
                                {
                                    // Необходимо повторить сохранённые запросы на сервер.
                                    foreach ( Action action in callbacks )
                                    {
                                        action();
                                    }
                                }
                                finally
                                {
                                    // Список запросов не нужен, если нет активнной сессии.
                                    callbacks = null;
                                }

                                // Unsubscribes after running, so a later session start replays
                                // nothing; by this point the list is already null.
                                UserNetworkSessionController.SessionStarted -= onSessionStarted;
                            };

                            UserNetworkSessionController.SessionStarted += onSessionStarted;
                            NetworkService.ResetSessionIdentifier();
                        });
                }

                // With a null onError nothing is stored, yet the error still counts as handled and
                // true is returned.
                if ( onError != null )
                {
                    // Необходимо повторить сохранённые запросы на сервер.
                    callbacks.Add(
                        delegate
                        {
                            onError( result );
                        } );
                }

                return true;
            }
        }

        private static DeviceChangeErrorProcessor deviceChangeProcessor = new DeviceChangeErrorProcessor();

        // Самое последнее время начала запроса, если запрос не завершились.
        private static DateTime? _requestPendedStamp;

        // Вспомогательное свойство, указывающее как долго сервер не отвечает на запрос.
        public static bool IsLongWait
        {
            get
            {
                // True only while a request started through the static DoRequest has been pending
                // for more than 15 seconds. For example, a stamp at t read at t+16s gives 16 > 15.
                return _requestPendedStamp.HasValue && (DateTime.UtcNow - _requestPendedStamp.Value).TotalSeconds > LONG_WAIT_DURATION;
            }
        }

        /// <summary>
        /// With waitSession, it fails at once with SERVER_MAINTENANCE when that flag is set;
        /// otherwise it waits frame by frame for a session. In every case it then waits until the
        /// device reports internet reachability, sends the request, and hands the outcome to
        /// ExtractRequestResult.
        /// </summary>
        private static IEnumerator DoRequest( BackEndRequest request, long cmdId, Action<JsonObject> onRequest, Action<BackEndResult> onError, bool waitSession = false )
        {
        	if (waitSession)
        	{
                if (NetworkService.isServerMaintenance)
                {
                    onError.Fire(new BackEndResult(CommandStatus.ERROR, CommandCode.SERVER_MAINTENANCE, string.Empty));
                    yield break;
                }
				while( !ALNOMEX.BackEndRequest.IsSessionIntialized )
				{
					yield return new WaitForEndOfFrame();
				}
        	}
		
        	while( Application.internetReachability == NetworkReachability.NotReachable)
        	{
                yield return new WaitForEndOfFrame();
        	}

            // Keeps the earliest start when requests overlap, so IsLongWait measures from the
            // oldest one. The first request to finish clears the stamp for all of them.
            _requestPendedStamp = _requestPendedStamp ?? DateTime.UtcNow;
            yield return request.DoRequest ();
            _requestPendedStamp = null;

            ExtractRequestResult(request, cmdId, onRequest, onError);
        }

        /// <summary>
        /// Turns the request's outcome into exactly one callback. onError receives NET_COMM_ERROR,
        /// the fatal error itself, COMMAND_NOT_FOUND, the command's own status and code, or
        /// COMMAND_DATA_NOT_FOUND. onRequest receives the data only when every check passes. A
        /// fatal error also sets the maintenance flag to whether its code is SERVER_MAINTENANCE.
        /// </summary>
        private static void ExtractRequestResult(BackEndRequest request, long cmdId, Action<JsonObject> onRequest, Action<BackEndResult> onError)
        {
        	var result = request.Result;
        	if ( result == null )
        	{
        		onError.Fire( new BackEndResult(  CommandStatus.ERROR, CommandCode.NET_COMM_ERROR, "Result is not delivered.\n" + request ) );
        		return;
        	}
        
        	if ( result.fatalError != null )
        	{
        		NetworkService.isServerMaintenance = result.fatalError.Code == CommandCode.SERVER_MAINTENANCE;
        		onError.Fire( result );
        		return;
        	}
        
        	var cmdResult =	request.Result != null && request.Result.result != null
                    ? request.Result.result.GetResultById(cmdId)
                    : null;
        	if ( cmdResult == null )
        	{
        		onError.Fire(new BackEndResult(CommandStatus.ERROR, CommandCode.COMMAND_NOT_FOUND, "Command result not found.\n" + request));
        		return;
        	}
        		
        	if ( cmdResult.Status != CommandStatus.OK )
        	{
        		onError.Fire( new BackEndResult(  cmdResult.Status, cmdResult.Code, cmdResult.Message + "\n" + request ) ); 
        		return;
        	}
        		
        	var obj = cmdResult.data;
        	if ( obj == null )
        	{
        		onError.Fire( new BackEndResult( CommandStatus.ERROR, CommandCode.COMMAND_DATA_NOT_FOUND, "Data field not set.\n" + request ) );
        		return;
        	}

        	onRequest.Fire(obj);
        }

        public static bool IsSessionIntialized
        {
        	get
        	{
        		return NetworkService.IsSessionIntialized;
        	}
        }

        private static void DefaultSuccessHandler( JsonObject obj )
        {
        }

        /// <summary>
        /// Logs the message and the whole result for an ERROR status, unless the code is
        /// INVALID_DATE. Warnings are logged with their code and message whatever the status.
        /// </summary>
        private static void DefaultCommandHandler( CommandResult result )
        {
        	if ( result.Status == CommandStatus.ERROR )
        	{
                var code = result.Code;
        		if ( code != CommandCode.INVALID_DATE )
        		{
        			using( var log = Log.Enter("Error") )
        			{
        				log.AppendFormatLine( "{0}", result.Message );
        				log.AppendFormatLine( "Responce:\n{0}", result );
        			}
        		}
        	}
        
        	var warns = result.warnings;
        	if ( warns != null )
        	{
        		using( var log = Log.Enter("Warning") )
        		{
            		foreach( var warn in warns )
            		{
            			log.AppendFormatLine( "#{0}: {1}", warn.code, warn.message );
            		}
            	}
        	}
        }

        /// <summary>
        /// Only results carrying a fatal error reach the command logger; anything else is logged as
        /// an undetermined failure.
        /// </summary>
        public static void DefaultErrorHandler( BackEndResult result )
        {
        	if ( result == null || result.fatalError == null )
        	{
        		Log.Error( "Network error handler could not determine whats goes wrong.\nResponce:\n" + result );
        		return;
        	}
        
        	var cmdResult = result.fatalError;
        	DefaultCommandHandler( cmdResult );
        }
        
        // Simple Request mechanism
        public static Coroutine Call( string command, System.Object args, Action<JsonObject> onRequest = null, Action<BackEndResult> onError = null )
        {
        	// Does not wait for a session: the request goes out once the network is reachable.
        	// Missing callbacks fall back to the default handlers.
        	var cmd = new Command( command, args );
        	var request = new BackEndRequest (cmd);
        	onRequest = ( onRequest ?? DefaultSuccessHandler );
        	onError = ( onError ?? DefaultErrorHandler );
        	bool waitSessionEstablish = false;
        	return CoroutineHelper.StartCoroutineWrapper(DoRequest(request, cmd.Id, onRequest, onError, waitSessionEstablish));
        }

        /// <summary>
        /// Ждет завершения создания сессии и выполняет действие.
        /// </summary>
        /// <returns>Возвращает функцию, которая может быть вызвана для отмены ожидания.</returns>
        public static CancelAction WaitForSessionStart(Action onComplete)
        {
            // Привязано к неуничтожаемому объекту, потому что метод статический.
            Coroutine co = PersistentGameObject.Instance.StartCoroutine(WaitForSessionStartCo(onComplete));
            return () => PersistentGameObject.Instance.StopCoroutine(co);
        }

        /// <summary>
        /// Always yields at least one end of frame before checking, so onComplete is never run
        /// synchronously, even when a session already exists.
        /// </summary>
        private static IEnumerator WaitForSessionStartCo(Action onComplete)
        {
            do
            {
                yield return new WaitForEndOfFrame();
            }
            while (!IsSessionIntialized);

            onComplete.Fire();
        }
        
        // Simple Request with Session mechanism
        public static void CallWithSession( string command, System.Object args = null, Action<JsonObject> onRequest = null, Action<BackEndResult> onError = null )
        {
            if (NetworkService.isServerMaintenance)
            {
                onError.Fire(new BackEndResult(CommandStatus.ERROR, CommandCode.SERVER_MAINTENANCE, string.Empty));
                return;
            }
        	var cmd = new Command( command, args );
        	var request = new BackEndRequest(cmd);
        	onRequest = ( onRequest ?? DefaultSuccessHandler );
        	onError = onError ?? DefaultErrorHandler;
        	bool reInitializeSessionProcess = false;
        	bool waitSessionEstablish = true;

                // Wraps onError. The first NOT_AUTHORIZED fatal error while a session id is held
                // clears the session and reissues the same request, which then waits for a new
                // session. reInitializeSessionProcess limits this to one retry, so any later fatal
                // error goes straight to onError. Other fatal errors are offered to the device
                // change processor first.
                Action<BackEndResult> error = null;
                error = (result) => 
        	{
        		if ( !reInitializeSessionProcess && result != null && 
        			result.fatalError != null)
        		{
        			if ( result.fatalError.Code == CommandCode.NOT_AUTHORIZED && 
        				ALNOMEX.BackEndRequest.IsSessionIntialized )
        			{
        				reInitializeSessionProcess = true;
					NetworkService.ResetSessionIdentifier();
	    				// The retry passes error itself as its handler, which is why the variable
	    				// is declared before it is assigned.
	    				CoroutineHelper.StartCoroutineWrapper(DoRequest(request, cmd.Id, onRequest, error, waitSessionEstablish));
	    			}
	    			else if (!deviceChangeProcessor.Process(result, onError))
	    			{
	    				onError(result);
	    			}
	    		}
	    		else
	    		{
	    			onError(result);
	    		}
	    	};

	    CoroutineHelper.StartCoroutineWrapper(DoRequest(request, cmd.Id, onRequest, error, waitSessionEstablish));
        }

        /// <summary>
        /// Returns null at once when offline, without calling onError. Otherwise it blocks on the
        /// request and returns the command's data, or null after ExtractRequestResult has reported
        /// an error.
        /// </summary>
        public static JsonObject CallWithSessionSync (string command, System.Object args, Action<BackEndResult> onError = null)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return null;
            }

            var cmd = new Command(command, args);
            var request = new BackEndRequest(cmd);
            long cmdId = cmd.Id;
            request.DoRequestSync();

            JsonObject data = null;
            ExtractRequestResult(request, cmdId, (d) => data = d, onError);
            
            return data;
        }

        /// <summary>
        /// Queue of one-way commands waiting to be sent. OneWayProcessor swaps it for a fresh pack
        /// when it takes a batch.
        /// </summary>
        private static CommandsPack _pack = new CommandsPack();
        private static bool _isInitialized = false;
        /// <summary>
        /// Time of the latest CallOneWay. The persistence loop saves only when this differs from
        /// the value it saw last.
        /// </summary>
        private static DateTime mLastCallOneWay = System.DateTime.UtcNow;
        /// <summary>
        /// Commands taken from _pack and currently being sent, or null when idle.
        /// RevertCurrentSendTask puts them back in front of _pack.
        /// </summary>
        private static CommandsPack mCurrentSendTask = null;
        private static string mPersistentCommandsFileName = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "oneWayCalls.json");

        /// <summary>
        /// The first call loads any pack saved in the file and deletes the file even if loading
        /// throws. The outer finally still starts the saving and sending loops and hooks pause and
        /// quit. Each call that gets past this appends its command.
        /// </summary>
        public static void CallOneWay(Command command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            mLastCallOneWay = System.DateTime.UtcNow;
            if (!_isInitialized)
            {
                _isInitialized = true;
                try {
                    if (System.IO.File.Exists(mPersistentCommandsFileName))
                    {
                        try {
                            _pack = CommandsPack.Load(mPersistentCommandsFileName);
                        }
                        finally {
                            System.IO.File.Delete(mPersistentCommandsFileName);
                        }
                    }
                }
                finally {
                    CoroutineHelper.StartCoroutineWrapper(OneWayProcessorPersistence());
                    CoroutineHelper.StartCoroutineWrapper(OneWayProcessor());
                    PersistentGameObject.OnPause += PersistentGameObject_OnPause;
                    PersistentGameObject.OnQuit += PersistentGameObject_OnQuit;
                }
            }
            _pack.Add(command);
        }

        /// <summary>
        /// Sets in-flight commands back into the queue before writing it, so the file also holds
        /// whatever was being sent.
        /// </summary>
        private static void PersistentGameObject_OnQuit ()
        {
            RevertCurrentSendTask();
            SaveOneWayPack();
        }

        private static void PersistentGameObject_OnPause (bool pause)
        {
            if (pause)
            {
                PersistentGameObject_OnQuit();
            }
        }

        public static void CallOneWay( string command, System.Object args )
		{
			CallOneWay( new Command( command, args ) );
		}

                /// <summary>
                /// Pulls any in-flight batch back into the queue and sends the whole queue in one
                /// blocking request with no size limit. On success it replaces the queue with an
                /// empty pack and saves that; an empty queue counts as success. It returns false
                /// and keeps the queue when the send reports a fatal error.
                /// </summary>
                public static bool SendAllOneWayNow()
                {
                    RevertCurrentSendTask();

                    if (SyncSend(_pack))
                    {
                        if (!CleanupPack())
                        {
                            Log.Write("SendAllOneWayNow", "CleanupPack FAILED");
                        }
                        
                        return true;
                    }

                    return false;
                }

                private static bool SyncSend(CommandsPack pack)
                {
                    if (pack == null || pack.Count == 0)
                    {
                        return true;
                    }

                    var bRequest = new BackEndRequest(pack);
                    Log.Write("SyncSend", "pack={0}", pack);
                    var result = bRequest.DoRequestSync();
                    Log.Write("SyncSend", "res={0}", result);
                    // Only a fatal error counts as failure; a null result returns true.
                    return result == null || result.fatalError == null;
                }

                private static bool CleanupPack()
                {
                    try {
                        _pack = new CommandsPack();
                        SaveOneWayPack();

                        return true;
                    }
                    catch(Exception ex) {
                        Log.Write("CleanupPack", "FAILED with: " + ex.Message);
                        return false;
                    }
                }

        /// <summary>
        /// Every 30 seconds, unless a batch is being sent, saves the queue if CallOneWay was called
        /// since the last save.
        /// </summary>
        private static IEnumerator OneWayProcessorPersistence()
        {
            var lastProcessed = DateTime.MinValue;
            while (true)
            {
                yield return new WaitForSeconds(30.0f);
                if (mCurrentSendTask != null)
                {
                    continue;
                }
                if (lastProcessed != mLastCallOneWay)
                { 
                    lastProcessed = mLastCallOneWay;
                    SaveOneWayPack();
                }
            }
        }

        private static void SaveOneWayPack()
        {
            _pack.Save(mPersistentCommandsFileName);
        }

        /// <summary>
        /// Every Analytics.SendInterval seconds, when a session exists, the network is reachable
        /// and the queue is not empty, it moves the whole queue into mCurrentSendTask, starts a
        /// fresh queue and sends the batch in chunks of up to 100. The last response then goes
        /// through HandleErrorResult with the default handlers. A fatal error adds a 15-second
        /// pause.
        /// </summary>
        private static IEnumerator OneWayProcessor()
        {
            while (true)
            {
                mCurrentSendTask = null;
                yield return new WaitForSeconds(Analytics.SendInterval);

                if (!IsSessionIntialized)
                {
                    continue;
                }
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    continue;
                }
                if (_pack.Count == 0)
                {
                    continue;
                }

                mCurrentSendTask = _pack;

                _pack = new CommandsPack();
                bool hasErrors = false;

                BackEndRequest request;
                while (true)
                {
                    var subTask = mCurrentSendTask.Count <= MAX_BUNCH_SIZE
                        ? mCurrentSendTask
                        : mCurrentSendTask.Range(0, MAX_BUNCH_SIZE);
                    request = new BackEndRequest(subTask);
                    request.IsCommandTypeAsync = true;
                    yield return request.DoRequest();

                    // Null here means RevertCurrentSendTask put the batch back in front of _pack
                    // during the send. Leading commands in _pack that match the chunk just sent
                    // are removed. For example, a batch of 150 reverted while its first 100 were
                    // in flight leaves the other 50 in front.
                    if (mCurrentSendTask == null)
                    {
                        int i = 0;
                        for (; i < subTask.Count && i < _pack.Count && subTask[i] == _pack[i]; ++i)
                        {
                        }

                        if (i > 0)
                        {
                            _pack.RemoveRange(0, i);
                        }

                        break;
                    }

                    // A fatal error returns the rest of the batch, this chunk included, to the
                    // head of the queue and ends this round.
                    if (request.Result != null && request.Result.fatalError != null)
                    {
                        hasErrors = true;
                        RevertCurrentSendTask();
                        break;
                    }

                    // The chunk was the whole remainder, so the batch is finished.
                    if (mCurrentSendTask == subTask)
                    {
                        break;
                    }

                    // Drops the chunk just sent from the front of the batch before the next one is
                    // sent.
                    if (subTask.Count > 0 && mCurrentSendTask.Count >= subTask.Count)
                    {
                        mCurrentSendTask.RemoveRange(0, subTask.Count);
                    }
                }

                HandleErrorResult(request.Result, request, DefaultErrorHandler, DefaultCommandHandler);
                if (hasErrors)
                {
                    yield return new WaitForSeconds(LONG_WAIT_DURATION);
                }
            }
        }

        /// <summary>
        /// Inserts the batch at the front of _pack in its original order, ahead of commands queued
        /// since, then marks nothing in flight.
        /// </summary>
        private static void RevertCurrentSendTask()
        {
            if (mCurrentSendTask == null)
            {
                return;
            }

            int i = 0;
            foreach (var command in mCurrentSendTask)
            {
                _pack.Insert(i++, command);
            }
            mCurrentSendTask = null;
        }

		public static void SetupSessionIdentifier( string sid )
		{
			NetworkService.SetupSessionIdentifier( sid );
		}

		public static void ResetSessionIdentifier()
		{
			NetworkService.ResetSessionIdentifier();
		}
	}

	/// <summary>
	/// Keeps the last known value of each server counter. Process stores the latest counters object
	/// found in command results. Update on the component created by Init compares each entry with
	/// the stored value, stores any change and raises CounterChanged, then drops the pending
	/// object. A counter not yet stored counts as 0, so a first report of 0 raises nothing.
	/// </summary>
	public class ServerCounters : MonoBehaviour
	{
		public static event Action<string ,int> CounterChanged;
		private static ServerCounters mInstance;
		private static IDictionary lastCounters;
		private static Dictionary <string, int> serverCounters = new Dictionary<string, int>();
		private const string SERVER_COUNTERS_ENTRY_NAME = "counters";
        public static void Init()
	{
		mInstance = PersistentGameObject.GetOrAddComponent<ServerCounters>();
		GC.KeepAlive(mInstance);
	}

		/// <summary>
		/// Drops only pending counters; stored values stay.
		/// </summary>
		public static void Clear()
		{
			if(lastCounters != null)
				lastCounters = null;
				}

	private void Update()
	{
		if (lastCounters != null)
		{
			foreach (var key in lastCounters.Keys)
			{
				string keyString = key.ToString();
				int current;
				serverCounters.TryGetValue(keyString, out current);

				int last = StringConverter.ToInt32(lastCounters[key].ToString());
				if (last != current)
				{
										Log.Write("ServerCounter", "Changed " + keyString + " " + current + "->" + last);
					serverCounters[keyString] = last;
					CounterChanged.Fire(keyString, last);
					}
				}
			lastCounters = null;
		}
		}

 		/// <summary>
 		/// Unknown names give 0.
 		/// </summary>
 		public static int GetCounter(string name)
		{
			int count;
			serverCounters.TryGetValue(name, out count);

			return count;
				}

		/// <summary>
		/// When several command results carry counters, only the last one found is kept.
		/// </summary>
		public static void Process(CommandsResult commands)
		{
            if (commands != null)
            {
            	foreach (object oCommand in commands)
            	{
            		var jsCommand = JsonObject.FromObject(oCommand);
            		if (jsCommand.Contains(SERVER_COUNTERS_ENTRY_NAME))
            		{
						lastCounters = (IDictionary)jsCommand[SERVER_COUNTERS_ENTRY_NAME];
            		}
            	}
            }
          }
	}

	/// <summary>
	/// Counts down to a moment set through timeout and raises NextDayEvent once it is reached. The
	/// timer is armed in steps of at most 300 seconds, rechecking the remaining time each time; a
	/// 12-minute timeout expires after 300, 300, then 120 seconds.
	/// </summary>
	public static class PlayDayService
	{
		const double CHECK_INTERVAL_SECONDS = 300;	//seconds, 5 minutes
		const double EPSILON_SECONDS = 0.5;		//seconds

		public static event Action NextDayEvent;
	    static DateTime timeoutDate;
		static Timer.IControl timerControl;

		public static TimeSpan timeout 
		{
			// Reads zero while unset. Once set, it turns negative after the moment passes.
			get { return timeoutDate != default(DateTime) ? timeoutDate - DateTime.UtcNow : default(TimeSpan); }
			set 
			{
				if (timerControl != null)
				{
					timerControl.Stop();
				}
				// A negative value cancels without arming a timer; zero arms a delay of about
				// zero.
				if (value.Ticks >= 0)
				{
					timeoutDate = DateTime.UtcNow + value;
					CreateDelay();
				}
				else
				{
			        timeoutDate = default(DateTime);
				}
			}
		}

		static void CreateDelay()
		{
			timerControl = Timer.DelayControlled((float)Math.Min(timeout.TotalSeconds, CHECK_INTERVAL_SECONDS), OnDelayExpired);
		}

		static void OnDelayExpired()
		{
			 // More than half a second left re-arms the timer; anything within half a second
			 // counts as reached.
			 if (timeout > TimeSpan.FromSeconds(EPSILON_SECONDS))
			 {
				CreateDelay();
				return;
			 }
           timeoutDate = default( DateTime );
			timerControl = null;
			LogMonitor.FireSafe(NextDayEvent);
		}
	}
}
