// Stand-in for the Unity engine: Resources.Load — text and byte assets come from files under Resources.DataFolder,
// everything else (prefabs, textures, fonts ...) from the host's Resources.PrefabResolver.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        // Not Unity API: where text/bytes assets are read from, and the host's resolver for all other assets (path, type).
        public static string DataFolder = Path.Combine(AppContext.BaseDirectory, "data");
        public static Func<string, Type, Object> PrefabResolver;

        static readonly string[] TextExtensions = { ".txt", ".bytes", ".xml", ".json", ".csv", ".plist", "" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (string ext in TextExtensions)
                {
                    string file = Path.Combine(DataFolder, path + ext);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
            }
            Object found = PrefabResolver?.Invoke(path, type);
            return found != null && type.IsInstanceOfType(found) ? found : null;
        }

        // The assets of that type in the folder path (one per file name, in name order).
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Path.Combine(DataFolder, path ?? "");
            if (!Directory.Exists(folder)) return new Object[0];
            return Directory.GetFiles(folder).Select(Path.GetFileNameWithoutExtension).Distinct().OrderBy(n => n, StringComparer.Ordinal)
                .Select(n => Load(Path.Combine(path ?? "", n), systemTypeInstance)).Where(o => o != null).ToArray();
        }
    }
}
