/*
 * Synchronizes the local save with the game backend. Initialize or CheckStatus starts a check by
 * wrapping the service in a Cancelable held in mCurrentProcess; StartProcess sends a summary of
 * the local save to game.save.checkLocalStatus and, by the returned status, does nothing, uploads
 * the local save, loads the server save, or asks the user to pick one. Callbacks test isCanceled
 * so that a replaced check stops acting. While a check runs, CanSave is false, which blocks the
 * public push methods until the check completes.
 */
using System;
using ALNOMEX;


public class SaveFileCloudStorage
{
	/// <summary>
	/// Wraps only the server save's info and metadata, so the conflict resolver can show it beside
	/// the local save.
	/// </summary>
	private class SaveInfoForChoose : ISaveInfo
	{
		private SaveInfo mInfo;
		private SaveMetadata mMetadata;

		public SaveInfoForChoose(SaveInfo info, SaveMetadata metadata)
		{
			mInfo = info;
			mMetadata = metadata;
		}

		public SaveInfo info
		{
			get { return mInfo; }
		}

		public SaveMetadata metadata
		{
			get { return mMetadata; }
		}
	}

	/// <summary>
	/// The active check; replaced by each Initialize or CheckStatus call and used by the public
	/// push methods.
	/// </summary>
	private static Cancelable<ICloudSaveService> mCurrentProcess;
	private static bool mCanSave = true;

	private static void trace(string f)
	{
		ALNOMEX.Log.Write("SaveFileCloudStorage", f);
	}

	private static void trace(string f, params object[] a)
	{
		trace(string.Format(f, a));
	}

	private static void traceSave(string description, ISaveInfo save)
	{
		trace(string.Format("{0}: level={1} exp={2} money={3} rubies={4} pays_count={5} sessions_count={6} save_date={7}",
			description,
			save.info.playerLevel,
			save.info.expirience, save.info.coins, save.info.rubies,
			save.metadata.countPays, save.metadata.countSessions,
			save.info.lastChange));
	}

	public static bool CanSave
	{
		get
		{
			// Also false while a level is loading, whatever mCanSave holds.
			return mCanSave && !LoadLevelTracker.instance.isLoading;
		}
		private set
		{
			mCanSave = value;
		}
	}

	public static bool isChecking
	{
		get;
		private set;
	}

	public static void Initialize(ICloudSaveService service, Action onComplete)
	{
		if (service == null)
			throw new ArgumentException();

		// Canceling the old process makes its pending callbacks bail out when they fire.
		if (mCurrentProcess != null)
		{
			mCurrentProcess.Cancel();
		}

		mCurrentProcess = new Cancelable<ICloudSaveService>(service);
		StartProcess(mCurrentProcess, onComplete);
	}

	public static void CheckStatus(Action onComplete)
	{
		if (mCurrentProcess == null)
			throw new InvalidOperationException();

		mCurrentProcess.Cancel();
		// Same service in a new Cancelable: callbacks bound to the old one now see it canceled.
		mCurrentProcess = new Cancelable<ICloudSaveService>(mCurrentProcess.Value);
		StartProcess(mCurrentProcess, onComplete);
	}

