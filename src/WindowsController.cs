/*
 * Keeps a stack of open GUI windows and a first-in, first-out queue of pending open requests in a
 * lazily created singleton. Enqueue opens a window at once when none is active; otherwise the
 * request waits in the queue. An urgent request opens on top, or, when some open window cannot be
 * covered by it, closes everything and queues itself followed by the previous top window. Each
 * opened window sits one Z unit below the previous one, with the shadow surface just behind it.
 * CloseSpecificWindow pops a window, reactivates the one beneath and calls OpenWindowFromQueue.
 * OpenWindowFromQueue opens the next request only when no window is open, no open or close is in
 * progress and no blocker is pending.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class WindowsController
{
	/// <summary>
	/// One open request. After opening, it is stored on the window as internalContext so that an
	/// urgent request can re-queue that window later.
	/// </summary>
	private struct WindowObject
	{
		public Prefabs prefab;

		public GameObject prefabGO;

		public object param;

		public Action<GUIWindow> initHandler;

		[NonSerialized]
		public Action<GUIWindow> onClose;

		public WindowObject(Prefabs _prefab, GameObject _prefabGO, object Param, Action<GUIWindow> InitHandler, Action<GUIWindow> onClose)
		{
			this.prefab = _prefab;
			this.prefabGO = _prefabGO;
			this.param = Param;
			this.initHandler = InitHandler;
			this.onClose = onClose;
		}
	}

	/// <summary>
	/// Flags of the older enqueue forms. This controller never changes the game state when it opens
	/// a window, so IgnoreGameState asks for what every request already gets.
	/// </summary>
	[Flags]
	public enum QueueFlags
	{
		IgnoreGameState = 1
	}

	public Prefabs previousWindowPrefab;

	private static WindowsController instance;

	private GUIWindow _activeWindow;

	private Dictionary<Prefabs, GUIWindow> windowsCache = new Dictionary<Prefabs, GUIWindow>();

	private List<WindowObject> windowsQueue;

	private List<GUIWindow> windowsList;

	/// <summary>
	/// Z for the next window. It starts at WINDOW_POSITION_Z, drops by WINDOW_OFFSET_Z per opened
	/// window, and is reset when the stack empties. Example: the first window is placed at -4.5
	/// with its shadow at -4.2, and the second at -5.5 with its shadow at -5.2.
	/// </summary>
	private float currentWindowPositionZ = WINDOW_POSITION_Z;

	private ShadowSurface shadowSurface;

	private const float WINDOW_POSITION_Z = -4.5f;

	private const float WINDOW_OFFSET_Z = 1f;

	private const float WINDOW_SHADOW_OFFSET = 0.3f;

	/// <summary>
	/// Null means not blocked. A list exists only while BlockerCo is running.
	/// </summary>
	private List<Func<bool>> blockConditions;

	/// <summary>
	/// Above zero while a queue open or a close callback is in progress, which makes
	/// OpenWindowFromQueue return without opening anything.
	/// </summary>
	private int processingCount;

	private GameState prevGameState;

	/// <summary>
	/// Guards against re-entry, because closing the loading window goes through
	/// CloseSpecificWindow, which calls CloseLoadingIfPresent again.
	/// </summary>
	private bool isCloseLoadingIfPresent;

	/// <summary>
	/// Needs SceneControl.Instance, since the shadow surface is built from it.
	/// </summary>
	private WindowsController()
	{
		windowsList = new List<GUIWindow>();
		windowsQueue = new List<WindowObject>();
		shadowSurface = new ShadowSurface(SceneControl.Instance.shadowSurface);
	}

	public event Action<GUIWindow> WindowClosed;

	public Prefabs activeWindowPrefab
	{
		get
		{
			return (!(activeWindow != null)) ? Prefabs.None : activeWindow.prefabID;
		}
	}

	public GUIWindow activeWindow
	{
		get
		{
			return _activeWindow;
		}
		private set
		{
			_activeWindow = value;
		}
	}

	public bool IsOpened(Prefabs prefabID)
	{
		return windowsList.Find((GUIWindow w) => w.prefabID == prefabID) != null;
	}

	public bool IsOpenedOrEnqueued(Prefabs prefabID)
	{
		return IsOpened(prefabID) || windowsQueue.FindIndex((WindowObject wo) => wo.prefab == prefabID) >= 0;
	}

	/// <summary>
	/// Created on first access. Clear sets it back to null, so the next access builds a fresh
	/// controller with empty lists and an empty cache.
	/// </summary>
	public static WindowsController Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new WindowsController();
			}
			return instance;
		}
		set
		{
			instance = value;
		}
	}

	public static bool isCreated
	{
		get
		{
			return instance != null;
		}
	}

	public static void EnqueueWindow(Prefabs prefab, object windowParam = null, bool urgent = false, Action<GUIWindow> onClose = null, Action<GUIWindow> initHandler = null)
	{
		Enqueue(prefab, null, windowParam, initHandler, urgent, onClose);
	}

	public static void EnqueueWindow(GameObject prefab, object windowParam = null, bool urgent = false, Action<GUIWindow> onClose = null)
	{
		Enqueue(Prefabs.None, prefab, windowParam, null, urgent, onClose);
	}

	public static void EnqueueWindow(Prefabs prefab, object windowParam, QueueFlags flags)
	{
		Enqueue(prefab, null, windowParam, null, false, null);
	}

	public static void EnqueueWindow<T>(Prefabs prefab, Action<T> initHandler, QueueFlags flags = 0) where T : GUIWindow
	{
		EnqueueWithInitHandler(prefab, initHandler);
	}

	/// <summary>
	/// The casts to T throw if the opened window's component is not a T.
	/// </summary>
	public static void EnqueueWithInitHandler<T>(Prefabs prefab, Action<T> initHandler, bool urgent = false, Action<GUIWindow> onClose = null) where T : GUIWindow
	{
		Enqueue(prefab, null, null, delegate(GUIWindow w)
		{
			initHandler((T)(object)w);
		}, urgent, delegate(GUIWindow w)
		{
			onClose.Fire((T)(object)w);
		});
	}

	private static void Enqueue(Prefabs prefab, GameObject prefabGO, object windowParam, Action<GUIWindow> initHandler, bool urgent, Action<GUIWindow> onClose)
	{
		// With neither a controller nor a SceneControl, the window is instantiated at the origin
		// and given its parameter through SetData. It is not tracked or queued, and initHandler is
		// not called.
		if (!isCreated && SceneControl.Instance == null)
		{
			GUIWindow window = null;
			if (prefabGO != null)
			{
				window = UnityEngine.Object.Instantiate(prefabGO).GetComponent<GUIWindow>();
			}
			else if (prefab != 0)
			{
				GameObject windowGO = InstantiateWindowPrefab(prefab);
				window = (windowGO == null) ? null : windowGO.GetComponent<GUIWindow>();
			}
			if (window == null)
			{
				return;
			}
			window.gameObject.SendMessage("SetData", windowParam, SendMessageOptions.DontRequireReceiver);
			window.transform.position = Vector3.zero;
			window.OnWindowClosed += onClose;
		}
		else
		{
			// GetIfOpened returns the topmost window with this prefab. If that window is
			// SingleInstance, the duplicate request is dropped. Requests made from a GameObject
			// use Prefabs.None, so they match any open window whose prefabID is None.
			GUIWindow ifOpened = Instance.GetIfOpened(prefab);
			if (ifOpened != null && (ifOpened.Flags & GUIWindow.WindowFlags.SingleInstance) == GUIWindow.WindowFlags.SingleInstance)
			{
				ALNOMEX.Log.Write("WindowsController", "Enqueue {0} prefab is already opened - Ignored", prefab);
				return;
			}
			List<WindowObject> list = Instance.windowsQueue;
			WindowObject item = new WindowObject(prefab, prefabGO, windowParam, initHandler, onClose);
			if (Instance.activeWindow != null)
			{
				if (!urgent)
				{
					// A non-urgent request waits at the end of the queue until the stack empties.
					list.Add(item);
				}
				else
				{
					// Stays true only if every open window accepts being covered by this prefab.
					bool canCoverAll = true;
					foreach (GUIWindow windows in Instance.windowsList)
					{
						canCoverAll &= windows.IsCanCoveredBy(prefab);
					}
					if (!canCoverAll)
					{
						// Remembers the topmost window that is not already closing, taken from its
						// stored request, so it can be reopened after the urgent window.
						WindowObject topWindow = default(WindowObject);
						for (int i = Instance.windowsList.Count - 1; i >= 0; i--)
						{
							if (!Instance.windowsList[i].isClosing)
							{
								topWindow = (WindowObject)Instance.windowsList[i].internalContext;
								break;
							}
						}
						// CloseAllWindows clears the queue first. Afterwards the queue holds only
						// the urgent request and then the old top window, and they open one at a
						// time as the stack empties.
						Instance.CloseAllWindows();
						list.Add(item);
						// topWindow stays default (prefab None) when every window is closing;
						// re-queueing is then skipped. A window opened from prefabGO also has
						// prefab None and is not restored.
						if (topWindow.prefab != 0)
						{
							list.Add(topWindow);
						}
					}
					else
					{
						OpenWindowWithWindowObject(item);
					}
				}
			}
			else
			{
				// Opens immediately; blockers delay only OpenWindowFromQueue, not this path.
				OpenWindowWithWindowObject(item);
			}
		}
	}

	public void RemoveFromQueue(Prefabs prefabID)
	{
		windowsQueue.RemoveAll((WindowObject wo) => wo.prefab == prefabID);
	}

	/// <summary>
	/// Returns false when the window fails to load, so OpenWindowFromQueue keeps the entry at the
	/// head of the queue. After a SingleInstance window opens, all other queued requests for the
	/// same prefab are dropped.
	/// </summary>
	private static bool OpenWindowWithWindowObject(WindowObject windowObject)
	{
		GameObject windowGO = ShowWindow(windowObject);
		if (windowGO == null)
		{
			ALNOMEX.Log.Warning("WINDOWS: Cant open window:" + windowObject.prefab);
			return false;
		}
		GUIWindow window = windowGO.GetComponent<GUIWindow>();
		window.internalContext = windowObject;
		if ((window.Flags & GUIWindow.WindowFlags.SingleInstance) == GUIWindow.WindowFlags.SingleInstance)
		{
			Instance.RemoveFromQueue(window.prefabID);
		}
		return true;
	}

	/// <summary>
	/// Example: BlockForSeconds(2) adds a blocker that stays true until two seconds after the call.
	/// BlockerCo removes it at the first end-of-frame check after that.
	/// </summary>
	public void BlockForSeconds(float seconds)
	{
		DateTime stamp = DateTime.UtcNow + TimeSpan.FromSeconds(seconds);
		AddBlocker(() => DateTime.UtcNow < stamp);
	}

	public bool isBlocked
	{
		get
		{
			return blockConditions != null;
		}
	}

	/// <summary>
	/// A blocker that is already false is dropped, and nothing is registered without SceneControl.
	/// Only the first blocker starts BlockerCo; later ones join its list.
	/// </summary>
	private void AddBlocker(Func<bool> blocker)
	{
		if (SceneControl.Instance == null)
		{
			return;
		}
		if (!blocker())
		{
			return;
		}
		if (blockConditions != null)
		{
			blockConditions.Add(blocker);
		}
		else
		{
			blockConditions = new List<Func<bool>>();
			blockConditions.Add(blocker);
			SceneControl.Instance.StartCoroutine(BlockerCo());
		}
	}

	/// <summary>
	/// Waits a frame before each check. Once the list empties, it clears the blocked state and
	/// tries to open the next queued window.
	/// </summary>
	private IEnumerator BlockerCo()
	{
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		while (true)
		{
			if (blockConditions == null || blockConditions.Count == 0)
			{
				blockConditions = null;
				OpenWindowFromQueue();
				yield break;
			}
			yield return wait;
			for (int i = blockConditions.Count - 1; i >= 0; i--)
			{
				if (!blockConditions[i]())
				{
					blockConditions.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Opens at most one request per call. The next one is opened from the close callback of
	/// CloseSpecificWindow once the stack is empty again.
	/// </summary>
	public void OpenWindowFromQueue()
	{
		if (windowsList.Count > 0)
		{
			return;
		}
		if (processingCount > 0)
		{
			return;
		}
		if (isBlocked)
		{
			ALNOMEX.Log.Trace("OpenWindowFromQueue: is currently blocked by condition");
			return;
		}
		// The counter makes any nested call during the open return at once. The finally block
		// restores it even if opening throws.
		processingCount++;
		try
		{
			if (windowsQueue.Count > 0)
			{
				WindowObject windowObject = windowsQueue[0];
				if (OpenWindowWithWindowObject(windowObject))
				{
					windowsQueue.Remove(windowObject);
				}
			}
		}
		finally
		{
			processingCount--;
		}
	}

	public static bool isLoadingShown
	{
		get
		{
			return isCreated && Instance.activeWindowPrefab == Prefabs.loading;
		}
	}

	/// <summary>
	/// Returns null when no controller exists. With show false, it closes any loading window and
	/// drops queued loading requests. With show true, it enqueues an urgent loading window unless
	/// loading is already active.
	/// </summary>
	public static ALNOMEX.CancelableBunch ShowLoading(bool show = true, Action onCancel = null)
	{
		if (!isCreated)
		{
			return null;
		}
		if (!show)
		{
			CloseLoadingIfPresent();
			Instance.windowsQueue.RemoveAll((WindowObject wo) => wo.prefab == Prefabs.loading);
			return null;
		}
		if (Instance.activeWindowPrefab != Prefabs.loading)
		{
			Action closeThenCancel = null;
			if (onCancel != null)
			{
				// Passed to the loading window as its parameter. It closes the loading window
				// before running onCancel.
				closeThenCancel = delegate
				{
					ShowLoading(false);
					onCancel();
				};
			}
			EnqueueWindow(Prefabs.loading, closeThenCancel, true);
		}
		GUIWindow activeWindow = Instance.activeWindow;
		// Returns the cbunch of whichever window is active after the enqueue, which is not the
		// loading window if the request was queued.
		return (!(activeWindow != null)) ? null : activeWindow.cbunch;
	}

	public static GUIWindow ShowQuestion(string message, Action<bool> onResult, bool forbidClose = false, string yesText = null, string noText = null, float allowClickDelay = 0f)
	{
		EnqueueWindow(Prefabs.WndConfirmation, new GUIWndConfirmation.Params(message, onResult, forbidClose, yesText, noText, allowClickDelay), true);
		GUIWindow activeWindow = Instance.activeWindow;
		// Returns the confirmation window only if it opened at once; returns null when it was
		// queued.
		return (!(activeWindow != null) || activeWindow.prefabID != Prefabs.WndConfirmation) ? null : activeWindow;
	}

	private GameObject LoadWindow(Prefabs prefabID)
	{
		// The current top is marked inactive before loading, even if the load then fails.
		InactiveLastWindow();
		return LoadWindowPrefab(prefabID);
	}

	private void InactiveLastWindow()
	{
		if (windowsList.Count > 0)
		{
			if (windowsList[windowsList.Count - 1] != null)
			{
				windowsList[windowsList.Count - 1].WindowIsInactive();
			}
			else
			{
				ALNOMEX.Log.Trace("WINDOWS:WindowsController:LoadWindow ()  error : trying send WindowIsInactive to window that destroyed");
			}
		}
	}

	/// <summary>
	/// The asset name is the enum name. On phones the "_phone" variant is tried first, with the
	/// plain name as fallback, and load exceptions are reported and treated as missing. Example:
	/// WndBank with bank value "b" on a phone tries "WndBank_A_phone", then "WndBank_A". The
	/// instance it returns is not added to the stack.
	/// </summary>
	public static GameObject InstantiateWindowPrefab(Prefabs prefabID)
	{
		GameObject windowPrefab = null;
		string assetName = prefabID.ToString();
		if (prefabID == Prefabs.WndBank && ABTester.GetValue("bank") == "b")
		{
			assetName = "WndBank_A";
		}
		try
		{
			if (Utilities.isDevicePhone())
			{
				windowPrefab = ALNOMEX.AssetBundleLoader.LoadAsset<GameObject>(assetName + "_phone");
			}
		}
		catch (Exception ex)
		{
			ALNOMEX.Log.ReportException(ex);
		}
		if (windowPrefab == null)
		{
			try
			{
				windowPrefab = ALNOMEX.AssetBundleLoader.LoadAsset<GameObject>(assetName);
			}
			catch (Exception ex)
			{
				ALNOMEX.Log.ReportException(ex);
			}
			if (windowPrefab == null)
			{
				ALNOMEX.Log.Trace("WINDOWS:WindowsController:LoadWindowPrefab() error : Loading prefab with window:" + assetName);
				return null;
			}
		}
		return UnityEngine.Object.Instantiate(windowPrefab);
	}

	private GameObject LoadWindowPrefab(Prefabs prefabID)
	{
		GUIWindow window = null;
		// Windows without AlwaysCreateWindow are cached per prefab and reused by reactivating
		// them, instead of being instantiated again.
		if (windowsCache.ContainsKey(prefabID))
		{
			window = windowsCache[prefabID];
			window.gameObject.SetActive(true);
		}
		if (window == null)
		{
			GameObject windowGO = InstantiateWindowPrefab(prefabID);
			if (windowGO == null)
			{
				return null;
			}
			window = windowGO.GetComponent<GUIWindow>();
			if (!window.AlwaysCreateWindow)
			{
				windowsCache.Add(prefabID, window);
			}
		}
		InitWindow(window);
		return window.gameObject;
	}

	private void InitWindow(GUIWindow window)
	{
		// Pushes the window, makes it active, and places it and the shadow 0.3 behind it; then
		// moves the next Z one unit lower.
		windowsList.Add(window);
		activeWindow = window;
		activeWindow.gameObject.transform.position = new Vector3(0f, 0f, currentWindowPositionZ);
		shadowSurface.SetSurfaceToZ(currentWindowPositionZ + WINDOW_SHADOW_OFFSET, window.layer);
		currentWindowPositionZ -= WINDOW_OFFSET_Z;
	}

	/// <summary>
	/// Sends Back to the active window, or else to the top of the stack. With nothing open, it asks
	/// for exit confirmation.
	/// </summary>
	public void BackWindow()
	{
		if (activeWindow != null)
		{
			activeWindow.Back();
			return;
		}
		if (windowsList.Count > 0)
		{
			windowsList[windowsList.Count - 1].Back();
			return;
		}
		EnqueueWindow(Prefabs.GUIWndExitFromGameConfirmation);
	}

	private void TestControllerIsFree()
	{
		// When the last window is gone, Z returns to its start, the shadow hides and SceneControl
		// is told that all windows are closed.
		if (windowsList.Count == 0)
		{
			currentWindowPositionZ = WINDOW_POSITION_Z;
			shadowSurface.HideShadow();
			SceneControl.Instance.ClosedAllGUIWindow();
			GoogleAnalytics.ChangeScreen("Город");
		}
	}

	public void CloseActiveWindow()
	{
		if (activeWindow != null)
		{
			activeWindow.CloseSelf();
			return;
		}
		ALNOMEX.Log.Trace("WINDOWS: Error - activeWindow is null");
		// With no active window, everything is closed as a fallback.
		CloseAllWindows();
	}

	public void CloseWindowByBacktap()
	{
		if (activeWindow != null)
		{
			WindowProhibitedClosing prohibitedClosing = activeWindow.transform.GetComponent<WindowProhibitedClosing>();
			if (prohibitedClosing == null || !prohibitedClosing.closingProhibited)
			{
				CloseActiveWindow();
			}
		}
	}

	public void CloseSpecificWindow(GameObject winGO)
	{
		ALNOMEX.Log.Trace("WINDOWS: Try to close specific");
		if (winGO == null)
		{
			ALNOMEX.Log.Warning("WINDOWS: winGO (to Close) is NULL, RET");
			return;
		}
		ALNOMEX.Log.Trace("WINDOWS: Close specific window:" + winGO.name);
		// Any loading window is closed first. Windows that are already closing, or are not in the
		// stack, are ignored.
		CloseLoadingIfPresent();
		GUIWindow win = winGO.GetComponent<GUIWindow>();
		if (win.isClosing)
		{
			ALNOMEX.Log.Write("Info", "WINDOWS: win.prefabID=" + win.prefabID + " is already closing");
			return;
		}
		if (!windowsList.Contains(win))
		{
			ALNOMEX.Log.Write("Info", "WINDOWS: windowsList DOES NOT CONTAINS win.prefabID=" + win.prefabID);
			return;
		}
		// Held from the start of Close until its callback, so no queued window opens while this
		// one is still in the stack.
		processingCount++;
		win.Close(delegate(GUIWindow a)
		{
			if (win != activeWindow)
			{
				ALNOMEX.Log.Write("Info", "Inactive window closed");
			}
			ALNOMEX.Log.Trace("windowsList.Remove(win) win.prefabID=" + win.prefabID);
			windowsList.Remove(win);
			if (activeWindow != null)
			{
				currentWindowPositionZ = activeWindow.transform.position.z;
			}
			if (windowsList.Count > 0 && windowsList[windowsList.Count - 1] != null)
			{
				windowsList[windowsList.Count - 1].WindowIsActive();
			}
			if (windowsList.Count == 0 && windowsQueue.Count == 0)
			{
				LeaveGameStateNone();
			}
			this.WindowClosed.Fire(win);
			// The top of the stack becomes active, so closing a window beneath the top leaves the
			// top active. Z is then taken from it minus one unit; for example, a remaining top at
			// -4.5 gives -5.5 next.
			activeWindow = ((windowsList.Count <= 0) ? null : windowsList[windowsList.Count - 1]);
			if (activeWindow != null)
			{
				currentWindowPositionZ = activeWindow.transform.position.z;
				shadowSurface.SetSurfaceToZ(currentWindowPositionZ + WINDOW_SHADOW_OFFSET, LayerMask.LayerToName(activeWindow.gameObject.layer));
				currentWindowPositionZ -= WINDOW_OFFSET_Z;
			}
			processingCount--;
			// The counter is already released here, so the next queued request can open if the
			// stack is now empty.
			OpenWindowFromQueue();
			if (activeWindow == null)
			{
				shadowSurface.HideShadow();
			}
			TestControllerIsFree();
		});
	}

	public void CloseAllWindows(bool forceClose = false)
	{
		ALNOMEX.Log.Trace("WINDOWS: CloseAllWindows");
		// The queue is cleared first, so the closings that follow open no queued windows.
		// forceClose also lifts closingProhibited.
		windowsQueue.Clear();
		for (int i = windowsList.Count - 1; i >= 0; i--)
		{
			if (forceClose)
			{
				windowsList[i].closingProhibited = false;
			}
			windowsList[i].CloseSelf();
		}
	}

	private static GameObject ShowWindow(WindowObject wo)
	{
		GameObject result = null;
		// An enum prefab takes priority; GameObject requests reach the second branch because their
		// prefab is None.
		if (wo.prefab != 0)
		{
			if (Instance.LoadWindow(wo.prefab) == null)
			{
				return null;
			}
		}
		else if (wo.prefabGO != null)
		{
			Instance.InactiveLastWindow();
			GUIWindow window = UnityEngine.Object.Instantiate(wo.prefabGO).GetComponent<GUIWindow>();
			Instance.InitWindow(window);
		}
		if (instance.activeWindow != null)
		{
			// onClose is attached to the active window after loading; a window that failed to
			// load returned above.
			instance.activeWindow.OnWindowClosed += delegate(GUIWindow wnd)
			{
				wo.onClose.Fire(wnd);
			};
			// prefabID is overwritten with the request's prefab, so windows made from a GameObject
			// get None.
			Instance.activeWindow.prefabID = wo.prefab;
			if (wo.param != null)
			{
				instance.activeWindow.gameObject.SendMessage("SetData", wo.param, SendMessageOptions.DontRequireReceiver);
			}
			if (wo.initHandler != null)
			{
				wo.initHandler(instance.activeWindow);
			}
			result = Instance.activeWindow.gameObject;
		}
		return result;
	}

	private void LeaveGameStateNone()
	{
		// Switches back to the saved state only while GameStateNone is active. The saved state is
		// cleared in either case.
		if (GameState.active is GameStateNone && prevGameState != null)
		{
			GameState.switchTo(prevGameState);
		}
		prevGameState = null;
	}

	public void ResetPrevGameState()
	{
		prevGameState = null;
	}

	public static bool isAnyVisible
	{
		get
		{
			return Instance != null && Instance.windowsList.Count > 0;
		}
	}

	public bool isWindowsControllerFree()
	{
		// Returns true when the queue is empty and no window is active or open. Returns false only
		// if some open window is not closing, so queued requests alone never make it false.
		if (windowsQueue.Count == 0)
		{
			if (activeWindow == null || windowsList.Count == 0)
			{
				return true;
			}
		}
		for (int i = 0; i < windowsList.Count; i++)
		{
			if (!windowsList[i].isClosing)
			{
				return false;
			}
		}
		return true;
	}

	public GUIWindow GetIfOpened(Prefabs windowType)
	{
		// Searches from the top of the stack, so the topmost match wins.
		return windowsList.FindLast((GUIWindow w) => w.prefabID == windowType);
	}

	private static void CloseLoadingIfPresent()
	{
		if (Instance.isCloseLoadingIfPresent)
		{
			return;
		}
		Instance.isCloseLoadingIfPresent = true;
		if (Instance.activeWindowPrefab == Prefabs.loading)
		{
			ALNOMEX.Log.Trace("WINDOWS: Closing loading..");
			Instance.CloseActiveWindow();
		}
		else
		{
			GUIWindow loadingWindow = Instance.windowsList.Find((GUIWindow w) => w.prefabID == Prefabs.loading);
			if (loadingWindow != null)
			{
				Instance.CloseSpecificWindow(loadingWindow.gameObject);
			}
		}
		Instance.isCloseLoadingIfPresent = false;
	}

	public static void Clear()
	{
		// Drops the queue and the singleton. Open windows and cached windows are left in the
		// scene.
		if (instance != null)
		{
			instance.windowsQueue.Clear();
			instance = null;
		}
	}

	public MoneyPanel GetMoneyPanel(MoneyType type)
	{
		MoneyPanel result = null;
		GUIWindow window = null;
		// Takes the panel from the topmost window that has one of that type. Holiday money is
		// looked up only while the event is running; other types return null.
		switch (type)
		{
		case MoneyType.COINS:
			window = windowsList.FindLast((GUIWindow w) => w.coinsPanel != null);
			if (window != null)
			{
				result = window.coinsPanel;
			}
			break;
		case MoneyType.RUBIES:
			window = windowsList.FindLast((GUIWindow w) => w.rubiesPanel != null);
			if (window != null)
			{
				result = window.rubiesPanel;
			}
			break;
		case MoneyType.HOLIDAY:
			if (HolidayEvent.isStarted)
			{
				window = windowsList.FindLast((GUIWindow w) => w.holidayMoneyPanel != null);
				if (window != null)
				{
					result = window.holidayMoneyPanel;
				}
			}
			break;
		}
		return result;
	}

	public static bool ProcessMouseWheel(float mouseScrollWheel)
	{
		// Returns true whenever any window is open, but passes the scroll only to the active
		// window.
		if (!isCreated || !isAnyVisible)
		{
			return false;
		}
		if (Instance.activeWindow != null)
		{
			Instance.activeWindow.IssueMouseWheel(mouseScrollWheel);
		}
		return true;
	}
}
