// Stand-in for UnityEngine.Resources: no asset files; the host registers what a path should load
// (Resources.Register(path, asset)).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) { assets[path] = asset; }
        public static Object Load(string path) { Object o; return assets.TryGetValue(path, out o) ? o : null; }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
        public static Object Load(string path, Type systemTypeInstance) { var o = Load(path); return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null; }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return assets.Where(p => (path.Length == 0 || p.Key == path || p.Key.StartsWith(path + "/")) && p.Value is T).Select(p => (T)p.Value).ToArray();
        }
        public static Object[] LoadAll(string path) { return LoadAll<Object>(path); }
        /// <summary>
        /// Looks the asset up at once, where Unity loads it over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path) }; }
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
