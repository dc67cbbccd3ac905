// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject keeps a component list whose first entry, added by its constructor, is the
    /// Transform, and Clone skips that entry when copying the rest. Instantiate clones the source's
    /// object tree, places the copy and hands it to World to enter the active scene. It returns the
    /// copy's matching component when given a component. Activation and enabling changes are
    /// reported to World only when the effective state flips.
    /// </summary>
    public class Object
    {
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>Copies the object, its components' field values and its children into the active scene, then awakes them.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            return Instantiate(original, source.transform.position, source.transform.rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var copy = source.Clone(null);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            World.Enter(copy, SceneManager.GetActiveScene());
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        /// <summary>The first component of that type on an active object of the loaded scenes.</summary>
        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var go in World.objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                var found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene scene;
        bool active = true;

        public GameObject(string name) : this(name, true) { }

        /// <summary>Objects built for an asset (a prefab or a bundle's scene) stay outside the world until they enter it.</summary>
        internal GameObject(string name, bool enterActiveScene)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (enterActiveScene) World.Enter(this, SceneManager.GetActiveScene());
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool inWorld => scene.IsValid();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            World.Awaken(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy) World.ActivationChanged(this, activeInHierarchy);
        }

        /// <summary>Calls the named method, public or not, on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var component in components.OfType<MonoBehaviour>().ToArray())
            {
                var method = World.FindMethod(component.GetType(), methodName);
                if (method != null) method.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        /// <summary>
        /// A name containing '/' is compared whole here, while Unity's Find treats it as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => World.objects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name, false) { layer = layer, active = active };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var component in components.Skip(1))
            {
                var clone = component.Copy();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (var child in transform.children.ToArray()) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal bool awoken;
        internal bool started;
        internal bool enabledCalled;

        /// <summary>A field-by-field copy for Instantiate.</summary>
        internal virtual Component Copy()
        {
            // MemberwiseClone shares every reference field with the original, while Unity's
            // Instantiate copies serialized fields and points references inside the copied
            // hierarchy at the copies.
            var copy = (Component)MemberwiseClone();
            copy.awoken = copy.started = copy.enabledCalled = false;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                World.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; the frame loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutine.MoveNext();
            return coroutine;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}