	private static void StartProcess(ICancelable<ICloudSaveService> process, Action onComplete)
	{
		CanSave = false;
		isChecking = true;

		Action original_onComplete = onComplete;
		// Wrapped so that each finish path restores CanSave and clears isChecking before the
		// caller's callback runs.
		onComplete = () =>
		{
			CanSave = true;
			isChecking = false;
			original_onComplete.Fire();
		};

		ICloudSaveService service = process.Value;

		Action<ALNOMEX.BackEndResult> onError = (ALNOMEX.BackEndResult info) =>
		{
			if (process.isCanceled)
			{
				onComplete.Fire();
				return;
			}

			// On error with the check still live, the whole check restarts with the caller's
			// original callback, so the wrapper is not stacked twice.
			StartProcess(process, original_onComplete);
		};

		Action<ALNOMEX.JsonObject> onCheckStatus = (result) =>
		{
			if (process.isCanceled) return;

			string status = (string)result["status"];

			trace("onCheckLocalStatus status={0}", status);

			switch (status)
			{
				// Unknown statuses fall through to NONE and just complete.
				default:
				case "NONE":
					trace("Receive status {0} nothing to do.", status);
					onComplete.Fire();
					break;

				case "STORE_LOCAL":	//< Save local profile.
					// The same callback serves success and failure: the check ends either way.
					PushLocalSaveToServer(process, onComplete, onComplete);
					break;

				case "ASK_USER":
					{
						LastSaveInfo lastSaveInfo;
						try
						{
							// Throws FormatException on a hash mismatch; the check then completes
							// without resolving anything.
							lastSaveInfo = new LastSaveInfo(result);
						}
						catch (System.FormatException e)
						{
							LogMonitor.ReportError(e, false);
							onComplete.Fire();
							return;
						}
						traceSave("CLOUD SAVE INFO", lastSaveInfo);
						AskUserAndResolveConflict(lastSaveInfo, process, onComplete);
					}
					break;

				case "LOAD_SAVED":
					{
						LastSaveInfo lastSaveInfo;
						try
						{
							lastSaveInfo = new LastSaveInfo(result);
						}
						catch (System.FormatException e)
						{
							LogMonitor.ReportError(e, false);
							onComplete.Fire();
							return;
						}
						traceSave("CLOUD SAVE INFO", lastSaveInfo);
						ApplyServerSave(lastSaveInfo, process, onComplete);
					}
					break;

				case "ERROR_VERSION":
					// onComplete is not fired here, so CanSave stays false and isChecking stays
					// true after this status.
					ShowNeedUpdate();
					break;
			}
		};

		try
		{
			ISaveInfo localSave = service.GetCurrentSaveInfo();
			if (localSave.metadata.inactual == 0)
				traceSave("LOCAL SAVE INFO", localSave);
			else
				trace("LOCAL SAVE INFO IS NOT ACTUAL");

			// When the local save is marked inactual, every field is sent as -1 instead of its
			// real value.
			object param = 
				localSave.metadata.inactual == 0 ?
					new
					{
						level = localSave.info.playerLevel,
						exp = localSave.info.expirience,
						money = localSave.info.coins,
						rubies = localSave.info.rubies,
						pays_count = localSave.metadata.countPays,
						sessions_count = localSave.metadata.countSessions,
					} :
					new
					{
						level = -1,
						exp = -1,
						money = -1,
						rubies = -1,
						pays_count = -1,
						sessions_count = -1,
					};

			BackEndRequest.CallWithSession("game.save.checkLocalStatus", param, onCheckStatus, onError);
		}
		catch (System.Exception e)
		{
			LogMonitor.ReportError(e, true);
			// If reading the local save or sending the request throws, completion is handed to
			// Timer.Delay rather than called inline.
			Timer.Delay(onComplete);
		}
	}

	private static void AskUserAndResolveConflict(LastSaveInfo lastSaveInfo, ICancelable<ICloudSaveService> process, Action onComplete)
	{
		ICloudSaveService service = process.Value;

		ISaveInfo theirs = new SaveInfoForChoose(lastSaveInfo.info, lastSaveInfo.metadata);
		ISaveInfo mine = service.GetCurrentSaveInfo();

		Action<ISaveInfo, bool> doComplete = delegate(ISaveInfo choose, bool rewrite)
		{
			try
			{
				if (process.isCanceled)
				{
					return;
				}

				// Reference comparison tells which of the two objects the resolver returned.
				if (ReferenceEquals(choose, theirs))
				{
					Analytics.GameSaveConflictShown(mine, theirs, "cloud");
					service.SetSaveData(lastSaveInfo.data, lastSaveInfo.metadata);
					Analytics.GameSaveApplied(lastSaveInfo);
				}
				else if (ReferenceEquals(choose, mine))
				{
					Analytics.GameSaveConflictShown(mine, theirs, "local");
					PushLocalSaveToServer(process, onComplete, onComplete);
					// The parameter was passed by value, so the push still holds the callback and
					// ends the check later, while the finally block sees null.
					onComplete = null;	//< Mark it as not calling instantly.
				}
			}
			finally
			{
				// Runs even when the process is canceled or neither save was chosen, so the check
				// still finishes.
				onComplete.Fire();
			}
		};

		ISaveConflictResolver conflictResolver = service.GetConflictResolver();
		conflictResolver.Resolve(theirs, mine, doComplete, null, null, null);
	}

	private static void ApplyServerSave(LastSaveInfo lastSaveInfo, ICancelable<ICloudSaveService> process, Action onComplete)
	{
		ICloudSaveService service = process.Value;
		service.SetSaveData(lastSaveInfo.data, lastSaveInfo.metadata);
		Analytics.GameSaveApplied(lastSaveInfo);
		onComplete.Fire();
	}

	/// <summary>
	/// Пуш текущего локального сейва на сервер. НЕ должен вызываться ДО запроса 'game.save.checkLocalStatus'.
	/// </summary>
	public static void PushLocalSaveToServer(Action onComplete = null, Action onFailed = null)
	{
		// Blocked during a status check or a level load; the caller learns this through onFailed.
		if (!CanSave)
		{
			trace("Cannot do local save to server while game.save.checkLocalStatus command is in progress");
			onFailed.Fire();
			return;
		}

		PushLocalSaveToServer(mCurrentProcess, onComplete, onFailed);
	}

