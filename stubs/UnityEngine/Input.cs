// Stand-in for Unity's Input System package: the keyboard, PlayerInput and input actions with 2D-vector composites.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Key changes are queued, then applied by BeginFrame at the next frame's start. BeginFrame
    /// first clears each key's pressed-this-frame flag, then recomputes every action of each
    /// enabled map. An action reads the strongest of its composites' Up, Down, Left and Right keys
    /// and raises performed or canceled only when its vector changes. Enabled maps sit in one
    /// static list, which Reset empties while also replacing the keyboard.
    /// </summary>
    public enum Key { None, Space, Digit1, Digit2, Numpad1, Numpad2, Numpad3, Q, W, M, R, V, LeftShift, RightShift, UpArrow, DownArrow, LeftArrow, RightArrow }

    public class Keyboard
    {
        static Keyboard keyboard = new Keyboard();
        readonly Dictionary<Key, KeyControl> keys = Enum.GetValues(typeof(Key)).Cast<Key>().Skip(1).ToDictionary(k => k, k => new KeyControl());
        readonly List<(Key key, bool down)> queued = new List<(Key, bool)>();

        public static Keyboard current => StandIn.keyboardAttached ? keyboard : null;
        public KeyControl this[Key key] => keys[key];
        public KeyControl spaceKey => keys[Key.Space];
        public KeyControl digit1Key => keys[Key.Digit1];
        public KeyControl digit2Key => keys[Key.Digit2];
        public KeyControl numpad1Key => keys[Key.Numpad1];
        public KeyControl numpad2Key => keys[Key.Numpad2];
        public KeyControl numpad3Key => keys[Key.Numpad3];
        public KeyControl qKey => keys[Key.Q];
        public KeyControl wKey => keys[Key.W];
        public KeyControl mKey => keys[Key.M];
        public KeyControl rKey => keys[Key.R];
        public KeyControl vKey => keys[Key.V];
        public KeyControl leftShiftKey => keys[Key.LeftShift];
        public KeyControl rightShiftKey => keys[Key.RightShift];

        /// <summary>A key going down or up, applied at the next frame's start.</summary>
        internal static void Queue(Key key, bool down) => keyboard.queued.Add((key, down));

        /// <summary>Applies the key changes queued since the last frame, then updates the actions of the enabled maps.</summary>
        internal static void BeginFrame()
        {
            foreach (var control in keyboard.keys.Values) control.pressedThisFrame = false;
            foreach (var (key, down) in keyboard.queued) keyboard.keys[key].Set(down);
            keyboard.queued.Clear();
            foreach (var map in InputActionMap.enabledMaps.ToArray())
                foreach (var action in map.actionList.ToArray()) action.Update();
        }

        internal static void Reset()
        {
            keyboard = new Keyboard();
            InputActionMap.enabledMaps.Clear();
        }
    }

    public enum InputActionType { Value = 0, PassThrough = 2 }

    /// <summary>
    /// This class only stores its two settings. The package's PlayerInput enables its default
    /// action map when it is enabled, but here no map is enabled until Enable is called on that
    /// map.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; }
        public string defaultActionMap { get; set; }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> mapList = new List<InputActionMap>();
    }

    public sealed class InputActionMap
    {
        internal static readonly List<InputActionMap> enabledMaps = new List<InputActionMap>();
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public bool enabled => enabledMaps.Contains(this);

        public void Enable()
        {
            if (!enabled) enabledMaps.Add(this);
        }
    }

    public sealed class InputAction
    {
        internal readonly List<List<(string part, Key key)>> composites = new List<List<(string, Key)>>();
        Vector2 value;

        internal InputAction(string name, InputActionType type)
        {
            this.name = name;
            this.type = type;
        }

        public string name { get; }
        public InputActionType type { get; }
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>Each composite's vector (digital, normalized); the strongest one wins.</summary>
        Vector2 Read()
        {
            var best = Vector2.zero;
            foreach (var parts in composites)
            {
                bool Held(string part) => parts.Any(p => string.Equals(p.part, part, StringComparison.OrdinalIgnoreCase) && Keyboard.current?[p.key].isPressed == true);
                var v = new Vector2((Held("Right") ? 1 : 0) - (Held("Left") ? 1 : 0), (Held("Up") ? 1 : 0) - (Held("Down") ? 1 : 0));
                if (v.x != 0 && v.y != 0) v = v / v.magnitude;
                if (v.sqrMagnitude > best.sqrMagnitude) best = v;
            }
            return best;
        }

        /// <summary>performed with the new value when it changes, canceled when it returns to zero (PassThrough: always performed).</summary>
        internal void Update()
        {
            var next = Read();
            if (next.x == value.x && next.y == value.y) return;
            value = next;
            var context = new CallbackContext(this, value);
            var handlers = value.sqrMagnitude > 0 || type == InputActionType.PassThrough ? performed : canceled;
            try { handlers?.Invoke(context); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public struct CallbackContext
        {
            readonly Vector2 current;

            internal CallbackContext(InputAction action, Vector2 value)
            {
                this.action = action;
                current = value;
            }

            public InputAction action { get; }

            public TValue ReadValue<TValue>() where TValue : struct =>
                current is TValue v ? v : throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{action.name}' (it gives Vector2)");
        }
    }

    public static class InputActionSetupExtensions
    {
        public static void AddActionMap(this InputActionAsset asset, InputActionMap map) => asset.mapList.Add(map);

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default)
        {
            var action = new InputAction(name, type);
            map.actionList.Add(action);
            return action;
        }

        /// <summary>Only "2DVector" (or "Dpad") composites, with parts Up, Down, Left, Right.</summary>
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            if (composite != "2DVector" && composite != "Dpad") throw new NotSupportedException($"Composite '{composite}' is not supported");
            var parts = new List<(string, Key)>();
            action.composites.Add(parts);
            return new CompositeSyntax(parts);
        }

        public struct CompositeSyntax
        {
            readonly List<(string part, Key key)> parts;

            internal CompositeSyntax(List<(string, Key)> parts) { this.parts = parts; }

            /// <summary>Binds a part to a keyboard path such as "&lt;Keyboard&gt;/upArrow".</summary>
            public CompositeSyntax With(string name, string binding)
            {
                if (!new[] { "up", "down", "left", "right" }.Contains(name.ToLowerInvariant())) throw new ArgumentException($"No part '{name}' in a 2DVector composite");
                const string prefix = "<Keyboard>/";
                string control = binding.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? binding.Substring(prefix.Length) : null;
                if (control != null && control.Length > 0 && char.IsDigit(control[0])) control = "Digit" + control;
                if (control == null || !Enum.TryParse(control, true, out Key key) || key == Key.None)
                    throw new ArgumentException($"Binding path '{binding}' names no keyboard key the stand-in has");
                parts.Add((name, key));
                return this;
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        internal bool pressedThisFrame;

        internal KeyControl() { }

        public bool isPressed { get; private set; }
        /// <summary>The key went down in the changes applied at this frame's start (even if it went up again).</summary>
        public bool wasPressedThisFrame => pressedThisFrame;

        internal void Set(bool down)
        {
            if (down == isPressed) return;
            isPressed = down;
            if (down) pressedThisFrame = true;
        }
    }
}
