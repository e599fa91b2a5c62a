// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject. Assets come from every folder named
// Resources copied beside the program (and a test's own, TestRoots): text files are TextAssets, *.prefab and *.asset
// files are the stand-in's plain asset format (AssetFile.cs); other art that is missing is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text
        {
            get
            {
                string s = System.Text.Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(string className) { return CreateInstance(AssetFile.FindType(className)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialization.FillEmpty(so);
            so.Wake();
            return so;
        }
        internal void Wake()
        {
            foreach (string m in new[] { "Awake", "OnEnable" })
                GetType().GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        // One asset per file, whatever type it is loaded as: Unity hands out the same prefab to Load(path) and Load<Component>(path).
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        static readonly string[] s_AssetExtensions = { ".prefab", ".asset" };

        static Resources() { Engine.ResetHooks += () => { s_Cache.Clear(); s_Assets.Clear(); TestRoots.Clear(); }; }

        /// <summary>Stand-in: Resources folders a test adds, searched before the build's own; cleared with the world.</summary>
        public static readonly List<string> TestRoots = new List<string>();

        /// <summary>The Resources folders searched, in order.</summary>
        static IEnumerable<string> Roots
        {
            get { return TestRoots.Append(Path.Combine(AppContext.BaseDirectory, "Resources")); }
        }

        internal static IEnumerable<string> Files(string path)
        {
            foreach (string root in Roots)
            {
                string full = Path.Combine(root, path);
                string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                    if (Path.GetFileNameWithoutExtension(f) == file || Path.GetFileName(f) == file) yield return f;
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var key = (path, systemTypeInstance);
            if (s_Cache.TryGetValue(key, out Object cached) && cached != null) return cached;
            Object asset = LoadUncached(path, systemTypeInstance);
            if (asset != null) s_Cache[key] = asset;
            return asset;
        }

        static Object LoadUncached(string path, Type type)
        {
            string[] files = Files(path).ToArray();
            string assetFile = files.FirstOrDefault(f => s_AssetExtensions.Contains(Path.GetExtension(f)));
            if (assetFile != null)
            {
                if (!s_Assets.TryGetValue(assetFile, out Object asset) || asset == null) s_Assets[assetFile] = asset = AssetFile.Load(assetFile);
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                if (type.IsInstanceOfType(asset)) return asset;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
                return null;
            string other = files.FirstOrDefault(f => !s_AssetExtensions.Contains(Path.GetExtension(f)));
            if (type == typeof(TextAsset) || (type == typeof(Object) && other != null))
                return other == null ? null : new TextAsset(File.ReadAllBytes(other)) { name = Path.GetFileNameWithoutExtension(other) };
            // Where no file supplies the asset, a concrete requested type other than Object,
            // GameObject, a Component or a ScriptableObject still gets a new blank instance named
            // after the path, while Unity's Resources.Load returns null when nothing matches the
            // path.
            return Placeholder(path, type, other);
        }

        /// <summary>Art that the game loads but that does not ship: a blank asset named after its path.</summary>
        internal static Object Placeholder(string path, Type type, string file)
        {
            if (type.IsAbstract || type == typeof(Object)) return null;
            Object o = ImageLoader != null && file != null ? ImageLoader(file, type) : null;
            o = o ?? (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileName(path);
            return o;
        }

        /// <summary>Set by the texture stand-in: reads an image file as a Texture2D or Sprite.</summary>
        internal static Func<string, Type, Object> ImageLoader;

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type)
        {
            var names = new SortedSet<string>(StringComparer.Ordinal);
            foreach (string root in Roots)
            {
                string dir = Path.Combine(root, path);
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                    names.Add(Path.Combine(Path.GetDirectoryName(Path.GetRelativePath(root, f)), Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'));
            }
            return names.Select(n => Load(n, type)).Where(o => o != null).ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { asset = Load(path, type) };
            // The load runs synchronously, so the request is already complete when it is returned,
            // while Unity's LoadAsync finishes in later frames.
            r.Complete();
            return r;
        }

        /// <summary>
        /// Nothing is unloaded and the operation completes at once, whereas Unity frees the assets
        /// that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        /// <summary>
        /// The body is empty, so the asset stays loaded, while Unity unloads it from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }
}
