// Stand-in for Unity's renderers, materials and render pipeline hooks: their settings are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        internal Material(string name) { this.name = name; }

        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetFloat(string property, float value) => properties[property] = value;
        public void SetVector(string property, Vector3 value) => properties[property] = value;
        public Color GetColor(string property) => properties.TryGetValue(property, out var value) ? (Color)value : default;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public Material[] materials = new Material[0];
        public ShadowCastingMode shadowCastingMode;
        public string sortingLayerName;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public float startWidth;
        public float endWidth;
        public Gradient colorGradient;
        public int positionCount;
        internal Vector3[] positions = new Vector3[0];

        public void SetPositions(Vector3[] points) => positions = points;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys;
        public GradientAlphaKey[] alphaKeys;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Draws nothing here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Off is the only value here, so a renderer's shadowCastingMode starts as Off; Unity's starts
    /// at On.
    /// </summary>
    public enum ShadowCastingMode { Off }

    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        /// <summary>
        /// Never raised in this stub, as nothing renders; Unity raises it before each camera
        /// renders.
        /// </summary>
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    }
}
