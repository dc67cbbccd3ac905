// Stand-in for Unity's UI Toolkit elements: VisualElement, Label, Button, queries, inline styles and events (no layout, no drawing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
    public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);

    public class VisualElement
    {
        readonly List<VisualElement> children = new List<VisualElement>();
        readonly List<string> classes = new List<string>();
        readonly List<(Type type, Action<EventBase> call)> callbacks = new List<(Type, Action<EventBase>)>();
        internal UIDocument document; // set on a UIDocument's root element
        internal float opacityTransition; // seconds, from the inline style's `transition: opacity <duration>`; 0 for none
        int opacityChanges;

        public VisualElement() { style = new InlineStyle(this); }

        public string name { get; set; }
        public IStyle style { get; }
        public VisualElement parent { get; private set; }

        public void Add(VisualElement child)
        {
            child.parent?.children.Remove(child);
            child.parent = this;
            children.Add(child);
        }

        public void Clear()
        {
            foreach (var child in children) child.parent = null;
            children.Clear();
        }

        public void AddToClassList(string className)
        {
            if (!classes.Contains(className)) classes.Add(className);
        }

        public void RemoveFromClassList(string className) => classes.Remove(className);
        public bool ClassListContains(string className) => classes.Contains(className);

        /// <summary>No layout engine: the size is the inline width and height, in pixels or a percentage of the parent's; a document's root fills the screen.</summary>
        public Rect contentRect => new Rect { width = Size(style.width, true), height = Size(style.height, false) };

        float Size(StyleLength length, bool horizontal)
        {
            float outer = parent != null ? (horizontal ? parent.contentRect.width : parent.contentRect.height) : horizontal ? Screen.width : Screen.height;
            // An unset or auto width or height is 0, except on a document's root, where it is the
            // screen's; Unity's layout would size such an element from its content and parent.
            if (length.keyword != StyleKeyword.Undefined) return document != null ? outer : 0;
            return length.value.unit == LengthUnit.Percent ? length.value.value / 100 * outer : length.value.value;
        }

        /// <summary>Where the element's top-left corner is on the panel: the sum of its and its ancestors' left and top.</summary>
        internal Vector3 panelOffset
        {
            get
            {
                float x = 0, y = 0;
                for (var element = this; element != null; element = element.parent)
                {
                    if (element.style.left.keyword == StyleKeyword.Undefined) x += element.style.left.value.value;
                    if (element.style.top.keyword == StyleKeyword.Undefined) y += element.style.top.value.value;
                }
                return new Vector3(x, y, 0);
            }
        }

        public T Q<T>(string name = null, string className = null) where T : VisualElement => Query<T>(name, className).First();
        public VisualElement Q(string name = null) => Q<VisualElement>(name);
        public UQueryBuilder<T> Query<T>(string name = null, string className = null) where T : VisualElement => new UQueryBuilder<T>(this, name, className);

        internal IEnumerable<VisualElement> DepthFirst() => new[] { this }.Concat(children.SelectMany(child => child.DepthFirst()));

        /// <summary>
        /// Registering the same callback twice adds it twice, and it then runs twice per event;
        /// Unity keeps one registration.
        /// </summary>
        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new() =>
            callbacks.Add((typeof(TEventType), evt => callback((TEventType)evt)));

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs)
            where TEventType : EventBase<TEventType>, new() =>
            callbacks.Add((typeof(TEventType), evt => callback((TEventType)evt, userArgs)));

        /// <summary>On an enabled UIDocument's panel with a PanelSettings, and neither it nor an ancestor has display None.</summary>
        internal bool shown
        {
            get
            {
                for (var element = this; ; element = element.parent)
                {
                    if (element.style.display == DisplayStyle.None) return false;
                    if (element.parent == null) return element.document != null && element.document.panelSettings != null && element.document.isActiveAndEnabled;
                }
            }
        }

        /// <summary>The event reaches this element's callbacks, then its ancestors' (it bubbles) until one stops it; an exception is logged.</summary>
        internal void Dispatch(EventBase evt)
        {
            evt.target = this;
            // There is no trickle-down phase, only bubbling from the target; Unity first runs the
            // ancestors' TrickleDown callbacks.
            for (var element = this; element != null && !evt.stopped; element = element.parent)
            {
                evt.currentTarget = element;
                foreach (var (type, call) in element.callbacks.ToArray())
                    if (type == evt.GetType()) Guard(() => call(evt));
                Guard(() => element.DefaultAction(evt));
            }
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal virtual void DefaultAction(EventBase evt) { }

        /// <summary>Under an opacity transition, a TransitionEndEvent is sent once its duration has passed in frame time; a newer change replaces it.</summary>
        internal void OpacityChanged()
        {
            if (opacityTransition <= 0) return;
            int change = ++opacityChanges;
            float endsAt = Time.time + opacityTransition;
            void Wait() => World.nextFrame.Add(() =>
            {
                // A newer change drops this wait and sends nothing; Unity sends a
                // TransitionCancelEvent for the interrupted transition, and also TransitionRun and
                // TransitionStart events, which are never sent here.
                if (change != opacityChanges) return;
                if (Time.time < endsAt) Wait();
                else Dispatch(new TransitionEndEvent());
            });
            Wait();
        }
    }

    /// <summary>Matches the element itself and its descendants, depth first, by type, name and class.</summary>
    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly string name, className;

        public UQueryBuilder(VisualElement root, string name, string className)
        {
            this.root = root;
            this.name = name;
            this.className = className;
        }

        IEnumerable<T> Matches()
        {
            string wantedName = name, wantedClass = className;
            return root.DepthFirst().OfType<T>().Where(e => (wantedName == null || e.name == wantedName) && (wantedClass == null || e.ClassListContains(wantedClass)));
        }

        public List<T> ToList() => Matches().ToList();
        public T First() => Matches().FirstOrDefault();
    }

    public class TemplateContainer : VisualElement { }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    public class Button : TextElement
    {
        public event Action clicked;

        /// <summary>A click raises clicked; like Unity's Clickable, the button keeps pointer presses from bubbling past it.</summary>
        internal override void DefaultAction(EventBase evt)
        {
            if (evt is ClickEvent) clicked?.Invoke();
            else if (evt is PointerDownEvent || evt is PointerUpEvent) evt.StopPropagation();
        }
    }

    public abstract class EventBase
    {
        internal bool stopped;
        internal Vector3 point;
        public VisualElement target { get; internal set; }
        public VisualElement currentTarget { get; internal set; }
        public void StopPropagation() => stopped = true;
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new() { }

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        /// <summary>In panel coordinates.</summary>
        public Vector3 position => point;
        /// <summary>Relative to the element whose callback runs.</summary>
        public Vector3 localPosition => point - (currentTarget ?? target).panelOffset;
    }

    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }
    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class TransitionEndEvent : EventBase<TransitionEndEvent> { }

    public enum StyleKeyword { Undefined, Null, Auto }
    public enum DisplayStyle { Flex, None }
    public enum LengthUnit { Pixel, Percent }

    /// <summary>The inline style: a property not set reads as StyleKeyword.Null (the background as no image).</summary>
    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleFloat opacity { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleBackground backgroundImage { get; set; }
    }

    sealed class InlineStyle : IStyle
    {
        readonly VisualElement owner;
        StyleFloat opacityValue = StyleKeyword.Null;

        public InlineStyle(VisualElement owner) { this.owner = owner; }

        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;

        public StyleFloat opacity
        {
            get => opacityValue;
            set
            {
                if (value == opacityValue) return;
                opacityValue = value;
                owner.OpacityChanged();
            }
        }

        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleLength width { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleBackground backgroundImage { get; set; }
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public T value;
        public StyleKeyword keyword;

        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new StyleEnum<T>(keyword);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.keyword == b.keyword && EqualityComparer<T>.Default.Equals(a.value, b.value);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && this == other;
        public override int GetHashCode() => HashCode.Combine(value, keyword);
    }

    public struct StyleFloat
    {
        public float value;
        public StyleKeyword keyword;

        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { value = 0; this.keyword = keyword; }

        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword keyword) => new StyleFloat(keyword);
        public static bool operator ==(StyleFloat a, StyleFloat b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleFloat a, StyleFloat b) => !(a == b);
        public override bool Equals(object obj) => obj is StyleFloat other && this == other;
        public override int GetHashCode() => HashCode.Combine(value, keyword);
    }

    public struct Length
    {
        public float value;
        public LengthUnit unit;

        public Length(float value, LengthUnit unit = LengthUnit.Pixel) { this.value = value; this.unit = unit; }
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
    }

    public struct StyleLength
    {
        public Length value;
        public StyleKeyword keyword;

        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);
    }

    public struct Background
    {
        public RenderTexture renderTexture;
        public static Background FromRenderTexture(RenderTexture t) => new Background { renderTexture = t };
    }

    public struct StyleBackground
    {
        public Background value;

        public StyleBackground(Background v) { value = v; }
    }
}
