// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are built by the host: it lists
// them in ScenesInBuild (index = buildIndex) and sets SceneBuilder, which creates a scene's objects.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        internal string m_Name;
        internal int m_BuildIndex;
        public string name => m_Name;
        public int buildIndex => m_BuildIndex;
        public bool IsValid() => handle > 0;
        public override string ToString() => m_Name;
    }

    public static class SceneManager
    {
        public static List<string> ScenesInBuild = new List<string>();
        public static Action<Scene> SceneBuilder;

        internal const int AssetHandle = 0, DontDestroyHandle = -1;
        static int nextHandle = 1;
        /// <summary>
        /// Before the first load the active scene is an empty name with build index -1, whereas in
        /// Unity the first scene of the build is already loaded and active.
        /// </summary>
        static Scene active = NewScene("", -1);
        static Scene? building;
        internal static bool buildingAsset;
        static readonly List<(Scene scene, LoadSceneMode mode, AsyncOperation op)> pending = new List<(Scene, LoadSceneMode, AsyncOperation)>();

        internal static int HandleForNewObject => buildingAsset ? AssetHandle : (building ?? active).handle;

        static Scene NewScene(string name, int index) => new Scene { handle = nextHandle++, m_Name = name, m_BuildIndex = index };

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(IndexOf(sceneName), sceneName, mode, null);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(sceneBuildIndex, "#" + sceneBuildIndex, mode, null);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(IndexOf(sceneName), sceneName, mode, new AsyncOperation());
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(sceneBuildIndex, "#" + sceneBuildIndex, mode, new AsyncOperation());

        static int IndexOf(string name)
        {
            for (int i = 0; i < ScenesInBuild.Count; i++)
                if (ScenesInBuild[i] == name || Path.GetFileNameWithoutExtension(ScenesInBuild[i]) == name) return i;
            return -1;
        }

        static AsyncOperation Queue(int index, string asked, LoadSceneMode mode, AsyncOperation op)
        {
            if (index < 0 || index >= ScenesInBuild.Count)
            {
                Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            pending.Add((NewScene(Path.GetFileNameWithoutExtension(ScenesInBuild[index]), index), mode, op));
            return op;
        }

        // At the start of a frame: loads requested in an earlier frame are built, in order; an async
        // load stops at progress 0.9 until allowSceneActivation is set.
        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                var (scene, mode, op) = pending[0];
                if (op != null && !op.allowSceneActivation) { op.SetProgress(0.9f); return; }
                pending.RemoveAt(0);
                Build(scene, mode);
                op?.Complete();
            }
        }

        static void Build(Scene scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                // A Single load only destroys root objects outside the don't-destroy and asset
                // groups; no scene is unloaded and no scene loaded or unloaded events are raised,
                // unlike Unity.
                foreach (var go in EngineLoop.gameObjects.ToArray())
                    if (!go.destroyed && go.transform.parentRaw is null && go.sceneHandle != DontDestroyHandle && go.sceneHandle != AssetHandle)
                        EngineLoop.DestroyNow(go);
                active = scene;
                Time.LevelLoaded();
            }
            building = scene;
            EngineLoop.BeginDefer();
            try { SceneBuilder?.Invoke(scene); }
            catch (Exception ex) { Debug.LogException(ex); }
            finally
            {
                building = null;
                EngineLoop.EndDefer();
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            building = null;
            buildingAsset = false;
            active = NewScene("", -1);
        }
    }
}