	public static bool PushLocalSaveToServerSync()
	{
		bool ok = false;
		// ok is true only if the completion callback ran before this method returned.
		PushLocalSaveToServer(mCurrentProcess, () => { ok = true; }, null, true);
		return ok;
	}

	private static void PushLocalSaveToServer(ICancelable<ICloudSaveService> process, Action onComplete = null, Action onFailed = null, bool synchronous = false)
	{
		// Null when Initialize has not run yet.
		if (process == null || process.isCanceled)
		{
			if (process == null)
				trace("process == null");
			else
				trace("process.isCanceled == true");
			onFailed.Fire();
			return;
		}

		ICloudSaveService service = process.Value;

		Action<ALNOMEX.JsonObject> onSaveStore = (result) =>
		{
			if (process.isCanceled)
			{
				trace("onSaveStore -> process.isCanceled == true");
				onFailed.Fire();
				return;
			}

			// The server replies with updated counters; only these two fields are set in the new
			// metadata, and the rest keep their defaults.
			int countPays = (int)(long)result["pays_count"];
			int countSessions = (int)(long)result["sessions_count"];
			process.Value.SetSaveMetadata(new SaveMetadata
			{
				countPays = countPays,
				countSessions = countSessions,
			});

			onComplete.Fire();
		};

		ISaveInfo info = service.GetCurrentSaveInfo();

		byte[] saveBytes = service.GetSaveData();

		// Check that file exists and can be saved to server.
		if (saveBytes == null)
		{
			// With no save bytes there is nothing to upload, and this counts as success.
			onComplete.Fire();
			return;
		}

		string save = null;

		if (synchronous)
		{
			save = SaveFileEncoder.Encode(saveBytes);
		}
		else
		{
			// Encoding runs on a thread pool thread; the wait below polls until save is filled.
			System.Threading.ThreadPool.QueueUserWorkItem(delegate(object arg)
			{
				save = SaveFileEncoder.Encode(saveBytes);
			});
		}

		SaveInfo localSaveInfo;
		try
		{
			localSaveInfo = info.info;
		}
		catch (System.Exception e)
		{
			LogMonitor.ReportError(e, false);
			onFailed.Fire();
			return;
		}

		SaveMetadata localSaveMetadata;
		try
		{
			localSaveMetadata = info.metadata;
		}
		catch (System.Exception e)
		{
			LogMonitor.ReportError(e, false);
			onFailed.Fire();
			return;
		}

		bool wasRequestError = false;

		Action<BackEndResult> onRequestError = delegate(BackEndResult err)
		{
			wasRequestError = true;

			// Data may already sent, hard to determine the reason of the error here.
			string message = null;
			if (err != null && err.fatalError != null)
			{
				message = err.fatalError.ToString();

				// Error text is cut to 255 characters for analytics: a 300-character message keeps
				// its first 255.
				if (message.Length > 255)
				{
					message = message.Substring(0, 255);
				}
			}

			Analytics.ProcessStep("PushLocalSaveToServer", "onRequestError", message);
			onFailed.Fire();
		};

		Action onSaveReady = () =>
		{
			// hash is the MD5 of the encoded text, the same check LastSaveInfo applies to
			// downloaded saves.
			object param = new
			{
				level = localSaveInfo.playerLevel,
				exp = localSaveInfo.expirience,
				money = localSaveInfo.coins,
				rubies = localSaveInfo.rubies,
				pays_count = localSaveMetadata.countPays,
				sessions_count = localSaveMetadata.countSessions,
				save_version = localSaveMetadata.version,
				save_content = save,
				hash = Digest.MD5(save),
			};

			if (synchronous)
			{
				ALNOMEX.JsonObject result = BackEndRequest.CallWithSessionSync("game.save.store", param, onRequestError);
				if (result != null)
					onSaveStore(result);
				else
					onFailed.Fire();
			}
			else
			{
				BackEndRequest.CallWithSession("game.save.store", param, onSaveStore, onRequestError);
			}
		};

		// Polled at an interval of 1.0f/4: returning true keeps waiting while save is empty, and a
		// request error or a single send ends the wait.
		Timer.WaitWhile(() =>
		{
			if (wasRequestError)
				return false;

			if (string.IsNullOrEmpty(save))
				return true;

			onSaveReady();
			return false;
		}, 1.0f / 4);
	}

	static void ShowNeedUpdate()
	{
		GUIWndMandatoryUpdate.Show();
	}
}
