// Stand-in for Unity's scene management: scenes, additive loads from asset bundles, and the sceneLoaded event.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Additive = 1 }

    public struct Scene
    {
        internal int handle;

        public string name => SceneManager.names.TryGetValue(handle, out var sceneName) ? sceneName : null;

        public bool IsValid() => SceneManager.names.ContainsKey(handle);

        public GameObject[] GetRootGameObjects()
        {
            var self = handle;
            return World.objects.Where(go => go.scene.handle == self && go.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static Scene active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() => Reset();

        public static Scene GetActiveScene() => active;

        static Scene NewScene(string sceneName)
        {
            var scene = new Scene { handle = names.Count + 1 };
            names[scene.handle] = sceneName;
            return scene;
        }

        /// <summary>Builds the scene of that name from a loaded asset bundle on the next frame, awakes its objects, then raises sceneLoaded.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            World.nextFrame.Add(() =>
            {
                var roots = AssetBundle.BuildScene(sceneName);
                operation.done = true;
                // An unknown scene still gives a live operation, marked done with no scene, and
                // the error is logged a frame later; Unity logs it at once and returns null.
                if (roots == null)
                {
                    Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                    return;
                }
                var scene = NewScene(sceneName);
                World.Enter(roots, scene);
                sceneLoaded?.Invoke(scene, mode);
            });
            return operation;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // There is no check that go is a root; Unity moves only root objects.
            foreach (var member in World.Hierarchy(go)) member.scene = scene;
        }

        internal static void Reset()
        {
            names.Clear();
            sceneLoaded = null;
            active = NewScene("GameLoader");
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
