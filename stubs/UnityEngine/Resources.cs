// Stand-in for the Unity engine: Resources (FindObjectsOfTypeAll, UnloadUnusedAssets). Partial, so
// that Load can live in its own file.
using System;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        // Every live object, inactive ones and prefabs included.
        public static Object[] FindObjectsOfTypeAll(Type type) => EngineLoop.FindAll(type, true).ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => EngineLoop.FindAll(typeof(T), true).Cast<T>().ToArray();

        public static AsyncOperation UnloadUnusedAssets()
        {
            EngineLoop.PruneAssets();
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
