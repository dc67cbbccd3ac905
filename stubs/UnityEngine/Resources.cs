// Stand-in for Unity's Resources: assets from the Resources folder beside the assemblies (prefabs, materials, UXML views).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        /// <summary>The asset at that path under Resources, without extension, loaded once; null when there is no such file.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (cache.TryGetValue((path, typeof(T)), out var cached)) return (T)cached;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object asset = null;
            if (typeof(T) == typeof(GameObject) && File.Exists(file + ".prefab"))
            {
                // A prefab asset is built outside the world: it gets no messages.
                var data = AssetBundle.Parse(File.ReadAllText(file + ".prefab"));
                if (data is Newtonsoft.Json.Linq.JObject) asset = AssetBundle.BuildObject(data, null);
            }
            else if (typeof(T) == typeof(Material) && File.Exists(file + ".mat"))
                asset = new Material(Path.GetFileName(path));
            else if (typeof(T) == typeof(VisualTreeAsset) && File.Exists(file + ".uxml"))
                asset = VisualTreeAsset.Parse(File.ReadAllText(file + ".uxml"));
            if (asset == null) return null;
            asset.name = Path.GetFileName(path); // an asset is named by its file
            return (T)(cache[(path, typeof(T))] = asset);
        }
    }
}
