// Stand-in for Unity's UI Toolkit documents: UIDocument, PanelSettings and UXML views (VisualTreeAsset).
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class PanelSettings : ScriptableObject { }

    public class UIDocument : MonoBehaviour
    {
        VisualTreeAsset sourceAsset;
        VisualElement root;

        public PanelSettings panelSettings { get; set; }

        /// <summary>Setting it once the root is built rebuilds the root's children from the new asset.</summary>
        public VisualTreeAsset visualTreeAsset
        {
            get => sourceAsset;
            set
            {
                sourceAsset = value;
                if (root == null) return;
                root.Clear();
                value?.Build(root);
            }
        }

        /// <summary>Built from the asset on first use.</summary>
        public VisualElement rootVisualElement
        {
            get
            {
                if (root != null) return root;
                root = new TemplateContainer { name = gameObject.name + "-container", document = this };
                sourceAsset?.Build(root);
                return root;
            }
        }

        internal override Component Copy()
        {
            var copy = (UIDocument)base.Copy();
            copy.root = null;
            return copy;
        }
    }

    /// <summary>A parsed UXML view: ui:VisualElement, ui:Label and ui:Button with name, class, text and an inline style (and an opacity transition).</summary>
    public class VisualTreeAsset : ScriptableObject
    {
        XElement uxml;

        /// <summary>Null for text that isn't UXML.</summary>
        internal static VisualTreeAsset Parse(string uxmlText)
        {
            try
            {
                var element = XElement.Parse(uxmlText);
                return element.Name.LocalName == "UXML" ? new VisualTreeAsset { uxml = element } : null;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>A fresh copy of the view.</summary>
        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer();
            Build(container);
            return container;
        }

        internal void Build(VisualElement parent)
        {
            foreach (var source in uxml.Elements()) Create(source, parent);
        }

        static void Create(XElement source, VisualElement parent)
        {
            VisualElement element;
            switch (source.Name.LocalName)
            {
                // A Style element and its stylesheet are skipped, so USS rules never apply here;
                // Unity applies them to the view.
                case "Style": return;
                case "VisualElement": element = new VisualElement(); break;
                case "Label": element = new Label(); break;
                case "Button": element = new Button(); break;
                // Only these three tags are built; any other tag, such as a ScrollView or
                // TextField that Unity supports, logs an error and is skipped along with its
                // children.
                default:
                    Debug.LogError($"Element '{source.Name.LocalName}' has no registered factory method.");
                    return;
            }
            element.name = (string)source.Attribute("name");
            foreach (var className in ((string)source.Attribute("class") ?? "").Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
                element.AddToClassList(className);
            if (element is TextElement textElement) textElement.text = (string)source.Attribute("text") ?? "";
            ApplyStyle(element, (string)source.Attribute("style") ?? "");
            parent.Add(element);
            foreach (var child in source.Elements()) Create(child, element);
        }

        // A "transition: opacity 0.2s" takes effect once the whole style is applied, so the view's own opacity sends no TransitionEndEvent.
        static void ApplyStyle(VisualElement element, string inline)
        {
            var style = element.style;
            float opacityTransition = 0;
            foreach (var declaration in inline.Split(';'))
            {
                var parts = declaration.Split(':', 2);
                if (parts.Length < 2) continue;
                string value = parts[1].Trim();
                // Other properties are ignored here; Unity applies every inline property.
                switch (parts[0].Trim())
                {
                    case "display": style.display = value == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                    case "opacity": style.opacity = Number(value); break;
                    case "left": style.left = ParseLength(value); break;
                    case "top": style.top = ParseLength(value); break;
                    case "width": style.width = ParseLength(value); break;
                    case "height": style.height = ParseLength(value); break;
                    case "transition":
                        var transition = value.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
                        // Only a bare "opacity <seconds>" counts; a delay, an easing or several
                        // properties give no transition here, unlike Unity.
                        if (transition.Length == 2 && transition[0] == "opacity") opacityTransition = Number(transition[1].TrimEnd('s'));
                        break;
                }
            }
            element.opacityTransition = opacityTransition;
        }

        static float Number(string text) => float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        static StyleLength ParseLength(string value) =>
            value == "auto" ? StyleKeyword.Auto
            : value.EndsWith("%") ? Length.Percent(Number(value.TrimEnd('%')))
            : new Length(Number(value.Replace("px", "")));
    }
}
