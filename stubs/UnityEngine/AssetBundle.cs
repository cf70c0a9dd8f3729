// Stand-in for the Unity engine: AssetBundle and TextAsset — a bundle is a holder of named objects (a downloaded one holds
// the entries of its zip file); a TextAsset is text or bytes read from data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public Object mainAsset { get; set; }

        // Not Unity API: puts an asset in the bundle. It is found by its full name or by its file name without folder and extension.
        public void Add(string assetName, Object asset) => assets[assetName] = asset;

        // A bundle file of the stand-ins is a zip archive whose entries are its assets, each a TextAsset of the entry's bytes
        // (the engine's own bundle format is not read); other data gives an empty bundle.
        internal static AssetBundle FromDownload(string url, byte[] data)
        {
            string file = url ?? "";
            if (Uri.TryCreate(file, UriKind.Absolute, out Uri u)) file = u.AbsolutePath;
            var bundle = new AssetBundle { name = Path.GetFileNameWithoutExtension(file) };
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data ?? new byte[0])))
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        var bytes = new MemoryStream();
                        using (Stream s = entry.Open()) s.CopyTo(bytes);
                        bundle.Add(entry.FullName, new TextAsset(bytes.ToArray()) { name = Path.GetFileNameWithoutExtension(entry.Name) });
                    }
            }
            catch (InvalidDataException) { }
            return bundle;
        }

        Object Find(string name, Type type)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (assets.TryGetValue(name, out Object o) && o != null && type.IsInstanceOfType(o)) return o;
            return assets.FirstOrDefault(kv => kv.Value != null && type.IsInstanceOfType(kv.Value)
                && string.Equals(Path.GetFileNameWithoutExtension(kv.Key), name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        public bool Contains(string name) => Find(name, typeof(Object)) != null;
        public Object LoadAsset(string name) => Find(name, typeof(Object));
        public Object LoadAsset(string name, Type type) => Find(name, type ?? typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => (T)Find(name, typeof(T));
        public Object[] LoadAllAssets() => assets.Values.Where(o => o != null).Distinct().ToArray();

        // The loaded objects stay usable even when unloadAllLoadedObjects is true (nothing is freed here); the bundle empties.
        public void Unload(bool unloadAllLoadedObjects)
        {
            assets.Clear();
            mainAsset = null;
        }
    }

    public class TextAsset : Object
    {
        byte[] data;

        public TextAsset() : this(new byte[0]) { }
        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text ?? "")) { }
        internal TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

        public byte[] bytes => (byte[])data.Clone();
        public string text => HttpTransfer.Text(data);
        public override string ToString() => text;
    }
}
