// Stand-in for Unity's asset bundles: a bundle is a JSON file of scenes of objects (DESIGN.md), built into GameObjects on scene load.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
        JArray scenes;

        /// <summary>Reads and loads the bundle on the next frame; its assetBundle is null for a missing or unreadable file.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            World.nextFrame.Add(() =>
            {
                string text = null;
                try { text = File.ReadAllText(path); } catch (Exception) { }
                request.assetBundle = Load(text, Path.GetFileName(path));
                if (request.assetBundle == null)
                    Debug.LogError(text == null ? "Unable to open archive file: " + path : $"Failed to read data for the AssetBundle '{Path.GetFileName(path)}'.");
                request.done = true;
            });
            return request;
        }

        public string[] GetAllScenePaths() => scenes.Select(scene => (string)scene["path"]).ToArray();

        public void Unload(bool unloadAllLoadedObjects) => loaded.Remove(this);

        /// <summary>Parses a bundle's JSON and keeps it loaded; null if it isn't one.</summary>
        internal static AssetBundle Load(string text, string name)
        {
            var scenes = (Parse(text) as JObject)?["scenes"] as JArray;
            if (scenes == null || scenes.Any(scene => !(scene is JObject))) return null;
            var bundle = new AssetBundle { name = name, scenes = scenes };
            loaded.Add(bundle);
            return bundle;
        }

        internal static JToken Parse(string text)
        {
            if (text == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                    return JToken.ReadFrom(reader);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>The named scene (file name without extension, or path) of a loaded bundle as root objects outside the world; null if none has it.</summary>
        internal static List<GameObject> BuildScene(string sceneName)
        {
            var scene = loaded.SelectMany(bundle => bundle.scenes).FirstOrDefault(s =>
                Path.GetFileNameWithoutExtension((string)s["path"]) == sceneName || (string)s["path"] == sceneName);
            return scene == null ? null : (scene["objects"] ?? new JArray()).Select(data => BuildObject(data, null)).ToList();
        }

        /// <summary>Builds one object of the bundle form and its children outside the world: no messages until it enters a scene.</summary>
        internal static GameObject BuildObject(JToken data, Transform parent)
        {
            var go = new GameObject((string)data["name"] ?? "GameObject", false) { layer = (int?)data["layer"] ?? 0 };
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = ReadVector(data["position"], Vector3.zero);
            go.transform.localRotation = Quaternion.Euler(ReadVector(data["rotation"], Vector3.zero));
            go.transform.localScale = ReadVector(data["scale"], Vector3.one);
            foreach (var entry in data["components"] ?? new JArray())
            {
                var type = ComponentType((string)entry["type"]);
                if (type == null)
                {
                    Debug.LogError($"The referenced script ({entry["type"]}) on this Behaviour (Game Object '{go.name}') is missing!");
                    continue;
                }
                var component = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                try
                {
                    if (entry["fields"] != null) JsonUtility.FromJsonOverwrite(entry["fields"].ToString(Formatting.None), component);
                }
                catch (ArgumentException e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (var child in data["children"] ?? new JArray()) BuildObject(child, go.transform);
            if ((bool?)data["active"] == false) go.SetActive(false);
            return go;
        }

        static Vector3 ReadVector(JToken v, Vector3 fallback) =>
            v == null ? fallback : new Vector3((float?)v["x"] ?? fallback.x, (float?)v["y"] ?? fallback.y, (float?)v["z"] ?? fallback.z);

        /// <summary>A component class by name: the stand-in's, or a global-namespace one of an assembly using it (the game's).</summary>
        static Type ComponentType(string name)
        {
            if (name == null) return null;
            if (componentTypes.TryGetValue(name, out var type)) return type;
            try { Assembly.Load("GarleTra"); } catch (Exception) { } // in case none of the game's types was used yet
            var engine = typeof(Component).Assembly;
            type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == engine || a.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name))
                .OrderBy(a => a != engine)
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && (t.Assembly == engine || t.Namespace == null));
            if (type != null) componentTypes[name] = type;
            return type;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
