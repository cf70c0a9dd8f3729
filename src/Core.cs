/*
 * Holds the game-wide framework services as static properties, each created on demand as a
 * ScriptableObject. On the first OnSceneCreated it builds GameRules from the given type and runs
 * SetupFramework. A coroutine then completes GameRules.InitializeFramework before running gameplay
 * initialization, while later scenes run only gameplay initialization. Gameplay initialization
 * runs GameRules.InitializeGameplay, then OnGameplayStarted and GameplayStartedEvent, and clears
 * SubsceneName. The Use methods create each manager once, and SocialManager and GameFlow also
 * create TaskManager when it is missing.
 */
using System;
using System.Collections;
using UnityEngine;

public static class Core
{
    #region Fields
    private static ISocialRelateService mSocialRelationService;

    #endregion

    #region Properties

    /// <summary>
    /// Init success.
    /// </summary>
    private static bool isFrameworkInitialized = false;

    public static GameRules GameRules { get; private set; }

    public static GameFlow GameFlow { get; private set; }

    public static SocialManager SocialManager { get; private set; }

    public static TaskManager TaskManager { get; private set; }

    #endregion

    public static VideoAdManager VideoAdManager { get; private set; }

    /// <summary>
    /// Set by RunSubscene and cleared to null when gameplay initialization ends, so it names the
    /// subscene only while that scene loads and initializes.
    /// </summary>
    public static string SubsceneName { get; set; }

    public static DebugMenu DebugMenu { get; private set; }

    /// <summary>
    /// Built with its three services on first access and reused afterwards.
    /// </summary>
    public static ISocialRelateService SocialRelationService
    {
        get
        {
            if (mSocialRelationService == null)
                mSocialRelationService = SocialRelation.CreateService(
                    new StoreSaveService(),
                    new UserChangeService(),
                    new NewGameService());
            return mSocialRelationService;
        }
    }

    #region Core functions

    public static void OnSceneCreated(Type gameRulesClass)
    {
        if (!isFrameworkInitialized)
        {
            // The as cast gives null for a type that does not derive from GameRules, and the next
            // line then throws.
            GameRules = ScriptableObject.CreateInstance(gameRulesClass) as GameRules;
            GameRules.SetupFramework();
            CoroutineHelper.StartCoroutineWrapper(UpdateGameFromWeb());
        }
        else
        {
            CoroutineHelper.StartCoroutineWrapper(InitializeGameplay());
        }
    }

    public static void OnTutorialFinished()
    {
        // SocialManager stays null until UseSocialManager has run.
        SocialManager.ActivitiesEnabled = true;
    }

    public static void RunSubscene(string subsceneName)
    {
        // Stored before the load is scheduled, so the initialization started by the new scene can
        // read it.
        SubsceneName = subsceneName;
        SceneControl.Instance.SceduleLoadScene(subsceneName);
    }

    public static void UseTaskManager()
    {
        if (TaskManager == null)
        {
            TaskManager = ScriptableObject.CreateInstance<TaskManager>();
            TaskManager.Run();
        }
        else
        {
            ALNOMEX.Log.Trace("TaskManager already initialized.");
        }
    }

    /// <summary>
    /// Creates SocialManager first and TaskManager afterwards if needed; repeat calls only trace.
    /// </summary>
    public static void UseSocialManager()
    {
        if (SocialManager == null)
        {
            SocialManager = ScriptableObject.CreateInstance<SocialManager>();
            if (TaskManager == null)
            {
                UseTaskManager();
                ALNOMEX.Log.Trace("SocialManager depends on TaskManager. Force initialize.");
            }
        }
        else
        {
            ALNOMEX.Log.Trace("SocialManager already initialized.");
        }
    }

    public static void UseVideoAdManager()
    {
        if (VideoAdManager == null)
            VideoAdManager = ScriptableObject.CreateInstance<VideoAdManager>();
    }

    public static void UseGameFlow()
    {
        if (GameFlow == null)
        {
            GameFlow = ScriptableObject.CreateInstance<GameFlow>();
            if (TaskManager == null)
            {
                UseTaskManager();
                ALNOMEX.Log.Warning("GameFlow depends on TaskManager. Force initialize.");
            }
        }
        else
        {
            ALNOMEX.Log.Warning("GameFlow already initialized.");
        }
    }

    public static void UseDebugMenu()
    {
        // The flag turns true only after GameRules.InitializeFramework completes, so calls made
        // during SetupFramework or framework initialization are refused.
        if(!isFrameworkInitialized)
        {
            ALNOMEX.Log.Error("DebugMenu can only be used in GameRules.InitializeGameplay function.");
            return;
        }
        if(DebugMenu == null)
        {
            // Attaches to the SceneControl camera when a SceneControl exists, otherwise to
            // Camera.main.
            Camera camera = SceneControl.Instance ? SceneControl.Instance.GetComponent<Camera>() : Camera.main;
            DebugMenu = camera.gameObject.AddComponent<DebugMenu>();
        }
        else
        {
            ALNOMEX.Log.Warning("DebugMenu component already added.");
        }
    }

    #endregion

    #region Initialization

    private static IEnumerator UpdateGameFromWeb()
    {
        yield return CoroutineHelper.StartCoroutineWrapper(InitializeFramework());
        yield return CoroutineHelper.StartCoroutineWrapper(InitializeGameplay());
    }

    private static IEnumerator InitializeFramework()
    {
        // Waits one frame before starting the framework step.
        yield return null;
        yield return CoroutineHelper.StartCoroutineWrapper(GameRules.InitializeFramework());
        isFrameworkInitialized = true;
    }

    private static IEnumerator InitializeGameplay()
    {
        yield return null;
        ALNOMEX.Log.Trace("Initialize Game play begin");
        yield return CoroutineHelper.StartCoroutineWrapper(GameRules.InitializeGameplay());
        yield return CoroutineHelper.StartCoroutineWrapper(PostLoadProcessing());
        ALNOMEX.Log.Trace("Initialize Game play complete");
        SubsceneName = null;
    }

    private static IEnumerator PostLoadProcessing()
    {
        ALNOMEX.Log.Trace("PostLoadProcessing+");
        // GameRules hears of the start before any GameplayStartedEvent subscriber.
        GameRules.OnGameplayStarted();
        GameplayStartedEvent?.Invoke();
        ALNOMEX.Log.Trace("PostLoadProcessing-");
        yield return null;
    }
    #endregion

    #region Events

    public static event Action GameplayStartedEvent;

    #endregion

    /// <summary>
    /// The URL gets a default scheme when it lacks a valid one, and analytics records it before the
    /// platform opens it; a timeout of 0 or less opens at once, otherwise it opens after that many
    /// seconds via Timer.Delay.
    /// </summary>
    public static void OpenURL(string url, float timeout = 0.3f)
    {
        url = GameUris.CompleteScheme(url, GameUris.Schemes.ValidOrDefault);
        Action action = () =>
        {
            Analytics.NavigateToUrl(url);
            Application.OpenURL(url);
        };
        if (timeout <= 0)
            action();
        else
            Timer.Delay(timeout, action);
    }
}
