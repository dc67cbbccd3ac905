// Stand-in-only: what Unity lacks and the start and tests use to play the host's part.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class StandIn
    {
        public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        public static bool isEditor;
        /// <summary>False plays a device with no keyboard, such as a phone: Keyboard.current is null.</summary>
        public static bool keyboardAttached = true;

        /// <summary>The AndroidJavaClass calls made: the class and method, and the arguments.</summary>
        public static readonly List<(string method, object[] args)> androidCalls = new List<(string, object[])>();

        /// <summary>Runs one frame: starts, fixed steps with physics, Update, coroutines, LateUpdate.</summary>
        public static void Frame() => World.Frame();

        /// <summary>Runs frames for this much game time.</summary>
        public static void Run(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds / Time.frameDeltaTime); i > 0; i--) World.Frame();
        }

        /// <summary>Runs frames in real time, about 60 a second, until Application.Quit.</summary>
        public static void RunRealTime()
        {
            var clock = Stopwatch.StartNew();
            while (!World.quit)
            {
                World.Frame();
                var ahead = Time.time * 1000 - clock.ElapsedMilliseconds;
                if (ahead > 0) Thread.Sleep((int)ahead);
            }
        }

        /// <summary>Holds the key down from the next frame's start (its wasPressedThisFrame is true in that frame).</summary>
        public static void PressKey(InputSystem.Key key) => InputSystem.Keyboard.Queue(key, true);

        /// <summary>Lets the key up from the next frame's start.</summary>
        public static void ReleaseKey(InputSystem.Key key) => InputSystem.Keyboard.Queue(key, false);

        /// <summary>Sends a UI event at this panel position to the element: its callbacks, then its ancestors' (a click on a Button raises clicked).
        /// False, and nothing sent, if the element isn't shown: display None on it or an ancestor, or not on an enabled UIDocument with panelSettings.</summary>
        public static bool SendEvent<TEvent>(UIElements.VisualElement target, Vector2 position = default) where TEvent : UIElements.EventBase<TEvent>, new()
        {
            if (!target.shown) return false;
            target.Dispatch(new TEvent { point = position });
            return true;
        }

        /// <summary>A ClickEvent through SendEvent.</summary>
        public static bool Click(UIElements.VisualElement target, Vector2 position = default) => SendEvent<UIElements.ClickEvent>(target, position);

        /// <summary>Empties the world for the next test.</summary>
        public static void Reset()
        {
            World.Reset();
            Application.Reset();
            Physics.Reset();
            platform = RuntimePlatform.WindowsPlayer;
            isEditor = false;
            keyboardAttached = true;
            Screen.width = 1920;
            Screen.height = 1080;
            androidCalls.Clear();
            AssetBundle.loaded.Clear();
            Resources.cache.Clear();
            InputSystem.Keyboard.Reset();
        }
    }
}
